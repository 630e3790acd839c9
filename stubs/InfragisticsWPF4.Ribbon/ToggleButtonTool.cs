// Stand-in for the Infragistics WPF ribbon, written from the WPF client's views.
namespace Infragistics.Windows.Ribbon
{
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// A ribbon button that stays pressed (IsChecked).
    /// </summary>
    public class ToggleButtonTool : ToggleButton, IRibbonTool
    {
    }
}
