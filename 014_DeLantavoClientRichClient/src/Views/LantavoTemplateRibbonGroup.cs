using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "template" of the job views.
    /// </summary>
    public class LantavoTemplateRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
