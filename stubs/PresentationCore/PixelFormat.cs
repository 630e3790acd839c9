// Stand-in for WPF's PresentationCore under Mono, written from the client's scan preview manager, which builds its bitmap in this format.
namespace System.Windows.Media
{
    /// <summary>
    /// The format of a bitmap's pixels.
    /// </summary>
    public struct PixelFormat
    {
        internal PixelFormat(int bitsPerPixel)
        {
            BitsPerPixel = bitsPerPixel;
        }

        /// <summary>
        /// Gets the number of bits of one pixel.
        /// </summary>
        public int BitsPerPixel { get; }
    }
}
