using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "file settings" of the job views.
    /// </summary>
    public class LantavoFileSettingsRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
