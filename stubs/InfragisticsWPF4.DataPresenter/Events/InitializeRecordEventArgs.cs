// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter.Events
{
    using System.Windows;

    /// <summary>
    /// Data of the grid's InitializeRecord event, raised for each record the grid creates.
    /// </summary>
    public class InitializeRecordEventArgs : RoutedEventArgs
    {
        public InitializeRecordEventArgs(Record record)
        {
            this.Record = record;
        }

        public Record Record { get; }
    }
}
