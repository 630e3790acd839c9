// Stand-in for WPF's PresentationFramework under Mono, written from the message boxes of the rename view model.
namespace System.Windows
{
    /// <summary>
    /// The button a message box was closed with.
    /// </summary>
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7,
    }
}
