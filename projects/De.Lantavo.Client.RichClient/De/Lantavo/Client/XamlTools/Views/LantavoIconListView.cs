using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// List of items shown as icons.
    /// </summary>
    public class LantavoIconListView : ListView
    {
    }
}
