/*
 * Keeps the server's job queues and starts them up: a prioritized collection of pending job
 * subsets, a list of finished history items, a list of stored jobs, and a dictionary of jobs
 * offered for recall. The constructor checks the injected managers, starts a polling timer for job
 * ticket import when a directory is configured, builds the collections and subscribes to session
 * and setting events. Initialize runs a numbered sequence of steps through InitializationStep; if
 * a step does not finish, a Timer and a BackgroundWorker rerun InitializeJobManager every 10000
 * ms, skipping steps already done. Queue loading runs on tasks that set the IsXQueueInitialized
 * flags and raise the matching events. ConstructNewJobItem builds a job item from a template on a
 * task and returns it to the client through a callback.
 */
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Persistence;
using Ninject;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;

namespace De.Lantavo.Server.Logic
{
    public sealed partial class LantavoJobManager : ILantavoJobManager, IDisposable
    {

        #region Declarations

        #region Constants

        private const string JobOwnerAnonymous = "-";

        private const LantavoJobTypes _jobTypesForRecall = LantavoJobTypes.Print | LantavoJobTypes.Mail | LantavoJobTypes.Scan | LantavoJobTypes.CopyPrint | LantavoJobTypes.Upload;

        #endregion Constants

        #region Variables

        private readonly ILantavoStampPresetManager _stampPresetManager;

        /// <summary>
        /// Reference to the media manager.
        /// </summary>
        private readonly ILantavoMediaManager _mediaManager;

        /// <summary>
        /// Reference to the target manager.
        /// </summary>
        private readonly ILantavoTargetManager _targetManager;

        /// <summary>
        /// Reference to the session manager. 
        /// </summary>
        private readonly ILantavoSessionManager _sessionManager;

        /// <summary>
        /// Reference to the callback manager.
        /// </summary>
        private readonly ILantavoCallbackManager _callbackManager;

        /// <summary>
        /// Reference to the template manager. 
        /// </summary>
        private readonly ILantavoTemplateManager _templateManager;

        /// <summary>
        /// Reference to the user accounting manager. 
        /// </summary>
        private readonly ILantavoUserAccountingManager _userAccountingManager;

        /// <summary>
        /// Reference to the server setting.
        /// </summary>
        private readonly LantavoServerSetting _serverSetting;

        /// <summary>
        /// Reference to the server type.
        /// </summary>
        private readonly LantavoServerType _serverType;

        /// <summary>
        /// A classe used for job targeting in LantavoCluster
        /// </summary>
        private readonly ILantavoClusterJobTargeting _clusterJobTargeting;

        /// <summary>
        /// Folder for job ticket import. It is set only when the JobTicketImportDirectory setting
        /// is not empty; otherwise it stays null.
        /// </summary>
        private readonly DirectoryInfo _jobTicketImportDirectory;
        
        #region Pending Job Item Subsets

        /// <summary>
        /// Collection containing all the job item subsets that are waiting for processing. 
        /// </summary>
        private readonly LantavoCategorizedPrioritizedCollection<LantavoJobItemSubset, LantavoPendingJobPriority, Int64> _pendingJobs;

        #endregion Pendring Job Item Subsets

        #region Finished Job Item Subsets

        /// <summary>
        /// Saves all the history queue items.
        /// </summary>
        private readonly List<LantavoHistoryQueueItem> _jobHistoryQueue;

        #endregion Finished Job Item Subsets

        #region Stored Job Item Subsets

        /// <summary>
        /// Contains all the jobs that are currently stored (for later recall).
        /// </summary>
        private readonly List<LantavoJobItemSubset> _storedQueue;

        #endregion Stored Job Item Subsets

        /// <summary>
        /// Contains all the printjobs that are available to recall.
        /// </summary>
        private readonly Dictionary<LantavoJobTypes, LantavoJobItemSubset> _jobsForRecall;

        /// <summary>
        /// Contains all the printing jobs that are currently on hold and opened by clients.
        /// </summary>
        private readonly Dictionary<Int64, Guid> _openingClientIdByJobId;

        /// <summary>
        /// The interval in which an unfinished initialization is (re-)tried.
        /// </summary>
        private const uint _intervall = 10000;

        /// <summary>
        /// The background worker to initialize unfinished initialization.
        /// </summary>
        private BackgroundWorker _initializationThread;

        /// <summary>
        /// The timer to trigger the unfinished initialization.
        /// </summary>
        private Timer _initializationThreadTimer;

        /// <summary>
        /// The current step of a step based initialization.
        /// </summary>
        private int _currentInitializationStepNumber;

        /// <summary>
        /// The next step of a step based initialization.
        /// </summary>
        private int _nextInitializationStepNumber;

        /// <summary>
        /// Reference to all registered session infos with active session start.
        /// </summary>
        private readonly List<LantavoSessionInfo> _registeredSessionInfos;

        /// <summary>
        /// Fires JobTicketImportTimerDoWorkAsync after 10000 ms and then every 10000 ms. It is null
        /// when no import directory is configured, so any use of it needs a null check.
        /// </summary>
        private readonly LantavoTimer _jobTicketImportTimer;

        /// <summary>
        /// Also handed to LantavoJobStorage.Providers in Initialize, before any initialization step
        /// runs.
        /// </summary>
        private readonly ILantavoProviders _providers;

        private LantavoFileDetail _lastStoredFileDetail = null;

        /// <summary>
        /// Checked by Initialize and ConstructNewJobItem, which throw ObjectDisposedException once
        /// it is set.
        /// </summary>
        private bool _disposed;

        #endregion Variables

        #endregion Declarations

        #region Properties

        /// <summary>
        /// Returns an initialization status of the print manager
        /// </summary>
        public bool Initialized
        {
            get
            {
                return _initialized;
            }
            private set
            {
                // Clients are told only when the value actually changes. A retry that fails again
                // leaves it false and sends no second notice.
                if (_initialized != value)
                {
                    _initialized = value;
                    // Queues a ServerStatus change for every connected client.
                    InformServerStatusChange();
                }
            }
        }
        private bool _initialized = false;

        /// <summary>
        /// Gets or sets the print queue status.
        /// </summary>
        public LantavoPendingJobsQueueStatus PendingJobsQueueStatus
        {
            get
            {
                return _pendingJobsQueueStatus;
            }
            set
            {
                // Both notifications run only on a real change. Initialize writes
                // _pendingJobsQueueStatus directly, so its pause flag does not trigger either of
                // them.
                if (_pendingJobsQueueStatus != value)
                {
                    _pendingJobsQueueStatus = value;

                    // The queue's own handling runs first, then the host printer is told about the
                    // new status.
                    HandlePendingJobsQueueStatusChanged();

                    // update printer queue status
                    NotifyHostPrinterQueueStatusChanged();
                }
            }
        }
        private LantavoPendingJobsQueueStatus _pendingJobsQueueStatus;

        /// <summary>
        /// Gets the cloned print jobs. This collection does not reference the original used in the print manager.
        /// </summary>
        public ICollection<LantavoJobItemSubset> ClonedPendingJobs
        {
            get
            {
                // Locks are taken in the order pending jobs, then clone cache. Any other code that
                // holds both must use the same order to avoid a deadlock.
                lock (_syncPendingJobs)
                {
                    lock (_syncClonedPendingJobs)
                    {
                        // The snapshot is built only while the field is null. After that, the same
                        // list instance is returned until the field is cleared again.
                        if (this._clonedPendingJobs == null)
                        {
                            this._clonedPendingJobs = _pendingJobs.ToList();
                        }
                    }
                    return this._clonedPendingJobs;
                }
            }
        }
        private ICollection<LantavoJobItemSubset> _clonedPendingJobs = null;

        /// <summary>
        /// The finished and cloned jobs. This collection does not reference the original used in the print manager.
        /// </summary>
        public ICollection<LantavoJobItemSubset> ClonedAllFinishedJobs
        {
            get
            {
                lock (_syncJobHistoryQueue)
                {
                    lock (_syncClonedAllFinishedJobs)
                    {
                        if (this._clonedAllFinishedJobs == null)
                        {
                            // The snapshot holds only the JobItemSubset of each history entry. It
                            // is a new list, so later changes to _jobHistoryQueue do not show up
                            // in it.
                            this._clonedAllFinishedJobs = _jobHistoryQueue.Select(x => x.JobItemSubset).ToList();
                            // Reversing puts the last entry of the history queue first. For
                            // example, a queue A, B, C gives C, B, A.
                            _clonedAllFinishedJobs.Reverse();
                        }
                    }
                    return this._clonedAllFinishedJobs;
                }
            }
        }
        private List<LantavoJobItemSubset> _clonedAllFinishedJobs = null;

        /// <summary>
        /// The stored and cloned jobs. This collection does not reference the original used in the print manager.
        /// </summary>
        public ICollection<LantavoJobItemSubset> ClonedStoredJobs
        {
            get
            {
                lock (_syncStoredQueue)
                {
                    lock (_syncClonedStoredJobs)
                    {
                        // While SecureFileShredding is on, no snapshot is taken. The getter then
                        // returns whatever the field already holds, or null if no snapshot was
                        // ever built.
                        if (this._clonedStoredJobs == null && !_serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding)
                        {
                            this._clonedStoredJobs = _storedQueue.ToList();
                        }
                    }
                    return this._clonedStoredJobs;
                }
            }
        }
        private ICollection<LantavoJobItemSubset> _clonedStoredJobs = null;

        /// <summary>
        /// Set to true on the background loading task, just before PendingQueueInitialized is
        /// raised.
        /// </summary>
        public bool IsPendingQueueInitialized { get; private set; }

        /// <summary>
        /// Set to true on the stored-queue loading task. The offline-without-print path raises
        /// StoredQueueInitialized without setting this flag.
        /// </summary>
        public bool IsStoredQueueInitialized { get; private set; }

        /// <summary>
        /// Set to true on the history loading task. Like the stored flag, it is not set on the
        /// offline-without-print path.
        /// </summary>
        public bool IsHistoryQueueInitialized { get; private set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Created by Ninject. Six dependencies are always required; the media manager, target
        /// manager and cluster job targeting are required only when the server type is not offline.
        /// </summary>
        [Inject]
        [LantavoTraceEntryExit]
        public LantavoJobManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager,
            ILantavoStampPresetManager stampPresetManager, ILantavoTemplateManager templateManager, ILantavoCallbackManager callbackManager, ILantavoUserAccountingManager userAccountingManager,
            ILantavoMediaManager mediaManager, ILantavoTargetManager targetManager,
            ILantavoClusterJobTargeting clusterJobTargeting, ILantavoProviders providers)
        {
            #region Check parameters

            if (sessionManager == null)
            {
                throw new ArgumentNullException("sessionManager");
            }

            if (settingManager == null)
            {
                throw new ArgumentNullException("settingManager");
            }

            if (stampPresetManager == null)
            {
                throw new ArgumentNullException("stampPresetManager");
            }

            if (templateManager == null)
            {
                throw new ArgumentNullException("templateManager");
            }

            if (callbackManager == null)
            {
                throw new ArgumentNullException("callbackManager");
            }

            if (userAccountingManager == null)
            {
                throw new ArgumentNullException("userAccountingManager");
            }

            if (providers == null)
            {
                throw new ArgumentNullException("providers");
            }

            // Settings are read before the offline check, because that check needs _serverType.
            this._serverSetting = settingManager.ServerSetting;
            this._serverType = settingManager.ServerType;

            // In an offline server these three dependencies may be null. Code that uses them must
            // allow for that, as CleanJobDatabase does with ?.
            if (!LantavoNewToolsPortable.IsOffline(_serverType))
            { 
                if (mediaManager == null)
                {
                    throw new ArgumentNullException("mediaManager");
                }

                if (targetManager == null)
                {
                    throw new ArgumentNullException("targetManager");
                }

                if (clusterJobTargeting == null)
                {
                    throw new ArgumentNullException("clusterJobTargeting");
                }
            
            }

            #endregion Check parameters

            #region Set reference variables

            this._sessionManager = sessionManager;
            this._stampPresetManager = stampPresetManager;
            this._templateManager = templateManager;
            this._callbackManager = callbackManager;
            this._userAccountingManager = userAccountingManager;
            this._providers = providers;

            this._mediaManager = mediaManager;
            this._targetManager = targetManager;

            this._clusterJobTargeting = clusterJobTargeting;

            if (!string.IsNullOrEmpty(_serverSetting.JobTicketImportDirectory))
            {
                this._jobTicketImportDirectory = new DirectoryInfo(_serverSetting.JobTicketImportDirectory);
                // The instance hash code is added to the timer name so each manager gets its own
                // name. The first 10000 is the delay before the first tick and the second is the
                // interval, both in milliseconds.
                this._jobTicketImportTimer = new LantavoTimer("JobTicketImportTimer" + this.GetHashCode().ToString(),
                    10000,
                    10000,
                    false,
                    this.JobTicketImportTimerDoWorkAsync);
                this._jobTicketImportTimer.Start();
            }
            else
            {
                this._jobTicketImportDirectory = null;
                this._jobTicketImportTimer = null;
            }

            // Pending jobs are ordered by each subset's JobPriority.
            Func<LantavoJobItemSubset, LantavoPendingJobPriority> GetPriority = x => x.JobPriority;
            // The collection's category test ignores the index and priority arguments. It passes
            // only the job and the long category value c to IsJobForPrinter.
            Func<int, LantavoJobItemSubset, LantavoPendingJobPriority, long, bool> isJobForPrinter = (i, x, p, c) =>
                IsJobForPrinter(x, c);

            _pendingJobs = new LantavoCategorizedPrioritizedCollection<LantavoJobItemSubset, LantavoPendingJobPriority, long>
                (isJobForPrinter, GetPriority, false);
            _jobHistoryQueue = new List<LantavoHistoryQueueItem>();

            _jobsForRecall = new Dictionary<LantavoJobTypes, LantavoJobItemSubset>();
            _storedQueue = new List<LantavoJobItemSubset>();
            _openingClientIdByJobId = new Dictionary<long, Guid>();

#endregion Set reference variables

            // The event subscriptions come after every collection is created, so a handler that
            // fires right away finds the fields in place.
            _registeredSessionInfos = new List<LantavoSessionInfo>();
            _sessionManager.ClientLogOff += SessionManager_ClientLogOff;
            _sessionManager.ClientLogOn += SessionManager_ClientLogOn;
            _serverSetting.SystemSetting.HistoryQueueSetting.PropertyChanged += HistoryQueueSetting_PropertyChanged;
            _userAccountingManager.SettingChanged += UserAccountingManager_SettingChanged;
        }
        #endregion Constructor

        #region ILantavoPrintManager Members

        /// <summary>
        /// Initializes the job manager afterwards it can be used. 
        /// </summary>
        [LantavoTraceEntryExit]
        public void Initialize()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // A first attempt that failed leaves Initialized false, so this guard stops only a
            // second call after success.
            if (this.Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonAlreadyInitialized,
                    this.GetType().FullName));
            }

            // Storage gets the providers before the first step, in case a step touches storage.
            LantavoJobStorage.Providers = this._providers;
            // On failure, the steps that finished are remembered in _nextInitializationStepNumber.
            // The retry worker below carries on from there.
            var jobInitializationResult = this.InitializeJobManager();
            if (!jobInitializationResult)
            {
                _initializationThread = new BackgroundWorker();
                _initializationThread.WorkerReportsProgress = false;
                _initializationThread.WorkerSupportsCancellation = true;
                _initializationThread.RunWorkerCompleted += InitializationThread_RunWorkerCompleted;
                _initializationThread.DoWork += InitializationThread_DoWork;
                // The retry timer first fires after _intervall (10000 ms) and then every 10000 ms,
                // until RunWorkerCompleted disposes it.
                _initializationThreadTimer = new Timer(InitializationThreadTimer_OnTimedEvent, null, _intervall, _intervall);
            }

            // The stored pause state is written into the backing field, not the property, so no
            // status-changed handling runs during startup.
            if (_serverSetting.ServerSettingDynamic.IsJobManagerPaused)
            {
                // OR sets only the ProcessingPaused flag, and the AND with its complement clears
                // only that flag. Any other status flags keep their values.
                _pendingJobsQueueStatus = _pendingJobsQueueStatus | LantavoPendingJobsQueueStatus.ProcessingPaused;
            }
            else
            {
                _pendingJobsQueueStatus = _pendingJobsQueueStatus & ~(LantavoPendingJobsQueueStatus.ProcessingPaused);
            }
        }

        [LantavoTraceEntryExit]
        private bool InitializeJobManager()
        {
            // &= on bool does not short-circuit, so every InitializationStep call runs and
            // advances the step counter even after a failure. Later steps are then reported as
            // postponed.
            var initResult = true;
            var procedureText = "Initializing JobManager";
            LantavoTracer.TraceInfo("{0}.", procedureText);

            // Runs on every attempt, including timer-driven retries.
            LantavoDatabaseManagement.Initialize(_serverType);
            this.InitializationStepsPreparation();
            // Step 1 in both modes. Offline has only step 2, the ID generator. Online continues
            // with 2 job database, 3 clean, 4 pending, 5 history and 6 stored.
            initResult &= this.InitializationStep("Initializing AccountingDatabase", this.InitializeAccountingDatabase);
            // check for offline here
            if (LantavoNewToolsPortable.IsOffline(this._serverType))
            {
                // Offline has no job database to read a last used ID from, so the generator starts
                // from 0.
                initResult &= this.InitializationStep("Initializing IdGenerator", InitializeIdGeneratorZeroAndDeepCloneHelpers);
            }
            else
            {
                initResult &= this.InitializationStep("Initializing JobDatabase", this.InitializeJobDatabase);
                initResult &= this.InitializationStep("Cleaning JobDatabase", this.CleanJobDatabase);
                // These three steps only start loading tasks, and a step counts as done once its
                // action returns. Loading finishes later and is reported by the
                // IsXQueueInitialized flags and their events.
                initResult &= this.InitializationStep("Trigger initializing PendingJobItemsQueue", this.InitializePendingJobItemsQueue);
                initResult &= this.InitializationStep("Trigger initializing HistoryJobItemsQueue", this.InitializeHistoryJobItemsQueue);
                initResult &= this.InitializationStep("Trigger initializing StoredJobItemsQueue", this.InitializeStoredJobItemsQueue);
                
            }
            if (initResult)
            {
                LantavoTracer.TraceInfo("{0} succeeded.", procedureText);
            }
            else
            {
                LantavoTracer.TraceInfo("{0} failed.", procedureText);
            }

            // Setting the property informs clients only if the value differs from before.
            this.Initialized = initResult;
            // For this server type the stored and history events are raised here, whether or not
            // initialization succeeded. The queue flags are left as they are.
            if (LantavoNewToolsPortable.IsOfflineWithoutPrint(_serverType))
            {
                this.OnStoredQueueInitialized();
                this.OnHistoryQueueInitialized();
            }
            return this.Initialized;
        }

        private void InitializationStepsPreparation()
        {
            // On the first run the field is still 0, so Max raises it to 1. On a retry it keeps
            // the step reached earlier, while the current counter starts again from 0.
            _nextInitializationStepNumber = Math.Max(_nextInitializationStepNumber, 1);
            _currentInitializationStepNumber = 0;
        }

        /// <summary>
        /// Does a step according to _nextInitializationStep.
        /// </summary>
        private bool InitializationStep(string stepText, Action action)
        {
            // Each call takes the next step number, so steps are matched by their order in
            // InitializeJobManager.
            _currentInitializationStepNumber++;
            // Example: with next at 3 after a failure at the clean step, steps 1 and 2 return true
            // without running, step 3 runs, and steps 4 to 6 return false as postponed.
            if (_currentInitializationStepNumber < _nextInitializationStepNumber)
            {
                LantavoTracer.TraceInfo("{0} already done.", stepText);
                return true;
            }
            // A later step is not run until every earlier step has advanced the counter in the
            // same pass.
            if (_currentInitializationStepNumber > _nextInitializationStepNumber)
            {
                LantavoTracer.TraceInfo("{0} postponed.", stepText);
                return false;
            }
            return LantavoNewToolsPortable.ExecuteCallbackWithSurroundTracing(
                stepText, true,
                () =>
                {
                    action();
                    // The counter advances only after action returns. If action throws, the
                    // increment is skipped and the next attempt starts again at this step.
                    _nextInitializationStepNumber++;
                    return true;
                });
        }


        private static void InitializeIdGeneratorZeroAndDeepCloneHelpers()
        {
            InitializeIdGeneratorAndDeepCloneHelpers(0);
        }

        private static void InitializeIdGeneratorAndDeepCloneHelpers(Int64 lastUsedId)
        {
            var lastUsed64 = lastUsedId;
            // The cast keeps the low 32 bits, and Abs makes the result non-negative. For example,
            // 5 gives 5 and 5, and 0x100000005 gives a 64-bit value of 0x100000005 and a 32-bit
            // value of 5.
            var lastUsed32 = Math.Abs((int)lastUsedId);

            // A false result is only traced. Execution still goes on to register the clone
            // helpers.
            if (LantavoIdGenerator.InitializeNonTemporary(lastUsed64, lastUsed32))
            {
                LantavoTracer.TraceInfo(
                    "ID generator has been initialized successfully with Int64 {0} and Int32 {1}.", lastUsed64, lastUsed32);
            }
            else
            {
                LantavoTracer.TraceThisCannotHappen("{0}.{1} had been initialized before.", "LantavoIdGenerator", "InitializeNonTemporary");
            }

            // Registers DeepClone delegates for the three job model types, so the generic clone
            // helper can copy them.
            LantavoDeepCloneHelper<LantavoJobItem>.Initialize(x => x.DeepClone());
            LantavoDeepCloneHelper<LantavoJobFile>.Initialize(x => x.DeepClone());
            LantavoDeepCloneHelper<LantavoJobObject>.Initialize(x => x.DeepClone());
        }

        private void InitializeAccountingDatabase()
        {
            // Every database access in this class runs under _syncDatabaseAccess, including the
            // fetches on the loading tasks.
            lock (_syncDatabaseAccess)
            {
                // The connection string is set first. Then the migration ID fix runs, then the
                // database initialization, in that order.
                LantavoAccountingContext.SetConnectionString(_serverSetting.AccountingDatabaseName, _serverSetting.DatabaseDirectory);
                LantavoAccountingContext.FixMigrationIdOfInitialCreate(_serverSetting.AccountingDatabaseName);
                LantavoDatabaseManagement.InitializeAccountingDatabase(_serverSetting.AccountingDatabaseName, _serverSetting.DatabaseDirectory);
            }
        }

        private void InitializeJobDatabase()
        {
            lock (_syncDatabaseAccess)
            {
                LantavoJobDefinitionContext.SetConnectionString(_serverSetting.JobDatabaseName, _serverSetting.DatabaseDirectory);
                long lastUsedId;
                // lastUsedId comes from the job database, so new IDs carry on from those already
                // stored.
                LantavoDatabaseManagement.InitializeJobDatabase(_serverSetting.JobDatabaseName, _serverSetting.DatabaseDirectory,
                    out lastUsedId);
                InitializeIdGeneratorAndDeepCloneHelpers(lastUsedId);
            }
        }

        private void CleanJobDatabase()
        {
            lock (_syncDatabaseAccess)
            {
                // Passes null when there is no target manager or it has no host printer.
                LantavoDatabaseManagement.CleanJobDatabase
                    (this._targetManager?.HostPrinter?.Id);
            }
        }

        /// <summary>
        /// Initializes the pending job items queue from database (asynchronously).
        /// </summary>
        private void InitializePendingJobItemsQueue()
        {
            Task.Factory.StartNew(() =>
            {
                List<LantavoJobItem> jobs;
                // Only the database fetch runs under the lock. Filling the queue happens after it
                // is released.
                lock (_syncDatabaseAccess)
                {
                    jobs = LantavoDatabaseManagement.FetchJobItemsForPendingQueue();
                }

                InitializePendingJobs(jobs);

                // The flag is set before the event, so handlers that check
                // IsPendingQueueInitialized see true.
                IsPendingQueueInitialized = true;
                OnPendingQueueInitialized();
                var text = "Task to fetch the pending job items finished.";
                LantavoNewTools.ConsoleWriteLine(text);
                LantavoTracer.TraceInfo(text);
            }).WaitNot("InitializePendingJobItemsQueue");
        }

        /// <summary>
        /// Initializes the history job items queue from database.
        /// </summary>
        private void InitializeHistoryJobItemsQueue()
        {
            Task.Factory.StartNew(() =>
            {
                LantavoTracer.TraceInfo("Task to fetch the history job items started.");
                List<LantavoJobItem> jobs;
                lock (_syncDatabaseAccess)
                {
                    jobs = LantavoDatabaseManagement.FetchJobItemsForHistoryQueue();
                }
                // Fills the history list from the fetched items before the flag and the event.
                InitializeJobHistoryQueue(jobs);
                IsHistoryQueueInitialized = true;
                OnHistoryQueueInitialized();
                var text = "Task to fetch the history job items finished.";
                LantavoNewTools.ConsoleWriteLine(text);
                LantavoTracer.TraceInfo(text);
            }).WaitNot("InitializeHistoryJobItemsQueue");
        }

        /// <summary>
        /// Initializes the stored job items queue from database.
        /// </summary>
        private void InitializeStoredJobItemsQueue()
        {
            Task.Factory.StartNew(() =>
            {
               LantavoTracer.TraceInfo("Task to fetch the stored job items started.");
                List<LantavoJobItem> jobs;
                lock (_syncDatabaseAccess)
                {
                    jobs = LantavoDatabaseManagement.FetchJobItemsForStoredQueue();
                }

                // Fills the stored queue before the flag is set and StoredQueueInitialized is
                // raised.
                InitializeStoredQueue(jobs);

                IsStoredQueueInitialized = true;
                OnStoredQueueInitialized();
                var text = "Task to fetch the stored job items finished.";
                LantavoNewTools.ConsoleWriteLine(text);
                LantavoTracer.TraceInfo(text);
            }).WaitNot("InitializeStoredJobItemsQueue");
        }

        private void InitializationThreadTimer_OnTimedEvent(object stateinfo)
        {
            // RunWorkerAsync throws while the worker is busy. Skipping busy or cancelling workers
            // keeps a slow attempt from being started twice by overlapping ticks.
            if (_initializationThread != null && !_initializationThread.CancellationPending && !_initializationThread.IsBusy)
            {
                _initializationThread.RunWorkerAsync();
            }
        }

        private void InitializationThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // || short-circuits, so a pending cancellation skips the attempt. Setting Cancel on
            // success or cancellation makes e.Cancelled true in RunWorkerCompleted.
            if (_initializationThread.CancellationPending || InitializeJobManager())
            {
                e.Cancel = true;
            }
        }

        private void InitializationThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception in DoWork is only traced. The timer keeps running, so the next tick
            // tries again.
            if (e.Error != null)
            {
                LantavoTracer.TraceException(DorraRoResource.ThreadEndedWithException, "LantavoJobManager InitializationThread", LantavoNewToolsPortable.MessageAndType(e.Error));
            }
            // The timer is disposed once initialization succeeded or the worker was cancelled,
            // which stops further retries. A failed attempt without cancellation leaves it
            // running.
            if (this.Initialized || e.Cancelled || (_initializationThread != null && _initializationThread.CancellationPending))
            {
                _initializationThreadTimer.Dispose();
            }
        }

        private void InformServerStatusChange()
        {
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.ServerStatus);
        }

        #endregion ILantavoPrintManager Members

        #region Events

        /// <summary>
        /// When the collection of print jobs received a collection changed event. 
        /// </summary>
        public event EventHandler<NotifyCollectionChangedEventArgs> PendingJobsCollectionChanged;

        void OnPendingJobsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(PendingJobsCollectionChanged, this, e);
        }

        /// <summary>
        /// Occurs on changing the queue status.
        /// </summary>
        public event EventHandler<EventArgs> PendingJobsQueueStatusChanged;

        private void OnPendingJobsQueueStatusChanged()
        {
            LantavoNewToolsPortable.Raise(PendingJobsQueueStatusChanged, this, EventArgs.Empty);
        }

        /// <summary>
        /// PendingJobsChanged event.
        /// </summary>
        public event EventHandler<EventArgs> PendingJobsChanged;

        private void OnPendingJobsChanged()
        {
            // Before initialization succeeds the event is not raised, and only a warning is
            // traced.
            if (Initialized)
            {
                LantavoNewToolsPortable.Raise(PendingJobsChanged, this, new EventArgs());
            }
            else
            {
                LantavoTracer.TraceWarning("Try to fire {0}-event but {1}-manager is not yet initialized", "PendingJobsChanged", "LantavoJobManager");
            }
        }

        /// <summary>
        /// PendingJobsWaitingReasonsChanged event, occurs when any job's WaitingReason (empty, file issue, etc.) has changed.
        /// </summary>
        public event EventHandler<EventArgs> PendingJobsWaitingReasonsChanged;

        private void OnPendingJobsWaitingReasonsChanged()
        {
            LantavoNewToolsPortable.Raise(PendingJobsWaitingReasonsChanged, this, EventArgs.Empty);
        }

        /// <summary>
        /// JobItemsDeleted event.
        /// </summary>
        public event EventHandler<LantavoJobItemSubsetsEventArgs> JobItemsDeleted;

        private void OnJobItemsDeleted(IEnumerable<LantavoJobItemSubset> jobItemSubsets)
        {
            LantavoNewToolsPortable.Raise(JobItemsDeleted, this, new LantavoJobItemSubsetsEventArgs(jobItemSubsets));
        }

        /// <summary>
        /// Occurs when the history queue has been initialized completely.
        /// </summary>
        public event EventHandler<EventArgs> HistoryQueueInitialized;

        private void OnHistoryQueueInitialized()
        {
            LantavoNewToolsPortable.Raise(HistoryQueueInitialized, this, new EventArgs());
        }

        /// <summary>
        /// Occurs when the pending jobs queue has been initialized completely.
        /// </summary>
        public event EventHandler<EventArgs> PendingQueueInitialized;

        private void OnPendingQueueInitialized()
        {
            LantavoNewToolsPortable.Raise(PendingQueueInitialized, this, new EventArgs());
        }

        /// <summary>
        /// Occurs when the stored jobs queue has been initialized completely.
        /// </summary>
        public event EventHandler<EventArgs> StoredQueueInitialized;

        private void OnStoredQueueInitialized()
        {
            LantavoNewToolsPortable.Raise(StoredQueueInitialized, this, new EventArgs());
        }

        /// <summary>
        /// Raised through OnQueryJobItemsDelete with a target ID, a job item ID and the new
        /// processing status.
        /// </summary>
        public event EventHandler<LantavoQueryJobItemsDeleteEventArgs> QueryJobItemsDelete;

        private void OnQueryJobItemsDelete(long targetId, Int64 jobItemId, LantavoProcessingStatuses newStatus)
        {
            LantavoNewToolsPortable.Raise(QueryJobItemsDelete, this, new LantavoQueryJobItemsDeleteEventArgs(
                targetId, jobItemId, newStatus));
        }

        #endregion Events

        #region Constructed Job
        /// <summary>
        /// Requests a new print job item structure to be created.
        /// </summary>
        /// <param name="customId">The client id used by the client ot match the job item result.</param>
        /// <param name="templateOptions">The options describing the job type and the template to be used.</param>
        [LantavoTraceEntryExit]
        public void ConstructNewJobItem(Guid customId, LantavoTemplateRequestOption templateOptions)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized,
                    this.GetType().FullName));
            }

            if (templateOptions == null)
            {
                throw new ArgumentNullException("templateOptions");
            }

            // The session is read on the calling thread, before the task starts. The closure
            // captures it for the callbacks.
            var sessionInfo = _sessionManager.GetCurrentSessionInfo();

            if (sessionInfo == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.ClassMemberNull,
                        this.GetType().FullName));
            }

            // The caller returns at once. The result, success or failure, reaches the client only
            // through a service callback keyed by customId.
            Task.Run(() =>
            {
                var jobItem = LantavoJobItemHelperStatic.CreateJobItemStructure();
                // Undefined creator types take the session's client type. A type that has none of
                // the client's flags is traced and overwritten. For example, a job marked for one
                // client type but sent by another ends up with the sender's type.
                if (jobItem.JobCreatorType == LantavoClientTypes.Undefined)
                {
                    jobItem.JobCreatorType = sessionInfo.ClientType;
                }
                else if (!jobItem.JobCreatorType.HasAny(sessionInfo.ClientType))
                {
                    LantavoTracer.TraceWarning("Client of type {0} has incorrectly submitted a job of type {1} ",
                        sessionInfo.ClientType, jobItem.JobCreatorType);
                    jobItem.JobCreatorType = sessionInfo.ClientType;
                }

                LantavoJobTemplate template;
                switch (templateOptions.RequestedTemplateType)
                {
                    // SelectedByServer and Default both use the default template for the requested
                    // job type.
                    case LantavoTemplateType.SelectedByServer:
                    case LantavoTemplateType.Default:
                        template = _templateManager.GetDefaultTemplate(templateOptions.JobType);
                        break;
                    case LantavoTemplateType.Specified:
                        // An unknown template ID falls back to the job type's default template.
                        template = _templateManager.GetTemplate(templateOptions.TemplateId);
                        if (template == null)
                        {
                            template = _templateManager.GetDefaultTemplate(templateOptions.JobType);
                        }
                        break;
                    case LantavoTemplateType.Last:
                        try
                        {
                            // An ArgumentException from the lookup is treated like "no last
                            // template", and the default template is used instead.
                            template = _templateManager.GetLastJobTemplate(sessionInfo.ClientId, templateOptions.JobType);
                        }
                        catch (ArgumentException)
                        {
                            template = null;
                        }
                        if (template == null)
                        {
                            template = _templateManager.GetDefaultTemplate(templateOptions.JobType);
                        }
                        break;
                    default:
                        // Any other request type leaves template null, which leads to the
                        // NoTemplateAvailableOrFound callback below.
                        template = null;
                        break;
                }

                if (template != null)
                {
                    LantavoJobItem templateJob = null;
                    // A working template replaces the chosen template, and its job item is sent
                    // back as templateJob. Otherwise templateJob stays null.
                    if (templateOptions.CreateWorkingTemplate)
                    {
                        template = _templateManager.ConstructWorkingTemplate(template.Id);
                        templateJob = template.JobItem;
                    }
                    // After the template values are copied, JobType is set from the request, so
                    // the requested type wins over the template's own type.
                    LantavoJobItemHelperStatic.FillJobItemFromJobTemplate(jobItem, template.JobItem);
                    jobItem.JobType = templateOptions.JobType;

                    // The client gets the new job item, the ID of the template actually used, and
                    // the working template job if one was made.
                    _callbackManager.Execute(sessionInfo.ClientId, service =>
                        service.ServiceCallbackHandleJobItemResult(LantavoJobItemResult.Succeeded, customId, jobItem, template.Id, templateJob));
                }
                else
                {
                    // On failure the client still receives customId, with no job item and
                    // Guid.Empty as the template ID.
                    _callbackManager.Execute(sessionInfo.ClientId, service =>
                        service.ServiceCallbackHandleJobItemResult(LantavoJobItemResult.NoTemplateAvailableOrFound, customId, null, Guid.Empty, null));

                    // The format arguments are customId, job type and template ID, used as {0},
                    // {1} and {2} in the message.
                    LantavoTracer.TraceError("No template available for the given job type '{1}' or the given template id '{2}' (customID '{0}').",
                        customId, templateOptions.JobType, templateOptions.TemplateId);
                }
             }).WaitNot("LantavoJobManager.ConstructNewJobItem");
        }

        #endregion
    }

}
