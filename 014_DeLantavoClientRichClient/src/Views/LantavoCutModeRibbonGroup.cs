using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "cut mode" of the job views.
    /// </summary>
    public class LantavoCutModeRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
