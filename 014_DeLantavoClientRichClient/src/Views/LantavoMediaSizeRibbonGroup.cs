using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "media size" of the job views.
    /// </summary>
    public class LantavoMediaSizeRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
