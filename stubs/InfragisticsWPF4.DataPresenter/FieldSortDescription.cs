// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter
{
    using System.ComponentModel;

    /// <summary>
    /// The field and direction the records are sorted by.
    /// </summary>
    public class FieldSortDescription
    {
        public FieldSortDescription(Field field, ListSortDirection direction)
        {
            this.Field = field;
            this.Direction = direction;
        }

        public Field Field { get; }

        public ListSortDirection Direction { get; }
    }
}
