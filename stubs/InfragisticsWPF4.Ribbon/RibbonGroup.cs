// Stand-in for the Infragistics WPF ribbon, written from the WPF client's views.
namespace Infragistics.Windows.Ribbon
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A group of tools on a ribbon tab, with an optional button that opens the group's dialog.
    /// </summary>
    public class RibbonGroup : ItemsControl
    {
        public static readonly DependencyProperty DialogBoxLauncherToolProperty =
            DependencyProperty.Register(nameof(DialogBoxLauncherTool), typeof(ButtonTool), typeof(RibbonGroup));

        public ButtonTool DialogBoxLauncherTool
        {
            get { return (ButtonTool)this.GetValue(DialogBoxLauncherToolProperty); }
            set { this.SetValue(DialogBoxLauncherToolProperty, value); }
        }
    }
}
