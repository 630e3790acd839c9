using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "directory handling" of the job views.
    /// </summary>
    public partial class LantavoDirectoryHandlingRibbonGroup : LantavoEnhancedRibbonGroup
    {
        /// <summary>
        /// Builds the add directory, reset directory and preview buttons declared in the XAML (view model: the file rename job creator).
        /// </summary>
        public LantavoDirectoryHandlingRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
