using System.Windows.Controls;
using System.Windows;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Selects the connection setting the client connects with.
    /// </summary>
    public class LantavoServerConnectionControl : ComboBox
    {
    }
}
