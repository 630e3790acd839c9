using Infragistics.Windows.DockManager;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Dock pane of the main window whose visibility the user toggles from the ribbon.
    /// </summary>
    public class LantavoEnhancedContentPane : ContentPane
    {
    }
}
