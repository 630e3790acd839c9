using System.Windows.Controls;
using System.Windows;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Numeric editor with a slider.
    /// </summary>
    public class LantavoNumericEditorWithSliderWrapperControl : UserControl
    {
    }
}
