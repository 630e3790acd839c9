/*
 * Contract for client sessions with a callback channel of type TChannel. Clients log on with an id
 * and a client type, and a session is found by that id or through the current
 * System.ServiceModel.OperationContext. It pushes change info to one client or to all, raises
 * log-on and log-off events, holds a nullable shutdown reason, and routes printer operations to
 * print services.
 */
using System;
using System.Collections.Generic;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Server
{
    public interface ILantavoSessionManager<TChannel>
    {
        LantavoShutdownReason? ShutdownReason { get; } 
        event EventHandler<LantavoClientLogOnOffEventArgs> ClientLogOff;
        event EventHandler<LantavoClientLogOnOffEventArgs> ClientLogOn;
        void Initialize();
        void LogOn(Guid clientId, LantavoClientTypes clientType);
        void LogOff();
        System.ServiceModel.OperationContext GetCurrentOperationContext();
        LantavoSessionInfo GetCurrentSessionInfo();
        LantavoSessionInfo GetSessionInfo(Guid clientId);
        /// <summary>
        /// Returns the callback channel for a client id, the same key taken by GetSessionInfo and
        /// AddChangeInfoToClient.
        /// </summary>
        TChannel GetCallbackChannel(Guid clientId);
        void AddChangeInfoToClient(Guid clientId, LantavoChanges changes);
        void AddChangeInfoToAllClients(LantavoChanges changes);
        /// <summary>
        /// LantavoClientTypes is passed as clientTypes, plural, and the result is a collection of
        /// matching sessions.
        /// </summary>
        ICollection<LantavoSessionInfo> GetClientsByType(LantavoClientTypes clientTypes);
        IEnumerable<LantavoPrintServiceInfo> GetActivePrintServiceInfos();
        void RemovePrintServiceFromPrinter(LantavoInstalledPrinter printer);
        void UpdatePrinterAtPrintService(LantavoInstalledPrinter printer);
        void AssignPrintServiceToPrinter(LantavoInstalledPrinter printer);
        void ExecuteHostPrinterAction(LantavoInstalledPrinter printer, LantavoOpenApiExecuteFunction openApiExecuteFunction, int additionalParameter);
        void ExecuteHostPrinterResetCounter(LantavoInstalledPrinter printer, LantavoOpenApiCounters counters);
        void InformAllClientsExceptMonitorAboutServerShutdown(LantavoShutdownReason reason);
    }
}
