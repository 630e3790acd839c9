using System.Collections.Generic;
using Infragistics.Windows.Ribbon;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// A group of ribbon tabs of which the one the user selected last is selected again when the group is shown again.
    /// </summary>
    public class LantavoRibbonTabSelectionRule
    {
        /// <summary>
        /// Initializes the rule with its name and tabs.
        /// </summary>
        public LantavoRibbonTabSelectionRule(string name, params RibbonTabItem[] tabs)
        {
            this.Name = name;
            this.Tabs = tabs ?? new RibbonTabItem[0];
        }

        /// <summary>
        /// Gets the name of the rule.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the tabs of the group.
        /// </summary>
        public IReadOnlyList<RibbonTabItem> Tabs { get; private set; }

        /// <summary>
        /// Gets or sets the tab of the group the user selected last.
        /// </summary>
        public RibbonTabItem LastSelectedTab { get; set; }
    }
}
