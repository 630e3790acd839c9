// Stand-in for the Infragistics WPF ribbon, written from the WPF client's views.
namespace Infragistics.Windows.Ribbon
{
    using System;
    using System.Windows.Controls;
    using Infragistics.Windows.Ribbon.Events;

    /// <summary>
    /// A ribbon gallery: a list of items of which one is selected; selecting one raises
    /// <see cref="ItemSelected"/>.
    /// </summary>
    public class GalleryTool : ListBox, IRibbonTool
    {
        public event EventHandler<GalleryItemEventArgs> ItemSelected;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (this.SelectedItem != null)
            {
                this.ItemSelected?.Invoke(this, new GalleryItemEventArgs(this, this.SelectedItem));
            }
        }
    }
}
