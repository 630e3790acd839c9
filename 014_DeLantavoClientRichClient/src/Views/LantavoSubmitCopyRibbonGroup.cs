using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "submit copy" of the job views.
    /// </summary>
    public class LantavoSubmitCopyRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
