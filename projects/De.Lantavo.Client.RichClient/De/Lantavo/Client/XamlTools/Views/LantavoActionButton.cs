using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Button that runs an action of its view.
    /// </summary>
    public class LantavoActionButton : Button
    {
    }
}
