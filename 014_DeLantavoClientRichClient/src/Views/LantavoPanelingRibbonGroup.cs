using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "paneling" of the job views.
    /// </summary>
    public class LantavoPanelingRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
