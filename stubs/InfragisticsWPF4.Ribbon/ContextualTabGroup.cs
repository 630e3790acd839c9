// Stand-in for the Infragistics WPF ribbon, written from the WPF client's views.
namespace Infragistics.Windows.Ribbon
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Markup;

    /// <summary>
    /// Ribbon tabs that are shown together, only while <see cref="IsVisible"/> is true.
    /// </summary>
    [ContentProperty(nameof(Tabs))]
    public class ContextualTabGroup : DependencyObject
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register(nameof(IsVisible), typeof(bool), typeof(ContextualTabGroup), new PropertyMetadata(true, OnIsVisibleChanged));

        public ContextualTabGroup()
        {
            this.Tabs = new ObservableCollection<RibbonTabItem>();
            this.Tabs.CollectionChanged += (sender, e) => this.ApplyVisibility();
        }

        public ObservableCollection<RibbonTabItem> Tabs { get; }

        public bool IsVisible
        {
            get { return (bool)this.GetValue(IsVisibleProperty); }
            set { this.SetValue(IsVisibleProperty, value); }
        }

        private static void OnIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ContextualTabGroup)d).ApplyVisibility();
        }

        private void ApplyVisibility()
        {
            foreach (RibbonTabItem tab in this.Tabs)
            {
                tab.Visibility = this.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
