// Stand-in for the Infragistics WPF dock manager, written from the WPF client's views.
namespace Infragistics.Windows.DockManager
{
    /// <summary>
    /// Where a pane is now.
    /// </summary>
    public enum PaneLocation
    {
        Unknown,
        DockedLeft,
        DockedRight,
        Document,
        Floating,
    }
}
