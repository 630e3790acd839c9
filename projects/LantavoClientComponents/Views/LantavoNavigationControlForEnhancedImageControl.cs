using System.Windows.Controls;
using System.Windows;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Zoom and pan of the enhanced preview.
    /// </summary>
    public class LantavoNavigationControlForEnhancedImageControl : UserControl
    {
    }
}
