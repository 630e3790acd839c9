using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "directory handling" of the job views.
    /// </summary>
    public class LantavoDirectoryHandlingRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
