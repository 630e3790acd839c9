// Stand-in for the Infragistics WPF dock manager, written from the WPF client's views.
namespace Infragistics.Windows.DockManager
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Holds a document area (its content) and docked split panes (<see cref="Panes"/>).
    /// </summary>
    public class XamDockManager : ContentControl
    {
        public static readonly DependencyProperty InitialLocationProperty =
            DependencyProperty.RegisterAttached("InitialLocation", typeof(InitialPaneLocation), typeof(XamDockManager), new PropertyMetadata(InitialPaneLocation.DockedLeft));

        public XamDockManager()
        {
            this.Panes = new ObservableCollection<SplitPane>();
            this.Panes.CollectionChanged += this.Panes_CollectionChanged;
        }

        /// <summary>
        /// The docked split panes.
        /// </summary>
        public ObservableCollection<SplitPane> Panes { get; }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new List<object>();
                IEnumerator baseChildren = base.LogicalChildren;
                while (baseChildren != null && baseChildren.MoveNext())
                {
                    children.Add(baseChildren.Current);
                }

                children.AddRange(this.Panes);
                return children.GetEnumerator();
            }
        }

        public static InitialPaneLocation GetInitialLocation(DependencyObject element)
        {
            return (InitialPaneLocation)element.GetValue(InitialLocationProperty);
        }

        public static void SetInitialLocation(DependencyObject element, InitialPaneLocation value)
        {
            element.SetValue(InitialLocationProperty, value);
        }

        /// <summary>
        /// All content panes of the document area and the docked split panes, in the order they
        /// are declared.
        /// </summary>
        public IEnumerable<ContentPane> GetPanes(PaneNavigationOrder order)
        {
            return Descendants(this).OfType<ContentPane>().ToList();
        }

        private static IEnumerable<object> Descendants(DependencyObject element)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(element))
            {
                if (child is XamDockManager)
                {
                    // The panes of a nested dock manager are its own.
                    continue;
                }

                yield return child;
                if (child is DependencyObject dependencyObject)
                {
                    foreach (object descendant in Descendants(dependencyObject))
                    {
                        yield return descendant;
                    }
                }
            }
        }

        private void Panes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (object removed in e.OldItems ?? new object[0])
            {
                this.RemoveLogicalChild(removed);
            }

            foreach (object added in e.NewItems ?? new object[0])
            {
                this.AddLogicalChild(added);
            }
        }
    }
}
