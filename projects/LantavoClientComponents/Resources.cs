namespace De.Lantavo.Client.Common
{
    using System.Drawing;

    /// <summary>
    /// The images of the client library: the previews shown while a preview is missing or could not be made, in the
    /// pixel sizes of the standard previews (small 128 x 96, middle 400 x 300, large 1024 x 768).
    /// </summary>
    internal static class Resources
    {
        /// <summary>Gets the small preview shown until the preview is there.</summary>
        internal static Bitmap DefaultPreview_Small => CreatePreview(128, 96, false);

        /// <summary>Gets the middle preview shown until the preview is there.</summary>
        internal static Bitmap DefaultPreview_Middle => CreatePreview(400, 300, false);

        /// <summary>Gets the large preview shown until the preview is there.</summary>
        internal static Bitmap DefaultPreview_Large => CreatePreview(1024, 768, false);

        /// <summary>Gets the small preview shown when no preview could be made.</summary>
        internal static Bitmap ErrorPreview_Small => CreatePreview(128, 96, true);

        /// <summary>Gets the middle preview shown when no preview could be made.</summary>
        internal static Bitmap ErrorPreview_Middle => CreatePreview(400, 300, true);

        /// <summary>Gets the large preview shown when no preview could be made.</summary>
        internal static Bitmap ErrorPreview_Large => CreatePreview(1024, 768, true);

        // A light grey sheet with a frame; the error preview is crossed out in red.
        private static Bitmap CreatePreview(int width, int height, bool isError)
        {
            var bitmap = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.WhiteSmoke);
                graphics.DrawRectangle(Pens.Gray, 0, 0, width - 1, height - 1);
                if (isError)
                {
                    using (var pen = new Pen(Color.Firebrick, 2))
                    {
                        graphics.DrawLine(pen, 0, 0, width - 1, height - 1);
                        graphics.DrawLine(pen, 0, height - 1, width - 1, 0);
                    }
                }
            }

            return bitmap;
        }
    }
}
