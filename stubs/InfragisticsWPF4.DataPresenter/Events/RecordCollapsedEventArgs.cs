// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter.Events
{
    using System.Windows;

    /// <summary>
    /// Data of the grid's RecordCollapsed event.
    /// </summary>
    public class RecordCollapsedEventArgs : RoutedEventArgs
    {
        public RecordCollapsedEventArgs(Record record)
        {
            this.Record = record;
        }

        public Record Record { get; }
    }
}
