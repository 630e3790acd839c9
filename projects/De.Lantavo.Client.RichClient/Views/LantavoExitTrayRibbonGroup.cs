using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "exit tray" of the job views.
    /// </summary>
    public class LantavoExitTrayRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
