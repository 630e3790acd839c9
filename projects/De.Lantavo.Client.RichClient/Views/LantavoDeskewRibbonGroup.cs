using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "deskew" of the job views.
    /// </summary>
    public class LantavoDeskewRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
