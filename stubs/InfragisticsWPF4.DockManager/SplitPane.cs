// Stand-in for the Infragistics WPF dock manager, written from the WPF client's views.
namespace Infragistics.Windows.DockManager
{
    using System.Windows.Controls;

    /// <summary>
    /// Panes side by side.
    /// </summary>
    public class SplitPane : ItemsControl
    {
    }
}
