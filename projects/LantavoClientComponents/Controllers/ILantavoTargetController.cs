namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using De.DorraRo;
    using De.DorraRo.Model;
    using De.Lantavo.Printer;

    /// <summary>
    /// Keeps the printers of the server and changes them.
    /// </summary>
    public interface ILantavoTargetController : ILantavoTargetProvider, ILantavoController, INotifyPropertyChanged
    {
        event EventHandler<EventArgs> TargetsChanged;

        event EventHandler<EventArgs> TargetsCollectionChanged;

        LantavoInstalledPrinter HostPrinter { get; }

        ObservableCollection<LantavoInstalledPrinter> GuestPrinters { get; }

        ObservableCollection<LantavoInstalledPrinter> InstalledPrinters { get; }

        ObservableCollection<LantavoPrintServiceInfo> PrintServices { get; }

        void AddTarget(LantavoInstalledPrinter installedPrinter);

        void DeleteTarget(LantavoInstalledPrinter installedPrinter);

        void UpdateTarget(LantavoInstalledPrinter installedPrinter);

        void ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction function, int additionalParameter);

        void ResetHostPrinterCounter(LantavoHostPrinterCounterReset option);
    }
}
