using System.Linq;
using Infragistics.Windows.DataPresenter;

namespace De.Lantavo.Client.XamlTools.ViewHelpers
{
    /// <summary>
    /// Data grid of the job creator views, with a column chooser.
    /// </summary>
    public class LantavoXamDataGrid : XamDataGrid
    {
        /// <summary>
        /// Gets the field layout whose columns the column chooser shows, or null while it is closed.
        /// </summary>
        public FieldLayout ColumnChooserFieldLayout { get; private set; }

        /// <summary>
        /// Opens the column chooser for the field layout whose key is the tag of the menu item the user chose.
        /// </summary>
        public void ShowColumnChooser(object fieldLayoutKey)
        {
            this.ColumnChooserFieldLayout = this.FieldLayouts.FirstOrDefault(x => Equals(x.Key, fieldLayoutKey)) ?? this.FieldLayouts.FirstOrDefault();
        }
    }
}
