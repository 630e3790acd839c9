// Stand-in for the Infragistics WPF ribbon, written from the WPF client's views.
namespace Infragistics.Windows.Ribbon
{
    using System.Windows.Controls;

    /// <summary>
    /// A ribbon drop-down menu that holds other tools.
    /// </summary>
    public class MenuTool : MenuItem, IRibbonTool
    {
    }
}
