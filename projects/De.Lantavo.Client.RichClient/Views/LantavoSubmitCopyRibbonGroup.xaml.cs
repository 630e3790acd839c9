using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "submit copy" of the job views.
    /// </summary>
    public partial class LantavoSubmitCopyRibbonGroup : LantavoEnhancedRibbonGroup
    {
        /// <summary>
        /// Builds the submit button of the copy job declared in the XAML (view model: the copy job creator).
        /// </summary>
        public LantavoSubmitCopyRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
