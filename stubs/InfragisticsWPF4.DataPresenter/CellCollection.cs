// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// The cells of a record, by field position.
    /// </summary>
    public class CellCollection : ReadOnlyCollection<Cell>
    {
        public CellCollection(IList<Cell> cells)
            : base(cells)
        {
        }
    }
}
