using System.Windows.Controls;
using System.Windows;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Shows the preview of a job page.
    /// </summary>
    public class LantavoJobPagePreviewControl : UserControl
    {
    }
}
