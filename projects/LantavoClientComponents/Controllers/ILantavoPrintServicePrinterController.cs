/*
 * Contract for a printer controller that merges several controller, download-acceptor and callback
 * interfaces with property-change notification. It raises events when printers are added, updated
 * or deleted, and when a host printer function or counter reset is requested.
 */
using System;
using De.DorraRo;
using System.ComponentModel;

namespace De.Lantavo.Client.Common.Controllers {
    public interface ILantavoPrintServicePrinterController : ILantavoController, ILantavoControllerBase, ILantavoDownloadAcceptor, INotifyPropertyChanged, ILantavoServiceCallbackPrintServicePrinter {
        event EventHandler<LantavoPrinterChangedEventArgs> PrinterAdded;

        event EventHandler<LantavoPrinterChangedEventArgs> PrinterUpdated;

        event EventHandler<LantavoPrinterDeletedEventArgs> PrinterDeleted;

        event EventHandler<LantavoHostPrinterFunctionEventArgs> ExecuteHostPrinterFunctionRequested;

        event EventHandler<LantavoHostPrinterResetCounterEventArgs> ExecuteHostPrinterResetCounterRequested;

        /// <summary>
        /// Receives the new state info for the printer identified by printerId.
        /// </summary>
        void PrinterStateInfoChanged(long printerId, De.DorraRo.Model.LantavoPrinterStateInfo printerState);
    }
}
