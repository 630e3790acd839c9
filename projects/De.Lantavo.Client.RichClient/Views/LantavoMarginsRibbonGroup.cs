using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "margins" of the job views.
    /// </summary>
    public class LantavoMarginsRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
