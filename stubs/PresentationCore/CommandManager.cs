// Stand-in for WPF's PresentationCore under Mono, written from the members that the view models' WPF relay commands call.
namespace System.Windows.Input
{
    /// <summary>
    /// Tells the commands to query their state again (the relay commands of the rename view model follow it).
    /// </summary>
    public static class CommandManager
    {
        /// <summary>
        /// Raised when the commands should query their state again.
        /// </summary>
        public static event EventHandler RequerySuggested;

        /// <summary>
        /// Raises <see cref="RequerySuggested"/>.
        /// </summary>
        public static void InvalidateRequerySuggested()
        {
            RequerySuggested?.Invoke(null, EventArgs.Empty);
        }
    }
}
