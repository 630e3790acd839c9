// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter.Events
{
    using System.Windows;

    /// <summary>
    /// Data of the grid's Sorting event; setting Cancel stops the grid's own sort.
    /// </summary>
    public class SortingEventArgs : RoutedEventArgs
    {
        public SortingEventArgs(FieldSortDescription sortDescription)
        {
            this.SortDescription = sortDescription;
        }

        public FieldSortDescription SortDescription { get; }

        public bool Cancel { get; set; }
    }
}
