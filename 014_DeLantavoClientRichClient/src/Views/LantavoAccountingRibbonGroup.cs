using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "accounting" of the job views.
    /// </summary>
    public class LantavoAccountingRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
