using Infragistics.Windows.Ribbon;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Helpers for the items of the ribbon's galleries.
    /// </summary>
    public static class LantavoGalleryToolItems
    {
        /// <summary>
        /// Scrolls the gallery so its selected item is visible.
        /// </summary>
        public static void BringSelectedItemIntoView(GalleryTool galleryTool)
        {
            if (galleryTool?.SelectedItem != null)
            {
                galleryTool.ScrollIntoView(galleryTool.SelectedItem);
            }
        }
    }
}
