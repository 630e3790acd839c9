// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter.Events
{
    using System.Windows;

    /// <summary>
    /// Data of the grid's EditModeStarting event; setting Cancel keeps the cell out of edit mode.
    /// </summary>
    public class EditModeStartingEventArgs : RoutedEventArgs
    {
        public EditModeStartingEventArgs(Cell cell)
        {
            this.Cell = cell;
        }

        public Cell Cell { get; }

        public bool Cancel { get; set; }
    }
}
