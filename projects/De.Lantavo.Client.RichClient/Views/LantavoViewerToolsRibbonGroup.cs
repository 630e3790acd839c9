using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "viewer tools" of the job views.
    /// </summary>
    public class LantavoViewerToolsRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
