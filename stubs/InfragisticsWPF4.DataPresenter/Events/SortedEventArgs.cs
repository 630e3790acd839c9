// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter.Events
{
    using System.Windows;

    /// <summary>
    /// Data of the grid's Sorted event.
    /// </summary>
    public class SortedEventArgs : RoutedEventArgs
    {
        public SortedEventArgs(FieldSortDescription sortDescription)
        {
            this.SortDescription = sortDescription;
        }

        public FieldSortDescription SortDescription { get; }
    }
}
