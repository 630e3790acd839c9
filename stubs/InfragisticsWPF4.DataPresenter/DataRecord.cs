// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// A record that shows one data item; it has one cell per public property of the item.
    /// </summary>
    public class DataRecord : Record
    {
        private CellCollection _cells;
        private bool _isExpanded;

        public DataRecord(XamDataGrid dataPresenter, DataRecord parentDataRecord, object dataItem)
            : base(dataPresenter, parentDataRecord)
        {
            this.DataItem = dataItem;
            this.IsEnabled = true;
        }

        public object DataItem { get; }

        public override bool IsDataRecord
        {
            get { return true; }
        }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// Whether the record's children are shown; changing it raises the grid's
        /// RecordExpanded or RecordCollapsed event.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return this._isExpanded;
            }

            set
            {
                if (this._isExpanded != value)
                {
                    this._isExpanded = value;
                    this.DataPresenter.OnRecordExpandedChanged(this);
                }
            }
        }

        public CellCollection Cells
        {
            get
            {
                if (this._cells == null)
                {
                    IEnumerable<PropertyInfo> properties = this.DataItem == null
                        ? Enumerable.Empty<PropertyInfo>()
                        : this.DataItem.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0);
                    this._cells = new CellCollection(properties.Select(p => new Cell(this, new Field(p.Name, p.PropertyType))).ToList());
                }

                return this._cells;
            }
        }
    }
}
