using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "nesting" of the job views.
    /// </summary>
    public class LantavoNestingRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
