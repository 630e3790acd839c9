using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "submit scan" of the job views.
    /// </summary>
    public class LantavoSubmitScanRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
