using System.Windows.Controls;
using System.Windows.Data;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Shows in the status bar whether the client is logged on; its data context is the server connection view model.
    /// </summary>
    public class LantavoLogOnControl : CheckBox
    {
        /// <summary>
        /// Initializes the control bound to the view model's log-on state.
        /// </summary>
        public LantavoLogOnControl()
        {
            this.IsEnabled = false;
            this.Content = "Logged on";
            this.SetBinding(IsCheckedProperty, new Binding("IsLoggedOn") { Mode = BindingMode.OneWay });
        }
    }
}
