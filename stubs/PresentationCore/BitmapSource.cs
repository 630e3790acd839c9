// Stand-in for WPF's PresentationCore under Mono, written from the client's bindings that name its types.
namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// A bitmap image (the image type of the client's scan preview manager, which its kernel binds and which creates it
    /// from the scan's rows).
    /// </summary>
    public abstract class BitmapSource : ImageSource
    {
        /// <summary>
        /// Gets the width of the bitmap in pixels.
        /// </summary>
        public abstract int PixelWidth { get; }

        /// <summary>
        /// Gets the height of the bitmap in pixels.
        /// </summary>
        public abstract int PixelHeight { get; }

        /// <summary>
        /// Gets the format of the bitmap's pixels.
        /// </summary>
        public abstract PixelFormat Format { get; }

        /// <summary>
        /// Creates a bitmap from rows of pixels, each <paramref name="stride"/> bytes long.
        /// </summary>
        public static BitmapSource Create(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat, BitmapPalette palette, Array pixels, int stride)
        {
            if (pixels == null)
            {
                throw new ArgumentNullException(nameof(pixels));
            }

            if (stride < (pixelWidth * pixelFormat.BitsPerPixel + 7) / 8 || pixels.Length < stride * pixelHeight)
            {
                throw new ArgumentException("The buffer is too small for the bitmap.", nameof(pixels));
            }

            return new CachedBitmap(pixelWidth, pixelHeight, pixelFormat);
        }
    }
}
