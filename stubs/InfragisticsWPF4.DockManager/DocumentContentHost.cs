// Stand-in for the Infragistics WPF dock manager, written from the WPF client's views.
namespace Infragistics.Windows.DockManager
{
    using System.Windows.Controls;

    /// <summary>
    /// The document area of a <see cref="XamDockManager"/>; its panes are at
    /// <see cref="PaneLocation.Document"/>.
    /// </summary>
    public class DocumentContentHost : ContentControl
    {
    }
}
