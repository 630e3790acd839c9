using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "copies copy" of the job views.
    /// </summary>
    public class LantavoCopiesCopyRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
