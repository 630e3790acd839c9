// Stand-in for the Infragistics WPF dock manager, written from the WPF client's views.
namespace Infragistics.Windows.DockManager
{
    using System.Windows.Controls;

    /// <summary>
    /// Panes as tabs; the selected item is the pane shown.
    /// </summary>
    public class TabGroupPane : TabControl
    {
    }
}
