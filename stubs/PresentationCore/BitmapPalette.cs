// Stand-in for WPF's PresentationCore under Mono, written from the client's scan preview manager, which creates its bitmap without a palette.
namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// The colour palette of an indexed bitmap.
    /// </summary>
    public sealed class BitmapPalette
    {
    }
}
