using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "job history actions" of the job views.
    /// </summary>
    public class LantavoJobHistoryActionsRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
