using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "offset" of the job views.
    /// </summary>
    public class LantavoOffsetRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
