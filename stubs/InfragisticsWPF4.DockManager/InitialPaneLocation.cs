// Stand-in for the Infragistics WPF dock manager, written from the WPF client's views.
namespace Infragistics.Windows.DockManager
{
    /// <summary>
    /// Where a split pane of <see cref="XamDockManager.Panes"/> is docked at first.
    /// </summary>
    public enum InitialPaneLocation
    {
        DockedLeft,
        DockedRight,
    }
}
