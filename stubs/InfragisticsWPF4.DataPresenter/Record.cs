// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter
{
    using Infragistics.Windows.Selection;

    /// <summary>
    /// A row of a <see cref="XamDataGrid"/>.
    /// </summary>
    public abstract class Record : ISelectableItem
    {
        protected Record(XamDataGrid dataPresenter, DataRecord parentDataRecord)
        {
            this.DataPresenter = dataPresenter;
            this.ParentDataRecord = parentDataRecord;
        }

        public XamDataGrid DataPresenter { get; }

        /// <summary>
        /// The record this one is nested in, or null for a top-level record.
        /// </summary>
        public DataRecord ParentDataRecord { get; }

        public virtual bool IsDataRecord
        {
            get { return false; }
        }

        /// <summary>
        /// Whether the record is among the grid's selected records; setting it selects or unselects it.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.DataPresenter.SelectedItems.Records.Contains(this);
            }

            set
            {
                if (value == this.IsSelected)
                {
                    return;
                }

                if (value)
                {
                    this.DataPresenter.SelectedItems.Records.Add(this);
                }
                else
                {
                    this.DataPresenter.SelectedItems.Records.Remove(this);
                }
            }
        }

        /// <summary>
        /// Whether the record is the grid's active record; setting it activates it.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return this.DataPresenter.ActiveRecord == this;
            }

            set
            {
                if (value)
                {
                    this.DataPresenter.ActiveRecord = this;
                }
                else if (this.IsActive)
                {
                    this.DataPresenter.ActiveRecord = null;
                }
            }
        }
    }
}
