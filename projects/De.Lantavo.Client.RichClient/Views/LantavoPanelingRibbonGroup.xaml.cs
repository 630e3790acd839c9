namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "paneling" of the scaling and placement view: the panel setting of the selected areas.
    /// </summary>
    public partial class LantavoPanelingRibbonGroup
    {
        /// <summary>
        /// Builds the panel mode, count and width editors of the selected areas declared in the XAML.
        /// </summary>
        public LantavoPanelingRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
