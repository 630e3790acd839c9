// Stand-in for the Infragistics WPF ribbon, written from the WPF client's views.
namespace Infragistics.Windows.Ribbon
{
    using System.Windows.Controls;

    /// <summary>
    /// Shows a <see cref="MenuTool"/> where it is placed (for example in the quick access toolbar).
    /// </summary>
    public class MenuToolPresenter : ContentControl
    {
    }
}
