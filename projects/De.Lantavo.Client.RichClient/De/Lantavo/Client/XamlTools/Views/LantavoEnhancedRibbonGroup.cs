using Infragistics.Windows.Ribbon;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Ribbon group of the client's ribbon.
    /// </summary>
    public class LantavoEnhancedRibbonGroup : RibbonGroup
    {
    }
}
