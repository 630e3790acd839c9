// Stand-in for the Infragistics WPF dock manager, written from the WPF client's views.
namespace Infragistics.Windows.DockManager.Events
{
    using System.Windows;

    /// <summary>
    /// Data of a pane's Closing event; setting Cancel keeps the pane open.
    /// </summary>
    public class PaneClosingEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
    }
}
