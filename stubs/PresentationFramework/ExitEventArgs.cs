// Stand-in for WPF's PresentationFramework under Mono, written from the program's exit handler (App.Application_Exit).
namespace System.Windows
{
    /// <summary>
    /// The arguments of the application's exit; the exit handler reads none of them.
    /// </summary>
    public class ExitEventArgs : EventArgs
    {
    }
}
