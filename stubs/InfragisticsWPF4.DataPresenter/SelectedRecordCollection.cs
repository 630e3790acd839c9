// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// The selected records of a grid; every change raises the grid's SelectedItemsChanged event.
    /// </summary>
    public class SelectedRecordCollection : Collection<Record>
    {
        private readonly XamDataGrid _owner;

        public SelectedRecordCollection(XamDataGrid owner)
        {
            this._owner = owner;
        }

        protected override void InsertItem(int index, Record item)
        {
            if (item == null || this.Contains(item))
            {
                return;
            }

            base.InsertItem(index, item);
            this._owner.OnSelectedItemsChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            this._owner.OnSelectedItemsChanged();
        }

        protected override void SetItem(int index, Record item)
        {
            base.SetItem(index, item);
            this._owner.OnSelectedItemsChanged();
        }

        protected override void ClearItems()
        {
            if (this.Count > 0)
            {
                base.ClearItems();
                this._owner.OnSelectedItemsChanged();
            }
        }
    }
}
