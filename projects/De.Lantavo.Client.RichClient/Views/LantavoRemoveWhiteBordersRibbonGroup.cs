using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "remove white borders" of the job views.
    /// </summary>
    public class LantavoRemoveWhiteBordersRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
