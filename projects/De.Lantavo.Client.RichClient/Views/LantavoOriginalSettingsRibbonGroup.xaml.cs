namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "original settings" of the job views: the scan mode and scan size of the selected page.
    /// </summary>
    public partial class LantavoOriginalSettingsRibbonGroup
    {
        /// <summary>
        /// Builds the scan mode buttons, the page sizes, the orientation and the custom size editors declared in the XAML.
        /// </summary>
        public LantavoOriginalSettingsRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
