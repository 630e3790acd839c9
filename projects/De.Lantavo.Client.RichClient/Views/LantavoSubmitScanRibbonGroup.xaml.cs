using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "submit scan" of the job views.
    /// </summary>
    public partial class LantavoSubmitScanRibbonGroup : LantavoEnhancedRibbonGroup
    {
        /// <summary>
        /// Builds the scan and cancel buttons declared in the XAML (view model: the scan job creator).
        /// </summary>
        public LantavoSubmitScanRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
