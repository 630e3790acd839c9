// Stand-in for the Infragistics WPF ribbon, written from the WPF client's views.
namespace Infragistics.Windows.Ribbon
{
    using System.Windows.Controls;

    /// <summary>
    /// A ribbon radio button.
    /// </summary>
    public class RadioButtonTool : RadioButton, IRibbonTool
    {
    }
}
