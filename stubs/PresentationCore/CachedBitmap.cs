// Stand-in for WPF's PresentationCore under Mono, written from the client's scan preview manager: the bitmap it creates from the scan's rows.
namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// A bitmap created from rows of pixels (only its size and format are kept: nothing draws under Mono).
    /// </summary>
    public sealed class CachedBitmap : BitmapSource
    {
        internal CachedBitmap(int pixelWidth, int pixelHeight, PixelFormat format)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Format = format;
        }

        /// <inheritdoc />
        public override int PixelWidth { get; }

        /// <inheritdoc />
        public override int PixelHeight { get; }

        /// <inheritdoc />
        public override PixelFormat Format { get; }
    }
}
