// Stand-in for WPF's PresentationCore under Mono, written from the fields of the client's view models that name its types.
namespace System.Windows.Media
{
    /// <summary>
    /// An image (the scan view models keep the shown scan in a field of this type).
    /// </summary>
    public abstract class ImageSource
    {
    }
}
