using System.Windows.Controls;
using System.Windows.Data;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Selects the connection setting the client connects with; its data context is the server connection view model
    /// (connection settings and the selected one).
    /// </summary>
    public class LantavoServerConnectionControl : ComboBox
    {
        /// <summary>
        /// Initializes the control bound to the view model's connection settings.
        /// </summary>
        public LantavoServerConnectionControl()
        {
            this.DisplayMemberPath = "DisplayName";
            this.SetBinding(ItemsSourceProperty, new Binding("ConnectionSettings"));
            this.SetBinding(SelectedItemProperty, new Binding("SelectedConnectionSetting") { Mode = BindingMode.TwoWay });
        }
    }
}
