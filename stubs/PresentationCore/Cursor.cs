// Stand-in for WPF's PresentationCore under Mono, written from the fields of the shared library that name its types.
namespace System.Windows.Input
{
    /// <summary>
    /// A mouse cursor (the wait cursor of the shared library keeps the previous one in a field).
    /// </summary>
    public sealed class Cursor
    {
    }
}
