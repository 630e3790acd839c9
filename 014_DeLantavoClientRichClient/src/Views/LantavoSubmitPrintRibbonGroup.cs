using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "submit print" of the job views.
    /// </summary>
    public class LantavoSubmitPrintRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
