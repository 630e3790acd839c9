// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter.Events
{
    using System.Windows;

    /// <summary>
    /// Data of the grid's SelectedItemsChanged event.
    /// </summary>
    public class SelectedItemsChangedEventArgs : RoutedEventArgs
    {
    }
}
