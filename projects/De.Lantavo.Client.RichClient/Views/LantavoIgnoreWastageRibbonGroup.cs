using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "ignore wastage" of the job views.
    /// </summary>
    public class LantavoIgnoreWastageRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
