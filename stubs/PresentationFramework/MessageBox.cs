// Stand-in for WPF's PresentationFramework under Mono, written from the message boxes of the rename, scan and copy view models.
namespace System.Windows
{
    /// <summary>
    /// A message box; under Mono nothing is shown and nobody answers.
    /// </summary>
    public static class MessageBox
    {
        /// <summary>
        /// Shows nothing and gives <see cref="MessageBoxResult.None"/>.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return MessageBoxResult.None;
        }

        /// <summary>
        /// Shows nothing and gives <see cref="MessageBoxResult.None"/>.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBoxResult.None;
        }

        /// <summary>
        /// Shows nothing and gives <see cref="MessageBoxResult.None"/>, not the default result: nobody answers.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return MessageBoxResult.None;
        }
    }
}
