// Stand-in for WPF's PresentationCore under Mono, written from the client's scan preview manager, which picks its bitmap's format here.
namespace System.Windows.Media
{
    /// <summary>
    /// The pixel formats of the scan preview: 8 bit gray and 24 bit RGB.
    /// </summary>
    public static class PixelFormats
    {
        /// <summary>
        /// Gets the format of 8 bit gray pixels.
        /// </summary>
        public static PixelFormat Gray8
        {
            get { return new PixelFormat(8); }
        }

        /// <summary>
        /// Gets the format of 24 bit RGB pixels.
        /// </summary>
        public static PixelFormat Rgb24
        {
            get { return new PixelFormat(24); }
        }
    }
}
