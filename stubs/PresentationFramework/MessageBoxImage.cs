// Stand-in for WPF's PresentationFramework under Mono, written from the message boxes of the scan and copy view models.
namespace System.Windows
{
    /// <summary>
    /// The icon a message box shows.
    /// </summary>
    public enum MessageBoxImage
    {
        None = 0,
        Hand = 16,
        Error = 16,
        Question = 32,
        Exclamation = 48,
        Warning = 48,
    }
}
