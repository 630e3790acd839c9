// Stand-in for WPF's PresentationCore under Mono, written from the client's bindings that name its types.
namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// A bitmap image (the image type of the client's scan preview manager, which its kernel binds).
    /// </summary>
    public abstract class BitmapSource : ImageSource
    {
    }
}
