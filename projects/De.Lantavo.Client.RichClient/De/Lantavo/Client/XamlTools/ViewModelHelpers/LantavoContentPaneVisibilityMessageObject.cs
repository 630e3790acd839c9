namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// Message: a pane of the main window is shown or hidden.
    /// </summary>
    public class LantavoContentPaneVisibilityMessageObject
    {
        /// <summary>
        /// Initializes the message for the pane with the given name.
        /// </summary>
        public LantavoContentPaneVisibilityMessageObject(string paneName, bool visibility)
        {
            this.PaneName = paneName;
            this.Visibility = visibility;
        }

        /// <summary>
        /// Gets the name of the pane.
        /// </summary>
        public string PaneName { get; private set; }

        /// <summary>
        /// Gets whether the pane is shown.
        /// </summary>
        public bool Visibility { get; private set; }
    }
}
