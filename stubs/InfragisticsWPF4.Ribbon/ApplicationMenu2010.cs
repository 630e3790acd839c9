// Stand-in for the Infragistics WPF ribbon, written from the WPF client's views.
namespace Infragistics.Windows.Ribbon
{
    using System.Windows.Controls;

    /// <summary>
    /// The ribbon's application menu (backstage); its items are <see cref="ApplicationMenu2010Item"/>s.
    /// </summary>
    public class ApplicationMenu2010 : ItemsControl
    {
    }
}
