// Stand-in for the Infragistics WPF ribbon, written from the WPF client's views.
namespace Infragistics.Windows.Ribbon
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The ribbon: an application menu, tabs and contextual tab groups, one tab selected.
    /// </summary>
    public class XamRibbon : Control
    {
        public static readonly DependencyProperty ApplicationMenu2010Property =
            DependencyProperty.Register(nameof(ApplicationMenu2010), typeof(ApplicationMenu2010), typeof(XamRibbon));

        public static readonly DependencyProperty SelectedTabProperty =
            DependencyProperty.Register(nameof(SelectedTab), typeof(RibbonTabItem), typeof(XamRibbon));

        public XamRibbon()
        {
            this.Tabs = new ObservableCollection<RibbonTabItem>();
            this.ContextualTabGroups = new ObservableCollection<ContextualTabGroup>();
        }

        public ApplicationMenu2010 ApplicationMenu2010
        {
            get { return (ApplicationMenu2010)this.GetValue(ApplicationMenu2010Property); }
            set { this.SetValue(ApplicationMenu2010Property, value); }
        }

        public ObservableCollection<RibbonTabItem> Tabs { get; }

        public ObservableCollection<ContextualTabGroup> ContextualTabGroups { get; }

        public RibbonTabItem SelectedTab
        {
            get { return (RibbonTabItem)this.GetValue(SelectedTabProperty); }
            set { this.SetValue(SelectedTabProperty, value); }
        }

        /// <summary>
        /// Selects the next shown tab after the selected one (the tabs first, then those of the
        /// visible contextual groups), going round to the first; returns whether one was selected.
        /// </summary>
        public bool SelectNextTab()
        {
            List<RibbonTabItem> shown = this.Tabs
                .Concat(this.ContextualTabGroups.Where(g => g.IsVisible).SelectMany(g => g.Tabs))
                .Where(t => t.Visibility == Visibility.Visible)
                .ToList();
            if (shown.Count == 0)
            {
                return false;
            }

            int index = shown.IndexOf(this.SelectedTab);
            this.SelectedTab = shown[(index + 1) % shown.Count];
            return true;
        }
    }
}
