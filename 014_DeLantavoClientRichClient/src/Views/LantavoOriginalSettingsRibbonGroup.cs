using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "original settings" of the job views.
    /// </summary>
    public class LantavoOriginalSettingsRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
