// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter
{
    using System.Collections;
    using System.Collections.Generic;
    using Infragistics.Windows.Selection;

    /// <summary>
    /// The selected items of a grid; enumerates the selected records.
    /// </summary>
    public class SelectedItemHolder : IEnumerable<ISelectableItem>
    {
        public SelectedItemHolder(XamDataGrid owner)
        {
            this.Records = new SelectedRecordCollection(owner);
        }

        public SelectedRecordCollection Records { get; }

        public IEnumerator<ISelectableItem> GetEnumerator()
        {
            foreach (Record record in this.Records)
            {
                yield return record;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
