// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter
{
    using System;

    /// <summary>
    /// A column of the grid: one property of the data items.
    /// </summary>
    public class Field
    {
        public Field(string name, Type dataType)
        {
            this.Name = name;
            this.DataType = dataType;
        }

        public string Name { get; }

        public Type DataType { get; }
    }
}
