// Stand-in for WPF's PresentationFramework under Mono, written from the message boxes of the rename view model.
namespace System.Windows
{
    /// <summary>
    /// The buttons a message box shows.
    /// </summary>
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4,
    }
}
