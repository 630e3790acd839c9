using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "technical label" of the job views.
    /// </summary>
    public class LantavoTechnicalLabelRibbonGroup : LantavoEnhancedRibbonGroup
    {
    }
}
