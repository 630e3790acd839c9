using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using De.DorraRo;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// Core instance for graphics processing.
    /// </summary>
    public class LantavoGraphicsCoreManager : IDisposable
    {
        private bool disposed = false;

        /// <summary>
        /// Gets or sets a value indicating whether the tracing mode (<see cref="LantavoTracer.VerboseMode"/>) shall be verbose in the
        /// sub processes.
        /// </summary>
        /// <value>
        /// <see langword="True"/> if the tracing mode shall be verbose; otherwise <see langword="False"/>.
        /// </value>
        public bool Verbose { get; private set; }

        const int _killTimerInterval = 10000;

        private string _gffPipeAndAppDomainNamePrefix;
        private List<ILantavoGraphicsCoreInstance> _listCores;
        private ReaderWriterLockSlim _listCoresLock;
        private ILantavoGraphicsCoreInstance _coreForScanner;
        private bool _initialized;
        private string _graphicsEngineDataPath;
        private string _graphicsEngineDebugPath;
        private int _numberOfGraphicsEngines;
        private int _maximumTextRenderSize;
        private bool _useCheckGamutEx;
        private bool _killIdleGraphicsEngines;
        private LantavoTimer _killTimer;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoGraphicsCoreManager"/> class.
        /// </summary>
        /// <param name="gffPipeAndAppDomainNamePrefix">Graphics engine pipe and app domain name prefix.</param>
        public LantavoGraphicsCoreManager(string gffPipeAndAppDomainNamePrefix)
        {
            this._gffPipeAndAppDomainNamePrefix = gffPipeAndAppDomainNamePrefix;
            this._listCores = new List<ILantavoGraphicsCoreInstance>();
            this._listCoresLock = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Event handler for <see cref="ExecutingCommandFinished"/>.
        /// </summary>
        [LantavoTraceEntryExit()]
        void OnGffCommandFinished(object sender, LantavoExecutingCommandEventArgs e)
        {
            var core = sender as ILantavoGraphicsCoreInstance;
            if (core != null)
            {
                // Busy is cleared before the finished event is raised, so handlers can start the
                // next command on this same core right away.
                core.Busy = false;
                OnExecutingCommandFinished(e);
                StartKillRequest(core);
            }
        }

        /// <summary>
        /// Event handler for ExecutingCommandError.
        /// </summary>
        [LantavoTraceEntryExit()]
        void OnGffCommandError(object sender, LantavoExecutingCommandEventArgs e)
        {
            var core = sender as ILantavoGraphicsCoreInstance;
            if (core != null)
            {
                // As with the finished case, the core is released before the error is reported,
                // and the idle timer is restarted.
                core.Busy = false;
                OnExecutingCommandError(e);
                StartKillRequest(core);
            }
        }

        /// <summary>
        /// Event handler for ExecutingCommandMultipagePs.
        /// </summary>
        [LantavoTraceEntryExit()]
        void OnGffCommandMultipagePs(object sender, LantavoExecutingCommandMultipagePsEventArgs e)
        {
            OnExecutingCommandMultipagePs(e);
        }

        /// <summary>
        /// Event handler for core initialization of all cores from _listCores.
        /// </summary>
        void OnGffCoreInitialized(object sender, EventArgs e)
        {
            OnCoreInitialized(e);
        }

        /// <summary>
        /// Event handler for the scan core status received.
        /// </summary>
        void CoreForScanner_ScannerStatusReceived(object sender, LantavoScannerStatusEventArgs e)
        {
            OnScannerStatusReceived(e);
        }

        /// <summary>
        /// Event that is raised when a job has finished to execute.
        /// </summary>
        public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandFinished;

        /// <summary>
        /// Raises the <see cref="ExecutingCommandFinished"/> event.
        /// </summary>
        public void OnExecutingCommandFinished(LantavoExecutingCommandEventArgs e)
        {
            this.ExecutingCommandFinished.Raise(this, e);
        }

        /// <summary>
        /// Event that is raised when a core has been initialized
        /// </summary>
        public event EventHandler<EventArgs> CoreInitialized;

        /// <summary>
        /// Raises the <see cref="CoreInitialized"/> event.
        /// </summary>
        public void OnCoreInitialized(EventArgs e)
        {
            this.CoreInitialized.Raise(this, e);
        }

        /// <summary>
        /// Event that is raised when an error occurred during execution of a job.
        /// </summary>
        public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandError;

        /// <summary>
        /// Raises the <see cref="ExecutingCommandError"/> event.
        /// </summary>
        public void OnExecutingCommandError(LantavoExecutingCommandEventArgs e)
        {
            this.ExecutingCommandError.Raise(this, e);
        }

        /// <summary>
        /// Event that is raised when a multipage ps has been rasterized.
        /// </summary>
        public event EventHandler<LantavoExecutingCommandMultipagePsEventArgs> ExecutingCommandMultipagePs;

        /// <summary>
        /// Raises the <see cref="ExecutingCommandMultipagePs"/> event.
        /// </summary>
        public void OnExecutingCommandMultipagePs(LantavoExecutingCommandMultipagePsEventArgs e)
        {
            this.ExecutingCommandMultipagePs.Raise(this, e);
        }

        /// <summary>
        /// Event that is raised when a status message from the scanner has been received.
        /// </summary>
        public event EventHandler<LantavoScannerStatusEventArgs> ScannerStatusReceived;

        /// <summary>
        /// Raises the <see cref="ScannerStatusReceived"/> event.
        /// </summary>
        void OnScannerStatusReceived(LantavoScannerStatusEventArgs e)
        {
            this.ScannerStatusReceived.Raise(this, e);
        }

        /// <summary>
        /// Returns the lowest id in 1.._numberOfGraphicsEngines not held by a listed core. Example:
        /// with 3 engines and ids {1, 3} in use it returns 2. The scan core is not in _listCores,
        /// so its id can be handed out again.
        /// </summary>
        int GetNextFreeGraphicsEngineId()
        {
            var freeId = -1;

            this._listCoresLock.EnterReadLock();
            IEnumerable<int> coreIdsInUse = null;
            try
            {
                // The ids are copied under the read lock so the search below runs without holding
                // it.
                coreIdsInUse = this._listCores.Select(x => x.Id).ToList();
            }
            finally
            {
                this._listCoresLock.ExitReadLock();
            }

            // search a free id
            for (var id = 1; id <= this._numberOfGraphicsEngines; id++)
            {
                if (!coreIdsInUse.Contains(id))
                {
                    // we found a free one
                    freeId = id;
                    break;
                }
            }

            // have no free slot?!
            if (freeId == -1)
            {
                // giving a free id, although it has maybe been used before
                freeId = this._numberOfGraphicsEngines + 1;
                // Fallback when every id from 1 to N is taken. With 3 engines this returns 4 each
                // time, so several cores can end up sharing that id.
                LantavoTracer.TraceError("No free id found, using {0} instead", freeId);
            }

            return freeId;
        }

        /// <summary>
        /// Create a new graphics core.
        /// </summary>
        /// <param name="addToList">If set to true, core is added to <see cref="LantavoGraphicsCoreManager._listCores"/>.</param>
        /// <returns>New core instance.</returns>
        [LantavoTraceEntryExit()]
        private ILantavoGraphicsCoreInstance CreateNewGraphicsCore(bool addToList)
        {
            // The id is chosen before any lock is taken for the add, so two threads creating cores
            // at once can pick the same id unless the caller holds the upgradeable lock.
            int id = this.GetNextFreeGraphicsEngineId();

            LantavoGraphicsCoreIpc core = null;

            try
            {
                LantavoTracer.TraceInfo("Creating new core with id {0}", id);
                core = new LantavoGraphicsCoreIpc(this._gffPipeAndAppDomainNamePrefix, id, 
                    this._graphicsEngineDataPath, this._graphicsEngineDebugPath, this.Verbose, this._maximumTextRenderSize, 
                    this._useCheckGamutEx);
                core.CoreFailed += this.CoreInstanceFailure;
                core.ExecutingCommandFinished += this.OnGffCommandFinished;
                core.ExecutingCommandError += this.OnGffCommandError;
                core.ExecutingCommandMultipagePs += this.OnGffCommandMultipagePs;
                core.CoreInitialized += this.OnGffCoreInitialized;

                if (addToList)
                {
                    this._listCoresLock.EnterWriteLock();
                    try
                    {
                        this._listCores.Add(core);
                    }
                    finally
                    {
                        this._listCoresLock.ExitWriteLock();
                    }
                }

                var result = core;

                // Clearing the local hands ownership to the caller. The finally block then
                // disposes the core only if construction, event wiring or the list add threw.
                core = null;

                LantavoTracer.TraceInfo("Created new graphics engine core with id {0}", id);
                return result;
            }
            finally
            {
                if (core != null)
                {
                    core.DisposeIfDisposable();
                }
            }
        }

        /// <summary>
        /// Creates the wanted number of graphics engine cores (<see cref="_listCores"/>).
        /// </summary>
        [LantavoTraceEntryExit()]
        private void CreateAllGraphicsEngineCores()
        {
            // The upgradeable lock keeps other upgradeable holders out while the count is read and
            // topped up. Each CreateNewGraphicsCore call inside upgrades it to the write lock for
            // its add.
            this._listCoresLock.EnterUpgradeableReadLock();
            try
            {
                var currentCoresCount = this._listCores.Count;
                if (currentCoresCount < this._numberOfGraphicsEngines)
                {
                    // Only the missing cores are created. Calling this again with a full list does
                    // nothing.
                    for (var i = currentCoresCount; i < this._numberOfGraphicsEngines; i++)
                    {
                        CreateNewGraphicsCore(true);
                    }
                }
            }
            finally
            {
                this._listCoresLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Picks a core that is neither busy nor running a command and has finished initializing.
        /// The upgradeable read lock lets only one caller at a time do this, so two callers cannot
        /// both take and mark the same core.
        /// </summary>
        [LantavoTraceEntryExit()]
        private ILantavoGraphicsCoreInstance GetAvailableCoreInstance(bool setBusyOnSuccess, bool preferScanCore)
        {
            // We need to query this list to find a core that is not busy. And maybe set it to busy afterwards.
            // But also, both of these operations must not be interrupted by the others. 
            this._listCoresLock.EnterUpgradeableReadLock();
            ILantavoGraphicsCoreInstance core;

            try
            {
                if (preferScanCore && this._coreForScanner != null)
                {
                    // When the scan core is preferred, only the scan core is considered, and null
                    // comes back if it is busy or not yet initialized. The pooled cores are never
                    // used as a fallback.
                    core = (!this._coreForScanner.Busy && this._coreForScanner.CurrentCommand == null &&
                            this._coreForScanner.Initialized)
                               ? this._coreForScanner
                               : null;
                }
                else
                {
                    core =
                        this._listCores.FirstOrDefault(
                            x => !x.Busy && x.CurrentCommand == null && x.Initialized);
                    if (core == null)
                    {
                        // no free instance found, not all cores are available
                        // let's create the missing core instances if requiered
                        if (this._listCores.Count < this._numberOfGraphicsEngines)
                        {
                            // A core created here is not initialized yet, so this call still
                            // returns null. The caller gets a usable core only on a later attempt,
                            // after CoreInitialized has been raised.
                            CreateNewGraphicsCore(true);
                            LantavoTracer.TraceInfo("Created a new core. {0} cores now in the list.", this._listCores.Count);
                        }
                        else
                        {
                            // there are no more cores needed
                            LantavoTracer.TraceInfo("Cannot create a new core, because {0} cores are already running.",
                                                this._listCores.Count);
                        }
                    }
                    else
                        LantavoTracer.TraceInfo("Found core {0} to be used with next job.", core.Id);
                }

                // set it busy before releasing the upgradeable read lock!

                if (core != null && setBusyOnSuccess)
                    core.Busy = true;
            }
            finally
            {
                // Busy has to be set before this release, otherwise a concurrent caller could
                // select the same core.
                this._listCoresLock.ExitUpgradeableReadLock();
            }

            return core;
        }

        [LantavoTraceEntryExit()]
        void CoreInstanceFailure(object sender, EventArgs e)
        {
            // Failures reported during or after disposal are ignored, so no replacement process is
            // started once the manager is shut down.
            if (this.disposed)
            {
                return;
            }

            var core = sender as ILantavoGraphicsCoreInstance;
            if (core != null)
            {
                bool removed = false;
                bool wasScanCore = false;

                this._listCoresLock.EnterWriteLock();
                try
                {
                    // removed is false for the scan core, which is kept outside _listCores. That
                    // keeps the scan core from being replaced by a pooled core below.
                    removed = this._listCores.Remove(core);
                }
                finally
                {
                    this._listCoresLock.ExitWriteLock();
                }

                // Handlers are detached before disposing, so events raised during disposal do not
                // re-enter this manager.
                this.UnregisterCore(core);

                wasScanCore = (core == this._coreForScanner);
                if (wasScanCore)
                {
                    core.ScannerStatusReceived -= this.CoreForScanner_ScannerStatusReceived;
                    this._coreForScanner = null;
                }

                LantavoTracer.TraceWarning("Graphics engine core with id {0} stopped unexpectedly", core.Id);

                core.DisposeIfDisposable();
                // A failed pool core is replaced at once only when cores are meant to stay
                // running. In kill-idle mode a new one is created on demand by
                // GetAvailableCoreInstance.
                if (!this._killIdleGraphicsEngines && removed)
                {
                    this.CreateNewGraphicsCore(true);
                }

                // send a status update request
                // if it was the scan core
                if (wasScanCore)
                    this.RequestCoreForScanner();
            }
        }

        private void UnregisterCore(ILantavoGraphicsCoreInstance core)
        {
            // unregister events
            core.CoreFailed -= this.CoreInstanceFailure;
            core.ExecutingCommandFinished -= this.OnGffCommandFinished;
            core.ExecutingCommandError -= this.OnGffCommandError;
            core.ExecutingCommandMultipagePs -= this.OnGffCommandMultipagePs;
            core.CoreInitialized -= this.OnGffCoreInitialized;
        }

        [LantavoTraceEntryExit()]
        void StartKillRequest(ILantavoGraphicsCoreInstance core)
        {
            // Each finished or failed command replaces any pending timer with a new one. Idle
            // cores are therefore stopped only after a full interval with no command ending.
            if (this._killIdleGraphicsEngines)
            {
                if (this._killTimer != null)
                {
                    this._killTimer.Stop();
                    this._killTimer = null;
                }
                // The hash code makes the timer name distinct per manager instance. 10000 is
                // passed as the interval.
                this._killTimer = new LantavoTimer("GraphicsEngineKillTimer" + this.GetHashCode().ToString(CultureInfo.InvariantCulture), LantavoGraphicsCoreManager._killTimerInterval, -1, false, KillTimerDoWorkAsync);
                this._killTimer.Start();
                LantavoTracer.TraceDebug("Graphics core {0} started the kill timer", core.Id);
            }
        }

        private async Task KillTimerDoWorkAsync(CancellationToken cancellationToken)
        {
            // The idle check and the removal happen under one upgradeable lock, so no other
            // upgradeable holder can mark a core busy between them. StartGffCommand also stops
            // this timer when it takes a core.
            this._listCoresLock.EnterUpgradeableReadLock();
            try
            {
                // let's get all idle cores, maybe there are multiple
                var idleCores =
                    this._listCores.Where(x => !x.Busy && x.CurrentCommand == null).ToList();
                if (idleCores.Any())
                {
                    this._listCoresLock.EnterWriteLock();
                    try
                    {
                        // Iterates the copied list, so removing from _listCores inside the loop is
                        // allowed.
                        foreach (var core in idleCores)
                        {
                            LantavoTracer.TraceInfo("Stopping graphics engine with id {0}", core.Id);
                            // remove it from the list and unregister the event handler and finally dispose it 
                            this._listCores.Remove(core);
                            this.UnregisterCore(core);
                            core.DisposeIfDisposable();
                        }
                    }
                    finally
                    {
                        this._listCoresLock.ExitWriteLock();
                    }
                }
                else
                    LantavoTracer.TraceWarning("No idle graphics engine in kill timer action.");
            }
            finally
            {
                this._listCoresLock.ExitUpgradeableReadLock();
            }
            // Completes synchronously; the awaited completed task only satisfies the async
            // signature the timer expects.
            await Task.FromResult(0);
        }

        /// <summary>
        /// Resets <see cref="LantavoGraphicsCoreManager"/>.
        /// </summary>
        [LantavoTraceEntryExit()]
        public void Initialize(int numberOfGraphicsEnginesToUse, bool killIdleGraphicsEngines, 
            string graphicsEngineDataPath, string graphicsEngineDebugPath, bool verbose, 
            int maximumTextRenderSize, bool useCheckGamutEx)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // Initialize may succeed only once per instance. The flag is set last, so a call that
            // throws above can be retried.
            if (this._initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonAlreadyInitialized, this.GetType().FullName));
            }

            if (numberOfGraphicsEnginesToUse < 1)
            {
                throw new ArgumentException("The number of graphics cores to create must not be zero or less.", "numberOfGraphicsEnginesToUse");
            }		

            // The worker executable is checked before any settings are stored, so a missing client
            // leaves the manager uninitialized.
            var clientExeFull = BelriVoFactory.ClientProcessPath();
            if (!File.Exists(clientExeFull))
            {
                LantavoTracer.TraceWarning("No GFF client available at {0}", clientExeFull);
                throw new FileNotFoundException("No GFF client available", clientExeFull);
            }

            this._graphicsEngineDataPath = graphicsEngineDataPath;
            this._graphicsEngineDebugPath = graphicsEngineDebugPath;
            this.Verbose = verbose;
            this._numberOfGraphicsEngines = numberOfGraphicsEnginesToUse;
            this._killIdleGraphicsEngines = killIdleGraphicsEngines;
            this._maximumTextRenderSize = maximumTextRenderSize;
            this._useCheckGamutEx = useCheckGamutEx;

            try
            {
                this._listCoresLock.EnterWriteLock();
                // Leftover cores are only dropped from the list here, not disposed or
                // unregistered.
                if (this._listCores.Any())
                {
                    LantavoTracer.TraceWarning(DorraRoResource.GraphicsCoresRemaining, this._listCores.Count);
                    this._listCores.Clear();
                }
            }
            finally
            {
                this._listCoresLock.ExitWriteLock();
            }

            // create the cores (unless they should be off while idle)
            if (!this._killIdleGraphicsEngines)
            {
                this.CreateAllGraphicsEngineCores();
            }

            this._initialized = true;
        }

        /// <summary>
        /// Determines whether there are free cores available. If <paramref name="useScanCore"/> is true then
        /// only the scan core may be used. Otherwise the scan core can be ignored.
        /// </summary>
        [LantavoTraceEntryExit()]
        public bool AnyAvailableGraphicsCores(bool useScanCore)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (!this._initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(
                            DorraRoResource.SingletonNotInitialized,this.GetType().FullName));
            }

            // This only checks; it does not mark the core busy, so a later StartGffCommand may
            // still find none free.
            return this.GetAvailableCoreInstance(false, useScanCore) != null;
        }

        /// <summary>
        /// Executes the given <see cref="LantavoGffCommand"/>.
        /// </summary>
        /// <param name="gffCommand">The <see cref="LantavoGffCommand"/> to execute.</param>
        [LantavoTraceEntryExit()]
        public bool StartGffCommand(LantavoGffCommand gffCommand)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
            if (!this._initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, this.GetType().FullName));
            }
            if (gffCommand == null)
            {
                throw new ArgumentNullException("gffCommand");
            }
            bool retVal = true;

            //Interactve and scan commands run on the core reserved for the scanner
            var interactiveCommand = gffCommand.CommandType == LantavoGffCommandType.InteractiveScan || gffCommand.CommandType == LantavoGffCommandType.CreateTemplate || gffCommand.CommandType == LantavoGffCommandType.Scan || gffCommand.CommandType == LantavoGffCommandType.ScannerCommand;

            // for high priority ssim and psnr command we do not want to run a second one at the same time
            if (gffCommand.CommandType == LantavoGffCommandType.GetSsimCommand || gffCommand.CommandType == LantavoGffCommandType.GetPsnrCommand)
            {
                // At most one high-priority SSIM or PSNR command runs at a time. The check and the
                // later core reservation are not under one lock, so two concurrent starts can both
                // pass.
                if (gffCommand.CommandParameter.CommandPriority == LantavoGffCommandPriority.High)
                {
                    this._listCoresLock.EnterReadLock();
                    try
                    {
                        if (this._listCores.Any(x => x.Busy && x.CurrentCommand != null && (x.CurrentCommand.CommandType == LantavoGffCommandType.GetSsimCommand || x.CurrentCommand.CommandType == LantavoGffCommandType.GetPsnrCommand) && x.CurrentCommand.CommandParameter.CommandPriority == LantavoGffCommandPriority.High))
                        {
                            retVal = false;
                            LantavoTracer.TraceInfo("Cannot start command {0} of type {1} because another one still in processing", gffCommand.ReferenceId, gffCommand.CommandType);
                        }
                    }
                    finally
                    {
                        this._listCoresLock.ExitReadLock();
                    }
                }
            }

            if (retVal)
            {
                // query an available core for the next job
                ILantavoGraphicsCoreInstance core = this.GetAvailableCoreInstance(true, interactiveCommand);
                if (core != null)
                {
                    // if there is a kill timer stop it now
                    // since we set a core to busy
                    if (this._killTimer != null)
                    {
                        this._killTimer.Stop();
                        this._killTimer = null;
                    }

                    // Execute the command
                    core.ExecuteCommand(gffCommand);
                }
                else
                {
                    // false means the caller has to retry later: either a high-priority comparison
                    // is running or no initialized free core exists.
                    retVal = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Request a graphics engine core for the scanner and query its status.
        /// </summary>
        public void RequestCoreForScanner()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
            if (!this._initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, this.GetType().FullName));
            }
            // Only one scan core exists at a time. It is not added to _listCores, so the kill
            // timer never stops it.
            if (_coreForScanner == null)
            {
                _coreForScanner = CreateNewGraphicsCore(false);
                _coreForScanner.ScannerStatusReceived += CoreForScanner_ScannerStatusReceived;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the managed and unmanaged resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            // managed resources
            if (disposing)
            {
                // The timer is stopped first so an idle sweep does not run while the cores are
                // being disposed.
                if (this._killTimer != null)
                    this._killTimer.Stop();
                if (this._listCoresLock != null)
                {
                    // A read lock is enough because only this method touches the list from here
                    // on. Cores are disposed while it is held.
                    this._listCoresLock.EnterReadLock();
                    try
                    {
                        LantavoGraphicsCoreIpc gfcIpc;

                        foreach (var graphicsCore in this._listCores)
                        {
                            gfcIpc = graphicsCore as LantavoGraphicsCoreIpc;

                            // unsubscribe events from the core
                            if (gfcIpc != null)
                            {
                                this.UnregisterCore(gfcIpc);
                                gfcIpc.Dispose();
                            }
                        }
                        // also unsubscribe from the cores for scanner
                        gfcIpc = this._coreForScanner as LantavoGraphicsCoreIpc;
                        if (gfcIpc != null)
                        {
                            this.UnregisterCore(gfcIpc);
                            gfcIpc.ScannerStatusReceived -= this.CoreForScanner_ScannerStatusReceived;
                            gfcIpc.Dispose();
                        }
                    }
                    finally
                    {
                        this._listCoresLock.ExitReadLock();
                        // make sure, no locks are waiting...
                        while (this._listCoresLock.WaitingReadCount > 0 ||
                               this._listCoresLock.WaitingWriteCount > 0 ||
                               this._listCoresLock.WaitingUpgradeCount > 0)
                        {
                            LantavoTracer.TraceDebug("Still locks waiting...");
                            Thread.Sleep(100);
                        }
                                
                        this._listCoresLock.Dispose();
                        this._listCoresLock = null;
                    }
                }
            }

            // Set even when disposing is false, so later public calls throw
            // ObjectDisposedException.
            this.disposed = true;
        }

        [LantavoTraceEntryExit()]
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members
    }
}
