namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "media size" of the copy view: the media size the selected areas request.
    /// </summary>
    public partial class LantavoMediaSizeRibbonGroup
    {
        /// <summary>
        /// Builds the media size list of the selected areas declared in the XAML.
        /// </summary>
        public LantavoMediaSizeRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
