// Stand-in for the Infragistics WPF ribbon, written from the WPF client's views.
namespace Infragistics.Windows.Ribbon
{
    /// <summary>
    /// A tool of the ribbon (button, toggle button, radio button, menu, gallery).
    /// </summary>
    public interface IRibbonTool
    {
    }
}
