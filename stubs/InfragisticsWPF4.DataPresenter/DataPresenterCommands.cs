// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter
{
    using System.Windows.Input;

    /// <summary>
    /// The commands a <see cref="XamDataGrid"/> executes.
    /// </summary>
    public static class DataPresenterCommands
    {
        /// <summary>
        /// Puts the active cell into edit mode.
        /// </summary>
        public static readonly RoutedCommand StartEditMode = new RoutedCommand(nameof(StartEditMode), typeof(DataPresenterCommands));

        /// <summary>
        /// Ends the edit mode of the active cell and keeps its value.
        /// </summary>
        public static readonly RoutedCommand EndEditModeAndAcceptChanges = new RoutedCommand(nameof(EndEditModeAndAcceptChanges), typeof(DataPresenterCommands));
    }
}
