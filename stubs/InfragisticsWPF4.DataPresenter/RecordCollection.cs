// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// The top-level records of a grid, in the order of its data source.
    /// </summary>
    public class RecordCollection : ReadOnlyCollection<Record>
    {
        public RecordCollection(IList<Record> records)
            : base(records)
        {
        }
    }
}
