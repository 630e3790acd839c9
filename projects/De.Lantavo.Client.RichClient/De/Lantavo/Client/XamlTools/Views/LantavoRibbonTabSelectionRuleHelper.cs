using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using De.DorraRo;
using Infragistics.Windows.Ribbon;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Applies tab selection rules to a ribbon: remembers the tab the user selected in each rule's group and selects it
    /// again when one of the group's tabs becomes visible.
    /// </summary>
    public class LantavoRibbonTabSelectionRuleHelper
    {
        private readonly XamRibbon ribbon;
        private readonly LantavoRibbonTabSelectionRule[] rules;

        /// <summary>
        /// Initializes the helper for the ribbon and its rules.
        /// </summary>
        public LantavoRibbonTabSelectionRuleHelper(XamRibbon ribbon, params LantavoRibbonTabSelectionRule[] rules)
        {
            if (ribbon == null) throw new ArgumentNullException(nameof(ribbon));
            this.ribbon = ribbon;
            this.rules = rules ?? new LantavoRibbonTabSelectionRule[0];
            DependencyPropertyDescriptor.FromProperty(XamRibbon.SelectedTabProperty, typeof(XamRibbon)).AddValueChanged(ribbon, this.Ribbon_SelectedTabChanged);
            foreach (var tab in this.rules.SelectMany(x => x.Tabs).Where(x => x != null).Distinct())
            {
                tab.IsVisibleChanged += this.Tab_IsVisibleChanged;
            }
        }

        private void Ribbon_SelectedTabChanged(object sender, EventArgs e)
        {
            var selectedTab = this.ribbon.SelectedTab;
            foreach (var rule in this.rules.Where(x => x.Tabs.Contains(selectedTab)))
            {
                rule.LastSelectedTab = selectedTab;
            }
        }

        private void Tab_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var tab = sender as RibbonTabItem;
                if (tab != null && tab.IsVisible)
                {
                    var rule = this.rules.FirstOrDefault(x => x.Tabs.Contains(tab) && x.LastSelectedTab != null && x.LastSelectedTab.IsVisible);
                    if (rule != null)
                    {
                        this.ribbon.SelectedTab = rule.LastSelectedTab;
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
