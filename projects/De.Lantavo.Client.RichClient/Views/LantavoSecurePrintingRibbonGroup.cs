using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "secure printing" of the job views.
    /// </summary>
    public class LantavoSecurePrintingRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
