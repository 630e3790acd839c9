// Stand-in for the Infragistics WPF ribbon, written from the WPF client's views.
namespace Infragistics.Windows.Ribbon
{
    using System.Windows.Controls;

    /// <summary>
    /// A ribbon button.
    /// </summary>
    public class ButtonTool : Button, IRibbonTool
    {
    }
}
