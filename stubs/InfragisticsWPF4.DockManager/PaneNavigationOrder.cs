// Stand-in for the Infragistics WPF dock manager, written from the WPF client's views.
namespace Infragistics.Windows.DockManager
{
    /// <summary>
    /// The order in which <see cref="XamDockManager.GetPanes"/> returns the panes.
    /// </summary>
    public enum PaneNavigationOrder
    {
        /// <summary>
        /// The order in which the panes are declared.
        /// </summary>
        None,
    }
}
