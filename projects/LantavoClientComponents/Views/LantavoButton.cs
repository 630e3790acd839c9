using System.Windows.Controls;
using System.Windows;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Button of the client's menus and editors.
    /// </summary>
    public class LantavoButton : Button
    {
    }
}
