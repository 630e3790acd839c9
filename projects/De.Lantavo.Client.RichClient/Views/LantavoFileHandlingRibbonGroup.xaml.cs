using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "file handling" of the job views.
    /// </summary>
    public partial class LantavoFileHandlingRibbonGroup : LantavoEnhancedRibbonGroup
    {
        /// <summary>
        /// Builds the add files button of the print job and the remove files and recall buttons of the scan job declared in the XAML.
        /// </summary>
        public LantavoFileHandlingRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
