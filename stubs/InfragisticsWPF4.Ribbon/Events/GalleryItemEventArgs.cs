// Stand-in for the Infragistics WPF ribbon, written from the WPF client's views.
namespace Infragistics.Windows.Ribbon.Events
{
    using System.Windows;

    /// <summary>
    /// Data of a gallery's ItemSelected event.
    /// </summary>
    public class GalleryItemEventArgs : RoutedEventArgs
    {
        public GalleryItemEventArgs(GalleryTool galleryTool, object item)
        {
            this.GalleryTool = galleryTool;
            this.Item = item;
        }

        public GalleryTool GalleryTool { get; }

        public object Item { get; }
    }
}
