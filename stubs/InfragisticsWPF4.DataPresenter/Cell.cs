// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter
{
    using Infragistics.Windows.Selection;

    /// <summary>
    /// The value of one field in one record.
    /// </summary>
    public class Cell : ISelectableItem
    {
        public Cell(DataRecord record, Field field)
        {
            this.Record = record;
            this.Field = field;
        }

        public DataRecord Record { get; }

        public Field Field { get; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// Whether the cell is being edited; set by the grid's edit mode commands.
        /// </summary>
        public bool IsInEditMode { get; internal set; }
    }
}
