namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "technical label" of the edit view: the technical label of the selected areas.
    /// </summary>
    public partial class LantavoTechnicalLabelRibbonGroup
    {
        /// <summary>
        /// Builds the label toggle and position of the selected areas declared in the XAML.
        /// </summary>
        public LantavoTechnicalLabelRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
