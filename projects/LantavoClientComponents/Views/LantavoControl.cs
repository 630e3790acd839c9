using System.Windows.Controls;
using System.Windows;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Base of the client's views.
    /// </summary>
    public class LantavoControl : UserControl
    {
    }
}
