/*
 * Contract for printer targets and installed printers. It exposes the host printer, the targets,
 * installed and cloned installed printers, available printer info and a settable media manager.
 * Targets are added, updated, looked up and deleted by Int64 id, and printers are matched to
 * targets and to print service Guids. Printer packages arrive by file path or folder, and host
 * printer actions and counter resets pass through it.
 */
using System;
using System.Collections.Generic;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Server
{
    public interface ILantavoTargetManager
    {
        LantavoInstalledPrinter HostPrinter { get; }
        IEnumerable<ILantavoTarget> Targets { get; }
        IEnumerable<LantavoInstalledPrinter> InstalledPrinters { get; }
        IEnumerable<LantavoInstalledPrinter> ClonedInstalledPrinters { get; }
        IEnumerable<LantavoPrinterInfo> AvailablePrinterInfos { get; }
        bool Initialized { get; }


        ILantavoMediaManager MediaManager { get; set; }
        string StaticPrinterDirectory { get; }

        [Obsolete("No more guest printer")]
        event EventHandler<LantavoAvailablePrinterChangedEventArgs> AvailablePrinterChanged;

        event EventHandler<LantavoTargetChangedEventArgs> TargetChanged;
        event EventHandler<EventArgs> WakeUpPrinterNeeded;
        void Initialize();
        /// <summary>
        /// Both lookups return a nullable Guid, so a printer id can yield null instead of a print
        /// service.
        /// </summary>
        Guid? GetPrintServiceForPrinter(Int64 printerId);
        Guid? GetAvailablePrintServiceForPrinter(Int64 printerId);
        void UpdatePrinterStateInfo(LantavoPrinterStateInfo printerStateInfo, Int64 printerId, LantavoClientTypes clientType);
        /// <summary>
        /// Returns an Int64 id, the same id type that GetTarget, DeleteTarget and
        /// GetPrintersForTargetId take.
        /// </summary>
        Int64 AddTarget(ILantavoTarget target);
        void DeleteTarget(Int64 targetId);
        void UpdateTarget(ILantavoTarget target);
        ILantavoTarget GetTarget(Int64 targetId);
        ICollection<LantavoInstalledPrinter> GetPrintersForTargetId(Int64 targetId);
        void AddPrinterPackage(string filePath, Guid? interactionId, Guid clientId);
        void AddPrinterPackage(string filePath);
        bool AddOrUpdateAvailablePrinter(string sourceFolder);
        void ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction openApiExecuteFunction, int additionalParameter);
        void ResetHostPrinterCounter(LantavoHostPrinterCounterReset resetMethod);
    }
}
