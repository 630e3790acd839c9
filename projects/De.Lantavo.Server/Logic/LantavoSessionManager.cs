/*
 * Tracks one WCF session per logged-on client id and pushes queued change flags back to those
 * clients over their callback channels. LogOn records the calling OperationContext and hooks its
 * channel's Faulted and Closed events, first refusing or clearing an earlier session under the
 * same id. Those events lead to RemoveDeadClientsFromDictionary, which drops closed or faulted
 * entries and raises ClientLogOff. The AddChangeInfo methods OR flags into the entries. A
 * one-second timer starts a BackgroundWorker pass that sends pending flags, letting user clients
 * take turns through a shared position counter. The printer methods resolve a printer's
 * PrintServiceId to that service's callback channel and forward add, update, delete, function and
 * counter requests to it.
 */
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// This class keeps one LantavoSessionInfo per logged-on client id. Every access to the
    /// dictionary goes through _dictionaryLockSlim, and most public members require Initialize to
    /// have been called and Dispose not to have been called.
    /// </summary>
    public class LantavoSessionManager : ILantavoSessionManager, ILantavoSessionManager<ILantavoServiceCallback>, IDisposable
    {
        /// <summary>
        /// Used as both due time and period of the timer, in milliseconds. The first push pass is
        /// attempted one second after Initialize, then once per second.
        /// </summary>
        private const uint _interval = 1000u;
        /// <summary>
        /// Set only in ExecuteInitialization. While it is false, the guarded public members throw
        /// InvalidOperationException.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Set by Dispose(bool). Once it is true, guarded members throw ObjectDisposedException and
        /// a second Dispose call does nothing.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Keyed by the id given to LogOn. A repeated LogOn for the same id overwrites the entry
        /// through the indexer, so the dictionary never holds duplicates of one id.
        /// </summary>
        private readonly Dictionary<Guid, LantavoSessionInfo> _clientInfoDict = new Dictionary<Guid, LantavoSessionInfo>();
        /// <summary>
        /// SupportsRecursion is needed because calls nest: LogOn holds the upgradeable lock while
        /// ExecuteLogIn takes the write lock. CleanUpOldSessionInfo may also call
        /// RemoveDeadClientsFromDictionary, which takes the upgradeable and write locks again and
        /// then read locks through ExecuteAddChangeInfoToAllClients.
        /// </summary>
        private ReaderWriterLockSlim _dictionaryLockSlim = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Runs SendChangesThread_DoWork. The timer callback starts it only while it is idle, so
        /// push passes do not overlap.
        /// </summary>
        private BackgroundWorker _sendChangesThread;
        /// <summary>
        /// Calls SendChangesThreadTimer_OnTimedEvent every _interval milliseconds on a thread-pool
        /// thread, independent of any client call.
        /// </summary>
        private Timer _sendChangesThreadTimer;
        /// <summary>
        /// Position, in the dictionary's enumeration order as used by ElementAt, of the user client
        /// whose turn it is in DoWork. Removing entries can shift which client a position refers
        /// to.
        /// </summary>
        private int _nextUserClientToBeInformedPosition;

        /// <summary>
        /// Reason for shutdown of server.
        /// </summary>
        public LantavoShutdownReason? ShutdownReason { get; private set; }

        /// <summary>
        /// Notifies the receiver that the client has logged off.
        /// </summary>
        public event EventHandler<LantavoClientLogOnOffEventArgs> ClientLogOff;
        /// <summary>
        /// Raised from RemoveDeadClientsFromDictionary once per removed entry, after that method
        /// has released its own locks.
        /// </summary>
        private void OnClientLogOff(LantavoClientLogOnOffEventArgs e)
        {
            ClientLogOff.Raise(this, e);
        }

        /// <summary>
        /// Notifies the receiver that the client has logged on.
        /// </summary>
        public event EventHandler<LantavoClientLogOnOffEventArgs> ClientLogOn;
        /// <summary>
        /// Raised by LogOn after the dictionary lock is released and the new entry is already
        /// stored.
        /// </summary>
        private void OnClientLogOn(LantavoClientLogOnOffEventArgs e)
        {
            ClientLogOn.Raise(this, e);
        }

        public LantavoSessionManager() { }
        /// <summary>
        /// Creates this instance.
        /// </summary>
        [LantavoTraceEntryExit]
        public void Initialize()
        {
            // The disposed check comes before the initialized check, so a disposed instance
            // reports ObjectDisposedException whether or not it was initialized. Most public
            // members open with this same pair of checks.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // A second call throws instead of creating a second worker and timer, which would
            // leave the first timer firing against a replaced worker field.
            if (_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonAlreadyInitialized, GetType().FullName));
            }

            this.ExecuteInitialization();
        }

        /// <summary>
        /// Adds a client to the list of managed clients.
        /// </summary>
        /// <param name="clientId">The guid of the client to log on.</param>
        /// <param name="clientType">The client type.</param>
        [LantavoTraceEntryExit]
        public void LogOn(Guid clientId, LantavoClientTypes clientType)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (_initialized == false)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            // Only one thread at a time can hold the upgradeable lock. Two concurrent LogOn calls
            // for the same id therefore cannot both pass CleanUpOldSessionInfo before either has
            // stored its entry.
            _dictionaryLockSlim.EnterUpgradeableReadLock();
            try
            {
                // Throws LantavoConcurrentLogOnException when the id still has an Opened channel.
                // An earlier entry in any other state has its channel closed or aborted, and dead
                // entries are purged, before the new one is stored.
                CleanUpOldSessionInfo(clientId, clientType);
                // ExecuteLogIn throws InvalidOperationException when no OperationContext is
                // current, that is, when LogOn runs outside a WCF operation.
                ExecuteLogIn(clientId, clientType);
            }
            catch (InvalidOperationException ioe)
            {
                // Every InvalidOperationException from the two calls above is reported with the
                // no-operation-context message; the original is kept as the inner exception.
                throw new LantavoOperationFailedException(DorraRoResource.OperationFailedException_NoOperationContextAvailable_Message, ioe);
            }
            finally
            {
                _dictionaryLockSlim.ExitUpgradeableReadLock();
            }

            OnClientLogOn(new LantavoClientLogOnOffEventArgs(clientId, clientType));

            // A printer-hosting client changes the set of print services. Every logged-on client,
            // the new one included, gets the Printer flag queued for the next push pass.
            if (clientType.HasFlag(LantavoClientTypes.PrinterHosting))
            {
                AddChangeInfoToAllClients(LantavoChanges.Printer);
            }
        }

        /// <summary>
        /// Remove from dictionary of managed clients.
        /// </summary>
        [LantavoTraceEntryExit]
        public void LogOff()
        {
            // Throws when disposed or not initialized. Returns null when the call has no operation
            // context, no session id, or a session id matching zero or several entries.
            LantavoSessionInfo currentSession = GetCurrentSessionInfo();

            // The entry is not removed here. Closing the channel raises its Closed event, and the
            // handler attached in ExecuteLogIn then purges closed and faulted entries.
            if (currentSession != null)
            {
                // We need to delay the closing of the OperationContext to 
                // prevent exceptions to be raised during wcf communication shutdown
                Task.Delay(100)
                    .ContinueWith(t => { currentSession.ClientOperationContext.Channel.Close(); })
                    .WaitNot("LogOff-Channel-Close", true, null, null);
            }
            else
            {
                LantavoTracer.TraceError("The current session is null, logoff cannot proceed.");
            }
        }

        /// <summary>
        /// Gets the current operation context.
        /// </summary>
        /// <returns>The current OperationContext.</returns>
        public OperationContext GetCurrentOperationContext()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (_initialized == false)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            // This is null when the calling thread is not running a WCF operation, such as the
            // timer or worker threads; ExecuteLogIn, ExecuteGetCurrentSessionInfo and
            // HandleChannelStateChangedEvent each handle null.
            return OperationContext.Current;
        }

        /// <summary>
        /// Gets the client info object for the currently executed client operation.
        /// </summary>
        /// <returns>
        /// The session info.
        /// </returns>
        [LantavoTraceEntryExit]
        public LantavoSessionInfo GetCurrentSessionInfo()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (_initialized == false)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            return ExecuteGetCurrentSessionInfo();
        }

        /// <summary>
        /// Gets the client info object for the specified client.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <returns>
        /// The session info.
        /// </returns>
        public LantavoSessionInfo GetSessionInfo(Guid clientId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (_initialized == false)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            // A plain read lock is enough because the lookup does not change the dictionary.
            _dictionaryLockSlim.EnterReadLock();
            try
            {
                LantavoSessionInfo foundSession;
                if (_clientInfoDict.TryGetValue(clientId, out foundSession))
                {
                    return foundSession;
                }
                else
                {
                    // The printer methods below catch this ArgumentException and turn a print
                    // service that is not logged on into a trace warning.
                    throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The client with ID {0} cannot be found.", clientId));
                }
            }
            finally
            {
                _dictionaryLockSlim.ExitReadLock();
            }
        }

        /// <summary>
        /// Gets the callback channel for the client with the specified id.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <returns>The callback channel for the client.</returns>
        public ILantavoServiceCallback GetCallbackChannel(Guid clientId)
        {
            // An unknown id throws ArgumentException from GetSessionInfo, which passes up to this
            // method's callers.
            LantavoSessionInfo sessionInfo = GetSessionInfo(clientId);
            if (sessionInfo?.ClientOperationContext == null)
            {
                LantavoTracer.TraceError("Client ID {0} could not be resolved to existing operation context.", clientId);
            }
            // The channel comes from the context stored at LogOn. The call therefore reaches the
            // client that owns clientId, not the client of the current operation.
            return sessionInfo.ClientOperationContext.GetCallbackChannel<ILantavoServiceCallback>();
        }

        /// <summary>
        /// Sets the new changes for the given client.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="changes">The object changes.</param>
        [LantavoTraceEntryExit]
        public void AddChangeInfoToClient(Guid clientId, LantavoChanges changes)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (_initialized == false)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            // Flags accumulate until the next push pass hands them over through
            // RetrieveAndResetChanges. For example, adding Printer and then PrintService leaves
            // both bits set. An unknown id throws ArgumentException from
            // ActOnSessionInfoForClient.
            ActOnSessionInfoForClient(clientId, info => { info.Changes |= changes; });
        }

        /// <summary>
        /// Sets the new changes for all given clients.
        /// </summary>
        /// <param name="changes">The object changes.</param>
        public void AddChangeInfoToAllClients(LantavoChanges changes)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (_initialized == false)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            ExecuteAddChangeInfoToAllClients(changes);
        }

        /// <summary>
        /// Gets the clients by type.
        /// </summary>
        /// <param name="clientTypes">The client types.</param>
        /// <returns>List of clients matching the criteria.</returns>
        [LantavoTraceEntryExit]
        public ICollection<LantavoSessionInfo> GetClientsByType(LantavoClientTypes clientTypes)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (_initialized == false)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            // HasFlag is called on the requested set, so an entry matches when every bit of its
            // type lies within clientTypes. For example, requesting A|B matches an A client and an
            // A|B client but not an A|C client, and a type with value zero matches any request.
            var matchingClients = new List<LantavoSessionInfo>();

            // Results go into a new list under the lock, so the caller can iterate without holding
            // it. The list holds the same session objects as the dictionary.
            _dictionaryLockSlim.EnterUpgradeableReadLock();
            try
            {
                matchingClients.AddRange(_clientInfoDict
                                        .Where(x => clientTypes.HasFlag(x.Value.ClientType))
                                        .Select(x => x.Value));
            }
            finally
            {
                _dictionaryLockSlim.ExitUpgradeableReadLock();
            }

            return matchingClients;
        }

        /// <summary>
        /// Gets the active print service information.
        /// </summary>
        /// <returns>The active print service information.</returns>
        [LantavoTraceEntryExit]
        public IEnumerable<LantavoPrintServiceInfo> GetActivePrintServiceInfos()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (_initialized == false)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            IEnumerable<LantavoPrintServiceInfo> activeInfos = null;

            _dictionaryLockSlim.EnterUpgradeableReadLock();
            try
            {
                // Here the test runs the other way round: any client whose type includes
                // PrinterHosting counts, even with other bits set. ToList runs the query inside
                // the lock, so the deferred enumeration does not outlive it.
                activeInfos = _clientInfoDict
                               .Where(x => x.Value.ClientType.HasFlag(LantavoClientTypes.PrinterHosting))
                               .Select(x => new LantavoPrintServiceInfo(x.Value.RemoteHost, x.Value.RemotePort, x.Value.ClientId))
                               .ToList();
            }
            finally
            {
                _dictionaryLockSlim.ExitUpgradeableReadLock();
            }

            if (activeInfos == null)
            {
                activeInfos = new List<LantavoPrintServiceInfo>();
            }

            return activeInfos;
        }

        /// <summary>
        /// Removes the print service from printer.
        /// </summary>
        /// <param name="printer">The printer.</param>
        [LantavoTraceEntryExit]
        public void RemovePrintServiceFromPrinter(LantavoInstalledPrinter printer)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (_initialized == false)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            if (printer == null)
            {
                throw new ArgumentNullException(nameof(printer));
            }

            try
            {
                // GetCallbackChannel throws ArgumentException when no client is logged on under
                // PrintServiceId. The catch then skips both the unregistration and the
                // PrintService change.
                UnregisterPrintServiceFromPrinter(GetCallbackChannel(printer.PrintServiceId), printer);
                // Queued for every client only after the print service's delete callback has
                // returned without throwing.
                ExecuteAddChangeInfoToAllClients(LantavoChanges.PrintService);
            }
            catch (ArgumentException ae)
            {
                LantavoTracer.TraceWarning("The print service with id \"{0}\" cannot be found. Removing assignment to printer with id \"{1}\" failed: {2}.", printer.PrintServiceId, printer.Id, ae.MessageAndType());
            }
        }

        /// <summary>
        /// Updates the printer at the print service.
        /// </summary>
        /// <param name="printer">The printer.</param>
        [LantavoTraceEntryExit]
        public void UpdatePrinterAtPrintService(LantavoInstalledPrinter printer)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (_initialized == false)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            if (printer == null)
            {
                throw new ArgumentNullException(nameof(printer));
            }

            try
            {
                // With an empty PrintServiceId the method returns without contacting any client or
                // queueing a change.
                if (printer.PrintServiceId != Guid.Empty)
                {
                    InformPrintServiceOnUpdates(GetCallbackChannel(printer.PrintServiceId), printer);
                    ExecuteAddChangeInfoToAllClients(LantavoChanges.PrintService);
                }
            }
            catch (ArgumentException ae)
            {
                LantavoTracer.TraceWarning("The print service with id \"{0}\" cannot be found. Sending notification on printer with id \"{1}\" failed: {2}.", printer.PrintServiceId, printer.Id, ae.MessageAndType());
            }
        }

        /// <summary>
        /// Assigns the print service to printer.
        /// </summary>
        /// <param name="printer">The printer.</param>
        [LantavoTraceEntryExit]
        public void AssignPrintServiceToPrinter(LantavoInstalledPrinter printer)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (_initialized == false)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            if (printer == null)
            {
                throw new ArgumentNullException(nameof(printer));
            }

            try
            {
                // Unlike the update and host-action methods, there is no Guid.Empty test here. Any
                // id not logged on ends in the catch below, which marks the printer unavailable.
                var callback = GetCallbackChannel(printer.PrintServiceId);
                callback.OnServiceAddPrinter(new LantavoPrinterChangedEventArgs(LantavoNewTools.DeepClone(printer)));
                // IsAvailable becomes true only after the add callback has returned without
                // throwing.
                printer.IsAvailable = true;
                LantavoTracer.TraceInfo("The print service with id \"{0}\" successfully got the printer with id \"{1}\" assigned.", printer.PrintServiceId, printer.Id);
            }
            catch (ArgumentException ae)
            {
                // Only the ArgumentException for an unknown print service is caught. Other
                // exceptions from the callback propagate to the caller and leave IsAvailable as it
                // was.
                printer.IsAvailable = false;
                LantavoTracer.TraceWarning("The print service with id \"{0}\" cannot be found. Assignment of printer with id \"{1}\" failed: {2}.", printer.PrintServiceId, printer.Id, ae.MessageAndType());
            }
        }

        /// <summary>
        /// Executes the host printer action.
        /// </summary>
        /// <param name="printer">The printer.</param>
        /// <param name="openApiExecuteFunction">The open API execute function.</param>
        [LantavoTraceEntryExit]
        public void ExecuteHostPrinterAction(LantavoInstalledPrinter printer, LantavoOpenApiExecuteFunction openApiExecuteFunction, int additionalParameter)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (_initialized == false)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            if (printer == null)
            {
                throw new ArgumentNullException(nameof(printer));
            }

            try
            {
                // An empty PrintServiceId sends nothing. The function and additionalParameter are
                // passed to the print service unchanged in the event args.
                if (printer.PrintServiceId != Guid.Empty)
                {
                    GetCallbackChannel(printer.PrintServiceId).OnServiceExecuteHostPrinterFunction(new LantavoHostPrinterFunctionEventArgs(printer.Id, openApiExecuteFunction, additionalParameter));
                    LantavoTracer.TraceInfo("LantavoSessionManager.ExecuteHostPrinterAction: OnServiceExecuteHostPrinterFunction()");
                }
            }
            catch (ArgumentException ae)
            {
                LantavoTracer.TraceWarning("The print service with id \"{0}\" cannot execute the host printer action {1}. Error: {2}.", printer.PrintServiceId, openApiExecuteFunction, ae.Message);
            }
        }

        /// <summary>
        /// Executes the host printer reset counter.
        /// </summary>
        /// <param name="printer">The printer.</param>
        /// <param name="counters">The counters.</param>
        public void ExecuteHostPrinterResetCounter(LantavoInstalledPrinter printer, LantavoOpenApiCounters counters)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (_initialized == false)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            if (printer == null)
            {
                throw new ArgumentNullException(nameof(printer));
            }

            // Both arguments are checked before any lookup, so a null counters object never
            // reaches the print service.
            if (counters == null)
            {
                throw new ArgumentNullException(nameof(counters));
            }

            try
            {
                if (printer.PrintServiceId != Guid.Empty)
                {
                    GetCallbackChannel(printer.PrintServiceId).OnServiceExecuteHostPrinterResetCounter(new LantavoHostPrinterResetCounterEventArgs(printer.Id, counters));
                    LantavoTracer.TraceInfo("LantavoSessionManager.ExecuteHostPrinterAction: OnServiceExecuteHostPrinterResetCounter()");
                }
            }
            catch (ArgumentException ae)
            {
                LantavoTracer.TraceWarning("The print service with id \"{0}\" cannot reset the host printer counter to {1}. Error: {2}.", printer.PrintServiceId, counters.TotalCounter, ae.Message);
            }
        }

        /// <summary>Informs all clients without the monitor about server shut down.</summary>
        /// <param name="reason">The reason.</param>
        public void InformAllClientsExceptMonitorAboutServerShutdown(LantavoShutdownReason reason)
        {
            LantavoTracer.TraceInfo("Informing clients about server shutdown with reason {0}.", reason);

            // Set before any client is contacted. This class never clears it and none of its
            // guards read it.
            this.ShutdownReason = reason;

            // Only a read lock is held. LogOn's insert, which needs the write lock, waits until
            // every client has been called.
            _dictionaryLockSlim.EnterReadLock();
            try
            {
                foreach (LantavoSessionInfo info in _clientInfoDict.Values)
                {
                    // Each client has its own try block, so one unreachable client does not stop
                    // the loop. Exceptions other than the three caught here leave the loop and
                    // propagate after the finally releases the lock.
                    try
                    {
                        // Clients whose type includes the LantavoMonitor flag are skipped, even
                        // when other flags are set.
                        if (!info.ClientType.HasFlag(LantavoClientTypes.LantavoMonitor))
                        {
                            info.ClientOperationContext.GetCallbackChannel<ILantavoServiceCallback>().ServiceCallbackInformAboutServerShutdown(reason);
                            LantavoTracer.TraceInfo("Informing {0} with ID {1} about {2}-shutdown succeeded.", info.ClientType, info.ClientId, reason);
                        }
                    }
                    catch (CommunicationException ce)
                    {
                        LantavoTracer.TraceWarning("Informing {0} with ID {1} about {2}-shutdown failed: {3}.", info.ClientType, info.ClientId, reason, ce.MessageAndType());
                    }
                    catch (TimeoutException te)
                    {
                        LantavoTracer.TraceWarning("Informing {0} with ID {1} about {2}-shutdown failed: {3}.", info.ClientType, info.ClientId, reason, te.MessageAndType());
                    }
                    catch (ObjectDisposedException oe)
                    {
                        LantavoTracer.TraceWarning("Informing {0} with ID {1} about {2}-shutdown failed: {3}.", info.ClientType, info.ClientId, reason, oe.MessageAndType());
                    }
                }
            }
            finally
            {
                _dictionaryLockSlim.ExitReadLock();
            }
        }

        private void ExecuteInitialization()
        {
            // Create the BackgroundWorker and add its event handlers.
            _sendChangesThread = new BackgroundWorker();
            _sendChangesThread.WorkerReportsProgress = false;
            // Cancellation support is what Dispose(bool) uses to stop a pass that is still
            // running.
            _sendChangesThread.WorkerSupportsCancellation = true;
            // The completion handler disposes the worker only after a cancellation; otherwise
            // later timer ticks reuse the same worker.
            _sendChangesThread.RunWorkerCompleted += SendChangesThread_RunWorkerCompleted;
            _sendChangesThread.DoWork += SendChangesThread_DoWork;

            // The timer is armed before _initialized is set on the next line. Its callback needs
            // only the worker created above, so an early tick is harmless.
            _sendChangesThreadTimer = new Timer(SendChangesThreadTimer_OnTimedEvent, null, _interval, _interval);

            _initialized = true;
        }

        /// <summary>
        /// Runs while LogOn holds the upgradeable lock, which is why it reads _clientInfoDict
        /// without locking. For example, a previous channel in Opened state rejects the log-on,
        /// while one in Closing or Faulted state is closed or aborted and purged.
        /// </summary>
        private void CleanUpOldSessionInfo(Guid clientId, LantavoClientTypes clientType)
        {
            LantavoSessionInfo sessionInfo = null;
            if (_clientInfoDict.TryGetValue(clientId, out sessionInfo))
            {
                // An Opened channel means the earlier connection is still usable, so a second
                // log-on under the same id is refused instead of replacing it.
                if (sessionInfo != null && sessionInfo.ClientOperationContext.Channel.State == CommunicationState.Opened)
                {
                    LantavoTracer.TraceWarning("Client ID {0} is already logged in. (ClientType {1}, channel status {2})", clientId, clientType, sessionInfo.ClientOperationContext.Channel.State);
                    throw new LantavoConcurrentLogOnException();
                }
                else if (sessionInfo != null)
                {
                    LantavoTracer.TraceInfo("During logon, a channel with status {2} was found for client ID {0} (ClientType {1}).", clientId, clientType, sessionInfo.ClientOperationContext.Channel.State);

                    // Abort runs both for a Faulted channel, which is not passed to Close, and
                    // when Close throws. Either way the old channel is ended before the purge.
                    bool closedSuccessful = false;
                    try
                    {
                        if (sessionInfo.ClientOperationContext.Channel.State != CommunicationState.Faulted)
                        {
                            sessionInfo.ClientOperationContext.Channel.Close();
                            closedSuccessful = true;
                        }
                    }
                    finally
                    {
                        if (!closedSuccessful)
                        {
                            sessionInfo.ClientOperationContext.Channel.Abort();
                        }
                    }
                    // The purge removes every closed or faulted entry, not only this id's. Close
                    // and Abort both leave a WCF channel Closed, so the old entry is gone before
                    // ExecuteLogIn stores the new one.
                    RemoveDeadClientsFromDictionary();
                }
            }
        }

        /// <summary>
        /// Runs while LogOn holds the upgradeable lock, so the write lock taken below is an upgrade
        /// of that lock.
        /// </summary>
        private void ExecuteLogIn(Guid clientId, LantavoClientTypes clientType)
        {
            // GetCurrentOperationContext returns OperationContext.Current, binding the new session
            // to the channel of the WCF call that invoked LogOn.
            var sessionInfo = new LantavoSessionInfo(clientId, clientType, GetCurrentOperationContext());
            if (sessionInfo.ClientOperationContext != null)
            {
                // Handlers are attached before the entry is stored.
                // RemoveDeadClientsFromDictionary can detach them with new delegates because
                // delegate equality compares target and method.
                sessionInfo.ClientOperationContext.Channel.Faulted += new EventHandler(Channel_Faulted);
                sessionInfo.ClientOperationContext.Channel.Closed += new EventHandler(Channel_Closed);
                if (LantavoNewTools.IsMono())
                {
                    // Mono's service channel does not follow its session's transport, the session's instance context does:
                    // its end aborts the channel, which closes it for the handlers above.
                    var channel = sessionInfo.ClientOperationContext.Channel;
                    sessionInfo.ClientOperationContext.InstanceContext.Closed += (sender, e) => channel.Abort();
                }

                // The trace is written before the entry becomes visible to other threads.
                TraceNewSession(sessionInfo);

                _dictionaryLockSlim.EnterWriteLock();
                try
                {
                    // Indexer assignment overwrites any entry still stored for this id instead of
                    // throwing on a duplicate key.
                    _clientInfoDict[clientId] = sessionInfo;
                }
                finally
                {
                    _dictionaryLockSlim.ExitWriteLock();
                }
            }
            else
            {
                // This is the InvalidOperationException that LogOn rewraps as
                // LantavoOperationFailedException.
                throw new InvalidOperationException("No operation context available for the current log on attempt.");
            }
        }

        /// <summary>
        /// HasFlag requires all bits of changes, so an entry is updated and counted only when it
        /// lacks at least one of them. For example, an entry holding Printer is skipped for Printer
        /// but counted for Printer|PrintService.
        /// </summary>
        private void ExecuteAddChangeInfoToAllClients(LantavoChanges changes)
        {
            int clientCount = 0;
            _dictionaryLockSlim.EnterReadLock();
            try
            {
                foreach (LantavoSessionInfo sessionInfo in _clientInfoDict.Values)
                {
                    if (!sessionInfo.Changes.HasFlag(changes))
                    {
                        sessionInfo.Changes |= changes;
                        clientCount++;
                    }
                }
            }
            finally
            {
                _dictionaryLockSlim.ExitReadLock();
            }

            // The debug trace is written only when at least one entry received new bits.
            if (clientCount > 0)
            {
                LantavoTracer.TraceDebug("Added change '{0}' to {1} clients.", changes, clientCount);
            }
        }

        /// <summary>
        /// Finds the caller's entry by comparing the current OperationContext's SessionId with the
        /// SessionId of each stored context; the client id plays no part. It returns null whenever
        /// no single entry matches.
        /// </summary>
        private LantavoSessionInfo ExecuteGetCurrentSessionInfo()
        {
            LantavoSessionInfo sessionInfo = null;

            _dictionaryLockSlim.EnterUpgradeableReadLock();
            try
            {
                // Get the current operation context.
                var clientCurrentOperationContext = GetCurrentOperationContext();
                if (clientCurrentOperationContext != null)
                {
                    // Without a session id nothing can be matched, so the method returns null
                    // after tracing.
                    if (clientCurrentOperationContext.SessionId != null)
                    {
                        LantavoTracer.TraceDebug("current OperationContext.SessionId = {0}.", clientCurrentOperationContext.SessionId);

                        var sessionInfos = _clientInfoDict.Values
                                            .Where(x => x.ClientOperationContext.SessionId == clientCurrentOperationContext.SessionId)
                                            .ToList();
                        try
                        {
                            // Single throws InvalidOperationException for zero or several matches.
                            // For example, two entries sharing one session id are traced with
                            // count 2, and null is returned.
                            sessionInfo = sessionInfos.Single();
                        }
                        catch (InvalidOperationException)
                        {
                            LantavoTracer.TraceError("{1} SessionInfos found for current OperationContext with SessionId {0}.", clientCurrentOperationContext.SessionId, sessionInfos.Count);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceDebug("current OperationContext.SessionId = null.");
                    }
                }
                else
                {
                    LantavoTracer.TraceDebug("current OperationContext = null.");
                }
            }
            finally
            {
                _dictionaryLockSlim.ExitUpgradeableReadLock();
            }

            return sessionInfo;
        }

        /// <summary>
        /// The action runs while the read lock is held. An action that tried to take the write lock
        /// would throw LockRecursionException, because a read lock cannot be upgraded. A null
        /// action only checks that the id exists.
        /// </summary>
        private void ActOnSessionInfoForClient(Guid clientId, Action<LantavoSessionInfo> action)
        {
            _dictionaryLockSlim.EnterReadLock();
            try
            {
                LantavoSessionInfo sessionInfo;
                if (_clientInfoDict.TryGetValue(clientId, out sessionInfo))
                {
                    if (action != null)
                    {
                        action(sessionInfo);
                    }
                }
                else
                {
                    throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The client with ID {0} cannot be found.", clientId));
                }
            }
            finally
            {
                _dictionaryLockSlim.ExitReadLock();
            }
        }

        /// <summary>
        /// The delete is sent first, and IsAvailable becomes false only if that callback returns
        /// without throwing.
        /// </summary>
        [LantavoTraceEntryExit]
        private static void UnregisterPrintServiceFromPrinter(ILantavoServiceCallback clientCallbackChannel, LantavoInstalledPrinter printer)
        {
            clientCallbackChannel.OnServiceDeletePrinter(new LantavoPrinterDeletedEventArgs(printer.Id));
            printer.IsAvailable = false;
        }

        [LantavoTraceEntryExit]
        private static void InformPrintServiceOnUpdates(ILantavoServiceCallback clientCallbackChannel, LantavoInstalledPrinter printer)
        {
            // Only the print service is notified; the printer object itself is not modified here.
            clientCallbackChannel.OnServiceUpdatePrinter(new LantavoPrinterChangedEventArgs(LantavoNewTools.DeepClone(printer)));
        }

        /// <summary>
        /// info.ClientOperationContext is read without a null check; ExecuteLogIn calls this only
        /// after testing that context.
        /// </summary>
        private static void TraceNewSession(LantavoSessionInfo info)
        {
            if (info != null)
            {
                LantavoTracer.TraceInfo("> STARTING SESSION",
                                    LantavoTracer.Format("  Client Id:   {0}", info.ClientId),
                                    LantavoTracer.Format("  Client Type: {0}", info.ClientType),
                                    LantavoTracer.Format("  SessionId:   {0}", info.ClientOperationContext.SessionId),
                                    LantavoTracer.Format("  Remote Host: {0}", info.RemoteHost),
                                    LantavoTracer.Format("  Remote Port: {0}", info.RemotePort));
            }
        }

        /// <summary>
        /// Called from CleanUpOldSessionInfo during LogOn, and on a thread-pool task after any
        /// channel reports Closed. Every exception is caught and traced, so neither caller sees a
        /// failure from here.
        /// </summary>
        [LantavoTraceEntryExit]
        private void RemoveDeadClientsFromDictionary()
        {
            try
            {
                List<KeyValuePair<Guid, LantavoSessionInfo>> deadClientKvps = null;

                // The scan runs under the upgradeable lock so readers are not blocked, and the
                // write lock is taken only when something must be removed.
                _dictionaryLockSlim.EnterUpgradeableReadLock();
                try
                {
                    try
                    {
                        // Channel state is read at scan time, so every entry whose channel has
                        // closed or faulted is collected in one pass, not only the one that raised
                        // the event. ToList takes a snapshot, so removing entries does not disturb
                        // the loop below.
                        deadClientKvps =
                            _clientInfoDict.Where(x =>
                               x.Value.ClientOperationContext.Channel.State == CommunicationState.Faulted ||
                               x.Value.ClientOperationContext.Channel.State == CommunicationState.Closed)
                               .ToList();

                        if (deadClientKvps.Any())
                        {
                            LantavoTracer.TraceInfo("Found {0} inactive clients. Prepare for removal.", deadClientKvps.Count);

                            _dictionaryLockSlim.EnterWriteLock();
                            try
                            {
                                foreach (var kvp in deadClientKvps)
                                {
                                    // Detaching the handlers means a later transition of the
                                    // removed channel, such as Faulted to Closed, no longer calls
                                    // back into this manager.
                                    kvp.Value.ClientOperationContext.Channel.Faulted -= new EventHandler(Channel_Faulted);
                                    kvp.Value.ClientOperationContext.Channel.Closed -= new EventHandler(Channel_Closed);
                                    _clientInfoDict.Remove(kvp.Key);
                                    LantavoTracer.TraceInfo("Client ID {0} was removed from session dictionary. (ClientType {1})", kvp.Key, kvp.Value?.ClientType);
                                }
                            }
                            finally
                            {
                                _dictionaryLockSlim.ExitWriteLock();
                            }
                        }
                    }
                    catch (NullReferenceException ex)
                    {
                        LantavoTracer.TraceError("The dictionary contains an element with a valid key and a value that is set to null. {0}", ex.Message);
                    }
                }
                finally
                {
                    _dictionaryLockSlim.ExitUpgradeableReadLock();
                }

                // Events and change flags are raised after this method's locks are released,
                // although a caller such as LogOn may still hold its own upgradeable lock.
                if (deadClientKvps != null)
                {
                    foreach (var kvp in deadClientKvps)
                    {
                        // Notify observers
                        OnClientLogOff(new LantavoClientLogOnOffEventArgs(kvp.Key, kvp.Value.ClientType));

                        // Inform other still existing clients about change.
                        if (kvp.Value.ClientType.HasFlag(LantavoClientTypes.PrinterHosting))
                        {
                            // One Printer flag is queued for all remaining clients per removed
                            // printer-hosting entry; repeats are absorbed by the OR.
                            ExecuteAddChangeInfoToAllClients(LantavoChanges.Printer);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Called by DoWork while it holds the read lock. Returns the position of the next user
        /// client after lastUsedUserClientPosition, wrapping to the start, or 0 when there is none.
        /// For example, with 4 entries and user clients at 1 and 3: last 1 gives 3, and last 3
        /// gives 1.
        /// </summary>
        private int FindNextUserClient(int lastUsedUserClientPosition)
        {
            // Setting -1 when the last position is reached makes the first loop start at 0 and
            // leaves the wraparound loop with nothing to scan.
            if (lastUsedUserClientPosition >= _clientInfoDict.Count - 1)
            {
                lastUsedUserClientPosition = -1;
            }

            // Find new client behind last client.
            for (int positionDictionary = lastUsedUserClientPosition + 1; positionDictionary < _clientInfoDict.Count; positionDictionary++)
            {
                if (IsUserClient(_clientInfoDict.ElementAt(positionDictionary).Value.ClientType))
                {
                    return positionDictionary;
                }
            }

            // If we did not find a new one: wraparound.
            for (int positionDictionary = 0; positionDictionary <= lastUsedUserClientPosition; positionDictionary++)
            {
                if (IsUserClient(_clientInfoDict.ElementAt(positionDictionary).Value.ClientType))
                {
                    return positionDictionary;
                }
            }

            // If we did not find a client we have no client at all in the list and have to use position 0.
            return 0;
        }

        /// <summary>
        /// A type counts as a user client when it includes any one of these three flags, even
        /// combined with others.
        /// </summary>
        private static bool IsUserClient(LantavoClientTypes clientType)
        {
            return clientType.HasFlag(LantavoClientTypes.LantavoAdministrator)
                || clientType.HasFlag(LantavoClientTypes.LantavoJobMonitor)
                || clientType.HasFlag(LantavoClientTypes.SuperUserClient);
        }

        #region Event handler

        /// <summary>
        /// Attached in ExecuteLogIn. Exceptions are traced here instead of propagating into the
        /// channel that raised the event.
        /// </summary>
        private void Channel_Closed(object sender, System.EventArgs e)
        {
            try
            {
                HandleChannelStateChangedEvent(sender as IContextChannel, CommunicationState.Closed);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void Channel_Faulted(object sender, System.EventArgs e)
        {
            try
            {
                HandleChannelStateChangedEvent(sender as IContextChannel, CommunicationState.Faulted);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// First traces the transition, then acts on it. Closed starts a purge of dead entries.
        /// Faulted closes or aborts the channel, whose resulting Closed event then starts the
        /// purge.
        /// </summary>
        private void HandleChannelStateChangedEvent(IContextChannel clientChannel, CommunicationState clientChannelState)
        {
            // ---------------------------------------------------------------------------------
            // Trace connection closed for this client
            string clientChannelSessionId = clientChannel?.SessionId ?? "'null'";
            // This is the context of the thread raising the event, which need not belong to the
            // channel that changed state; it is used only in the trace message.
            var currentOperationContext = GetCurrentOperationContext()?.Channel;
            LantavoTraceLevels traceLevel;
            string message;
            if (currentOperationContext?.OutputSession != null)
            {
                message = LantavoTracer.Format("Client channel {1} with context {2}\\{3} transitioned to {0} state.",
                    clientChannelState, clientChannelSessionId, currentOperationContext.SessionId, currentOperationContext.OutputSession.Id);
            }
            else if (currentOperationContext != null)
            {
                message = LantavoTracer.Format("Client channel {1} with context {2} transitioned to {0} state.",
                    clientChannelState, clientChannelSessionId, currentOperationContext.SessionId);
            }
            else
            {
                message = LantavoTracer.Format("Client channel {1} transitioned to {0} state.",
                    clientChannelState, clientChannelSessionId);
            }
            // The level is Error when the sender was not an IContextChannel, Warning when no
            // operation context is current, and Info otherwise.
            traceLevel = clientChannel == null ? LantavoTraceLevels.Error : currentOperationContext == null ? LantavoTraceLevels.Warning : LantavoTraceLevels.Info;
            LantavoTracer.Trace(traceLevel, message);
            // ---------------------------------------------------------------------------------

            switch (clientChannelState)
            {
                case CommunicationState.Closed:
                    // The purge runs on a thread-pool task rather than on the thread that raised
                    // Closed.
                    Task.Run(() => RemoveDeadClientsFromDictionary()).WaitNot("RemoveDeadClients");
                    break;

                case CommunicationState.Faulted:
                    if (clientChannel != null)
                    {
                        var closedSuccessful = false;
                        try
                        {
                            LantavoTracer.TraceInfo("The status of the faulted client channel is {0}.", clientChannel.State);
                            // State is read again here. Close is tried only if the channel has
                            // left Faulted; otherwise, or when Close throws, the finally aborts
                            // it.
                            if (clientChannel.State != CommunicationState.Faulted)
                            {
                                clientChannel.Close();
                                closedSuccessful = true;
                            }
                        }
                        finally
                        {
                            if (!closedSuccessful)
                            {
                                clientChannel.Abort();
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs after each DoWork pass. DoWork catches its own exceptions inside the lock, so Error
        /// is normally null.
        /// </summary>
        private void SendChangesThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    // The background thread stopped with an unhandled exception, this should
                    // not happen in production environments, but we trace it anyway.
                    // The background thread will be restarted automatically.
                    LantavoTracer.TraceException(DorraRoResource.ThreadEndedWithException,
                                             "send changes",
                                             e.Error.MessageAndType());
                }

                // Dispose of this background worker if it was cancelled,
                // otherwise it will be re-used.
                if (e.Cancelled || _sendChangesThread.CancellationPending)
                {
                    // Dispose(bool) only cancels a busy worker, and this is where that worker is
                    // finally disposed. DoWork returns on cancellation without setting e.Cancel,
                    // so CancellationPending is what detects that case.
                    _sendChangesThread.Dispose();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// One push pass under a read lock. Non-user clients with pending changes are always sent
        /// them, while a user client is sent its changes only at the rotating position, which moves
        /// forward as clients are served. For example, with [admin A, print service P, admin B] and
        /// position 2, A waits, P and B are served, and the position wraps to 0 for the next pass.
        /// </summary>
        private void SendChangesThread_DoWork(object sender, DoWorkEventArgs e)
        {
            _dictionaryLockSlim.EnterReadLock();
            try
            {
                // Count cannot change during the pass, because removals and inserts need the write
                // lock, which waits for this read lock.
                for (int dictionaryPosition = 0; dictionaryPosition < _clientInfoDict.Count; dictionaryPosition++)
                {
                    // Test cancelation?
                    if (_sendChangesThread.CancellationPending == true)
                    {
                        return;
                    }

                    // Normalize
                    if (_nextUserClientToBeInformedPosition >= _clientInfoDict.Count)
                    {
                        _nextUserClientToBeInformedPosition = 0;
                    }

                    LantavoSessionInfo info = _clientInfoDict.ElementAt(dictionaryPosition).Value;

                    // An entry without changes that holds the turn passes it on, so a user client
                    // with nothing to send does not hold up the others.
                    if (info == null || info.Changes == LantavoChanges.None)
                    {
                        if (dictionaryPosition == _nextUserClientToBeInformedPosition)
                        {
                            _nextUserClientToBeInformedPosition = FindNextUserClient(dictionaryPosition);
                        }
                        continue;
                    }

                    // Don't test for pending cancelation here, otherwise we come out of the following if-clause and continue the loop.

                    // Print service, monitor and every user client get informed at every interval.
                    if (IsUserClient(info.ClientType) && dictionaryPosition != _nextUserClientToBeInformedPosition)
                    {
                        continue;
                    }

                    try
                    {
                        // The position advances only after the send returns. If it throws, the
                        // same user client keeps the turn and user clients later in this pass are
                        // skipped.
                        info.ClientOperationContext.GetCallbackChannel<ILantavoServiceCallback>().ServiceInformChanges(info.RetrieveAndResetChanges());

                        // Determine next position in dictionary
                        if (dictionaryPosition == _nextUserClientToBeInformedPosition)
                        {
                            _nextUserClientToBeInformedPosition = FindNextUserClient(dictionaryPosition);
                        }
                    }
                    catch (CommunicationException ce)
                    {
                        // Each failure is traced and the loop moves on to the next entry.
                        LantavoTracer.TraceWarning("Informing {0} with id {1} about the changes failed: {2}.", info.ClientType, info.ClientId, ce.MessageAndType());
                    }
                    catch (TimeoutException te)
                    {
                        LantavoTracer.TraceWarning("Informing {0} with id {1} about the changes failed: {2}.", info.ClientType, info.ClientId, te.MessageAndType());
                    }
                    catch (ObjectDisposedException oe)
                    {
                        LantavoTracer.TraceWarning("Informing {0} with id {1} about the changes failed: {2}.", info.ClientType, info.ClientId, oe.MessageAndType());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception ends the pass early after tracing, and the finally releases
                // the read lock.
                LantavoTracer.TraceException(ex);
            }
            finally
            {
                _dictionaryLockSlim.ExitReadLock();
            }
        }

        /// <summary>
        /// Runs on a timer thread. A tick is skipped while a pass is running or cancellation is
        /// pending, so ticks never queue up behind a slow client.
        /// </summary>
        private void SendChangesThreadTimer_OnTimedEvent(object stateinfo)
        {
            try
            {
                // Check if we are in shutdown (no longer correctly initialized or in "Dispose"-Method where "_sendChangesThread" will be set to "null") or if we are busy
                if (_sendChangesThread != null && !_sendChangesThread.CancellationPending && !_sendChangesThread.IsBusy)
                {
                    _sendChangesThread.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The timer is stopped first so no new pass starts, then the worker is cancelled or
        /// disposed, then the lock is disposed and the dictionary cleared. _disposed is set whether
        /// or not disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_sendChangesThreadTimer != null)
                    {
                        _sendChangesThreadTimer.Dispose();
                        _sendChangesThreadTimer = null;
                    }

                    if (_sendChangesThread != null)
                    {
                        if (_sendChangesThread.IsBusy)
                        {
                            // The running pass checks CancellationPending at the top of each
                            // iteration and returns. SendChangesThread_RunWorkerCompleted then
                            // disposes the worker.
                            _sendChangesThread.CancelAsync();
                        }
                        else
                        {
                            _sendChangesThread.Dispose();
                            _sendChangesThread = null;
                        }
                    }

                    if (_dictionaryLockSlim != null)
                    {
                        _dictionaryLockSlim.Dispose();
                        _dictionaryLockSlim = null;
                    }

                    // Entries are dropped without closing their channels or raising ClientLogOff.
                    _clientInfoDict.Clear();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        [LantavoTraceEntryExit]
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
