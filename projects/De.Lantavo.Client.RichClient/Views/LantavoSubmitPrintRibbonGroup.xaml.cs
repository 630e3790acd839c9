using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "submit print" of the job views.
    /// </summary>
    public partial class LantavoSubmitPrintRibbonGroup : LantavoEnhancedRibbonGroup
    {
        /// <summary>
        /// Builds the print button of the print job declared in the XAML (view model: the submit ribbon group, on the print tab's job).
        /// </summary>
        public LantavoSubmitPrintRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
