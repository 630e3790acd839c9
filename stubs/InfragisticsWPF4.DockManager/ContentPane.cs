// Stand-in for the Infragistics WPF dock manager, written from the WPF client's views.
namespace Infragistics.Windows.DockManager
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Infragistics.Windows.DockManager.Events;

    /// <summary>
    /// A pane that holds content.
    /// </summary>
    public class ContentPane : ContentControl
    {
        /// <summary>
        /// Raised before the pane closes.
        /// </summary>
        public event EventHandler<PaneClosingEventArgs> Closing;

        /// <summary>
        /// Where the pane is: in the document area, in a split pane docked left or right, or
        /// unknown while it is not in a dock manager.
        /// </summary>
        public PaneLocation PaneLocation
        {
            get
            {
                for (DependencyObject current = this.Parent; current != null; current = LogicalTreeHelper.GetParent(current))
                {
                    if (current is DocumentContentHost)
                    {
                        return PaneLocation.Document;
                    }

                    if (current is SplitPane && current.ReadLocalValue(XamDockManager.InitialLocationProperty) != DependencyProperty.UnsetValue)
                    {
                        return XamDockManager.GetInitialLocation(current) == InitialPaneLocation.DockedLeft ? PaneLocation.DockedLeft : PaneLocation.DockedRight;
                    }

                    if (current is XamDockManager)
                    {
                        break;
                    }
                }

                return PaneLocation.Unknown;
            }
        }
    }
}
