using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "template" of the job views.
    /// </summary>
    public partial class LantavoTemplateRibbonGroup : LantavoEnhancedRibbonGroup
    {
        /// <summary>
        /// Builds the template list with its apply, create and delete buttons declared in the XAML (view model: the template ribbon group, on the print tab's job).
        /// </summary>
        public LantavoTemplateRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
