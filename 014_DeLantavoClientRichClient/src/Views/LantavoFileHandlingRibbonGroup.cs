using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "file handling" of the job views.
    /// </summary>
    public class LantavoFileHandlingRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
