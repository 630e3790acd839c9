// Stand-in for the Infragistics WPF controls (core), written from the WPF client's views.
namespace Infragistics.Windows.Selection
{
    /// <summary>
    /// An item that can be selected in a control, such as a record or a cell.
    /// </summary>
    public interface ISelectableItem
    {
        bool IsSelected { get; }
    }
}
