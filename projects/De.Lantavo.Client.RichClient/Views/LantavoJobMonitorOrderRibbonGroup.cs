using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "job monitor order" of the job views.
    /// </summary>
    public class LantavoJobMonitorOrderRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
