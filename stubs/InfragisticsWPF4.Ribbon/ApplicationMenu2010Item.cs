// Stand-in for the Infragistics WPF ribbon, written from the WPF client's views.
namespace Infragistics.Windows.Ribbon
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// An entry of the application menu; a click raises <see cref="Click"/>.
    /// </summary>
    public class ApplicationMenu2010Item : ContentControl
    {
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent(nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ApplicationMenu2010Item));

        public event RoutedEventHandler Click
        {
            add { this.AddHandler(ClickEvent, value); }
            remove { this.RemoveHandler(ClickEvent, value); }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            this.RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }
    }
}
