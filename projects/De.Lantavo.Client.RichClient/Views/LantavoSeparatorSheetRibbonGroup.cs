using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "separator sheet" of the job views.
    /// </summary>
    public class LantavoSeparatorSheetRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
