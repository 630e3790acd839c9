/*
 * Watches the host printer, its cartridges, feeders and counters, the pending job list and a
 * one-minute timer, turns newly appearing state changes into notification types, and emails every
 * active notification entry subscribed to that type. Event handlers compare each new printer state
 * with the last-seen value kept in a persisted data object, so a condition is reported once when
 * it appears, not on every update. DoNotify filters entries by type, maintenance threshold and
 * metered interval. PrepareAndSendNotification then builds placeholder expansion and optional
 * raw-log and tier CSV attachments in a fresh temp directory. DoSendNotification mails them on a
 * worker thread that also renders an optional PDF and deletes the files. Persisted data is loaded
 * before the host printer is registered and saved after sends and entry changes, and test sends
 * report their SMTP result back to the requesting client session.
 */
namespace De.Lantavo.Server.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Threading;
    using CsvHelper;
    using De.DorraRo;
    using De.DorraRo.Localization;
    using De.DorraRo.Model;
    using De.Lantavo.Printer;
    using Ninject;
    using PdfSharp.Pdf;

    /// <summary>
    /// Implements the notification manager
    /// </summary>
    public class LantavoNotificationManager : LantavoPresetManager<LantavoNotificationEntry>, ILantavoNotificationManager
    {
        /// <summary>
        /// File name for the persisted last-seen states and per-entry send data.
        /// SavePersistentSetting and LoadPersistentSetting both combine it with the server database
        /// directory, so they read and write the same file.
        /// </summary>
        public const string SENT_NOTIFICATIONS_FILE_NAME = "sent_notifications.xml";
        private readonly ILantavoTargetManager _targetManager;
        private readonly ILantavoJobManager _jobManager;
        private readonly ILantavoAccountingLogManager _accountingLogManager;
        private readonly ILantavoEmailSender _emailSender;
        private readonly ILantavoListEntryProvider<LantavoAccountingTierEntry> _accountingTierProvider;
        /// <summary>
        /// Built once by InitPlaceholderList in a fixed order and exposed through Placeholders. The
        /// counter dictionaries below hold the same objects, so visibility set through them shows
        /// up in this list.
        /// </summary>
        private readonly List<LantavoNotificationPlaceholder> _placeholders;
        /// <summary>
        /// Maps each capable counter flag to the placeholder for its value.
        /// UpdateCounterPlaceholders looks counters up here to show or hide them, and skips
        /// counters without an entry.
        /// </summary>
        private readonly Dictionary<LantavoOpenApiCapableCounter, LantavoNotificationPlaceholder> _placeholderForCounters = new Dictionary<LantavoOpenApiCapableCounter, LantavoNotificationPlaceholder>();
        /// <summary>
        /// Same lookup for the matching unit placeholders. Counters A through G each get one value
        /// and one unit placeholder in InitPlaceholderList.
        /// </summary>
        private readonly Dictionary<LantavoOpenApiCapableCounter, LantavoNotificationPlaceholder> _placeholderForCounterUnits = new Dictionary<LantavoOpenApiCapableCounter, LantavoNotificationPlaceholder>();
        /// <summary>
        /// Printer whose state objects this manager is subscribed to. Only RegisterHostPrinter
        /// replaces it, after unsubscribing from the previous one. Handlers reached only through
        /// its subscriptions read it without a null check.
        /// </summary>
        private LantavoInstalledPrinter _hostPrinter;
        /// <summary>
        /// Holds last-seen printer, cartridge, feeder and web-cleaner states plus per-entry send
        /// records. LoadPersistentSetting replaces the whole object, so code reads it through this
        /// field rather than keeping its own reference.
        /// </summary>
        private LantavoNotificationManagerPersistentData _persistentData;
        /// <summary>
        /// One-shot timer that is re-armed at the end of each callback. Metered checks therefore
        /// never overlap and run about one minute after the previous check finishes.
        /// </summary>
        private readonly Timer _meteredNotificationTimer;
        /// <summary>
        /// Delay before each metered check. It is used both at construction and when the callback
        /// re-arms the timer.
        /// </summary>
        private readonly TimeSpan _meteredNotificationTimerDueTime = new TimeSpan(0, 1, 0);
        /// <summary>
        /// A period of -1 ms is the infinite period for System.Threading.Timer and disables
        /// periodic firing. Repetition comes only from the Change call in
        /// MeteredNotification_TimerEvent.
        /// </summary>
        private readonly TimeSpan _meteredNotificationTimerPeriod = new TimeSpan(0, 0, 0, 0, -1);
        /// <summary>
        /// Entries whose PropertyChanged is already hooked. InitListEntries checks this list before
        /// subscribing, so repeated calls never add a second handler, and Dispose walks it to
        /// unhook them.
        /// </summary>
        private readonly List<LantavoNotificationEntry> _registeredNotification;
        /// <summary>
        /// Used only to look up a job owner's email address when an entry asks to include the job
        /// owner.
        /// </summary>
        private readonly ILantavoUserAccountingProvider _userAccountingProvider;

        /// <summary>
        /// Gets the placeholder list.
        /// </summary>
        public ReadOnlyCollection<LantavoNotificationPlaceholder> Placeholders
        {
            get
            {
                // The read lock covers only creating the wrapper. AsReadOnly returns a live view
                // over _placeholders, so callers see later changes and read them outside the lock.
                ReaderWriterLock.EnterReadLock();

                try
                {
                    return _placeholders.AsReadOnly();
                }
                finally
                {
                    ReaderWriterLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Instantiates the notification manager
        /// </summary>
        /// <param name="sessionManager">SessionManager instance</param>
        /// <param name="settingManager">SettingManager instance</param>
        /// <param name="targetManager">TargetManager instance</param>
        /// <param name="jobManager">JobManager instance</param>
        /// <param name="accountingLogManager">AccountingLogManager instance</param>
        /// <param name="userAccountingProvider">User accounting provider instance</param>
        /// <param name="accountingTierProvider">Accounting tier entry provider instance</param>
        /// <param name="emailSender">Email sender instance</param>
        [Inject, LantavoTraceEntryExit]
        public LantavoNotificationManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager, ILantavoTargetManager targetManager, ILantavoJobManager jobManager, ILantavoAccountingLogManager accountingLogManager, ILantavoUserAccountingProvider userAccountingProvider, ILantavoListEntryProvider<LantavoAccountingTierEntry> accountingTierProvider, ILantavoEmailSender emailSender)
            : base(LantavoChanges.NotificationConfigurationChanged, "notifications.xml", sessionManager, settingManager, false, null, true)
        {
            // Checked separately from the other dependencies, but the field is only assigned at
            // the end of the constructor.
            if (userAccountingProvider == null)
                throw new ArgumentNullException("userAccountingProvider");

            // Each dependency is validated and stored in one step. A null argument therefore
            // throws before any event subscription or timer is created.
            _targetManager = targetManager ?? throw new ArgumentNullException("targetManager");
            _jobManager = jobManager ?? throw new ArgumentNullException("jobManager");
            _accountingLogManager = accountingLogManager ?? throw new ArgumentNullException("accountingLogManager");
            _emailSender = emailSender ?? throw new ArgumentNullException("emailSender");
            _accountingTierProvider = accountingTierProvider ?? throw new ArgumentNullException("accountingTierProvider");
            _placeholders = new List<LantavoNotificationPlaceholder>();
            // Starts with empty defaults. LoadPersistentSetting may later replace the whole object
            // with the stored copy.
            _persistentData = new LantavoNotificationManagerPersistentData();

            // Subscribed in the constructor, before Initialize, so these handlers can run before
            // persisted data is loaded. Dispose removes both subscriptions.
            _targetManager.TargetChanged += TargetManager_TargetChanged;
            _jobManager.PendingJobsCollectionChanged += JobManager_PendingJobsCollectionChanged;
            // The timer starts immediately with a one-minute due time. Its callback sends nothing
            // until Initialized is true, but it still re-arms the timer.
            _meteredNotificationTimer = new Timer(MeteredNotification_TimerEvent, null, _meteredNotificationTimerDueTime, _meteredNotificationTimerPeriod);

            _registeredNotification = new List<LantavoNotificationEntry>();
            _userAccountingProvider = userAccountingProvider;
        }

        /// <summary>
        /// Handler target manager target changed events
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs e)
        {
            // Exceptions are traced here so a failing handler does not propagate into the target
            // manager while it raises the event.
            try
            {
                // Any of the three host-printer flags re-registers. RegisterHostPrinter returns at
                // once if the target manager still hands back the same instance, so changes on the
                // same object do not resubscribe.
                if (e.ChangeType.HasFlag(LantavoTargetChangeTypes.HostPrinter) ||
                    e.ChangeType.HasFlag(LantavoTargetChangeTypes.HostPrinterConnectionPropertyChange) ||
                    e.ChangeType.HasFlag(LantavoTargetChangeTypes.HostPrinterConnectionTypeChange))
                {
                    RegisterHostPrinter(_targetManager.HostPrinter);
                }

                // State changes of other targets are ignored. Only the registered host printer's
                // id triggers the error comparison.
                if (e.ChangeType.HasFlag(LantavoTargetChangeTypes.HostPrinterStateChange))
                {
                    if (_hostPrinter != null && e.TargetId == _hostPrinter.Id)
                        CheckPrinterStateErrorChanged();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Called when a feeder state property changed
        /// </summary>
        /// <param name="sender">Event source of type <see cref="LantavoFeederState"/></param>
        /// <param name="e">Event arguments</param>
        private void FeederState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only changes of the feeder's Errors property matter. Other property changes pass
                // without touching stored state.
                if (e.PropertyName == LantavoIdHelper.GetPropertyNameOrEmpty<LantavoFeederState>(x => x.Errors))
                {
                    // While the printer is offline nothing is compared or stored. A change that
                    // happens offline is later judged against the last online value.
                    if (_hostPrinter.PrinterStateInfo.BidiState.State == LantavoBidiState.Online)
                    {
                        // sender is the feeder's State object, so the feeder is found by reference
                        // identity rather than by index.
                        var feeder = _hostPrinter.PrinterStateInfo.Feeders.FirstOrDefault(x => ReferenceEquals(x.State, sender));
                        var index = feeder.Index;
                        var errors = feeder.State.Errors;
                        var lastError = LantavoFeederErrors.NONE;

                        // On first sight of an index, the current errors are stored but lastError
                        // stays NONE, so an EMPTY flag already present at that moment is reported
                        // once. ClearPersistentData seeds every index when a new printer id is
                        // registered.
                        if (!_persistentData.LastFeederErrors.Keys.Contains(index))
                        {
                            _persistentData.LastFeederErrors[index] = errors;
                        }
                        else
                        {
                            lastError = _persistentData.LastFeederErrors[index];
                        }

                        // Manual feed slots never produce FeederEmpty. Their errors are still
                        // recorded below, so the stored state stays current.
                        if (feeder.Type != LantavoFeederType.MANUAL_FEED_SLOT)
                        {
                            // Fires only when EMPTY is newly set. Example: stored NONE and now
                            // EMPTY sends FeederEmpty with the feeder index as value. Stored EMPTY
                            // and now EMPTY plus another flag sends nothing.
                            if (!lastError.HasFlag(LantavoFeederErrors.EMPTY) &&
                                errors.HasFlag(LantavoFeederErrors.EMPTY))
                            {
                                DoNotify(LantavoNotificationTypes.FeederEmpty, index);
                            }
                        }

                        // Stored after the check, so the next event compares against this update.
                        _persistentData.LastFeederErrors[index] = errors;
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Return relevant <see cref="LantavoColorantCartridge"/> when a state change event is fired otherwise null
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <returns>Relevant <see cref="LantavoColorantCartridge"/> when a state change event is fired otherwise null</returns>
        private LantavoColorantCartridge CartridgeSendingStateChange(object sender)
        {
            // Returns null while offline. Both toner branches then skip comparison and storage
            // entirely.
            if (_hostPrinter.PrinterStateInfo.BidiState.State == LantavoBidiState.Online)
            {
                // Matched by reference to each cartridge's State object. A sender not found among
                // the colorant cartridges also yields null.
                return _hostPrinter.PrinterStateInfo.ColorantCartridges.FirstOrDefault(x => ReferenceEquals(x.State, sender));
            }

            return null;
        }

        /// <summary>
        /// Called when a toner state property changed
        /// </summary>
        /// <param name="sender">Event source of type <see cref="LantavoTonerState"/></param>
        /// <param name="e">Event arguments</param>
        private void TonerState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Property names are compared as string literals here, unlike the other handlers.
                // A renamed property on the state type would no longer match either case.
                switch (e.PropertyName)
                {
                    case "Errors":
                        {
                            var cartridge = CartridgeSendingStateChange(sender);
                            if (cartridge != null)
                            {
                                var index = cartridge.Index;
                                var errors = cartridge.State.Errors;
                                var lastError = LantavoCartridgeErrors.NONE;

                                // Same first-sight rule as for feeders: a missing index is seeded
                                // with the current errors, while lastError stays NONE for this
                                // comparison.
                                if (!_persistentData.LastCartridgeErrors.Keys.Contains(index))
                                {
                                    _persistentData.LastCartridgeErrors[index] = errors;
                                }
                                else
                                {
                                    lastError = _persistentData.LastCartridgeErrors[index];
                                }

                                // Fires only when LOW newly appears. Example: stored NONE and new
                                // LOW sends TonerLow with the cartridge index. Stored LOW and new
                                // LOW sends nothing until LOW clears and returns.
                                if (!lastError.HasFlag(LantavoCartridgeErrors.LOW) &&
                                    errors.HasFlag(LantavoCartridgeErrors.LOW))
                                {
                                    DoNotify(LantavoNotificationTypes.TonerLow, index);
                                }

                                // Recorded whether or not a notification went out, so the next
                                // Errors event compares against this value.
                                _persistentData.LastCartridgeErrors[index] = errors;
                            }
                        }
                        break;
                    // Warnings are tracked in a separate dictionary from errors, so each flag set
                    // has its own edge detection per cartridge index.
                    case "Warnings":
                        {
                            var cartridge = CartridgeSendingStateChange(sender);
                            if (cartridge != null)
                            {
                                var index = cartridge.Index;
                                var warnings = cartridge.State.Warnings;
                                var lastWarning = LantavoCartridgeWarnings.NONE;

                                if (!_persistentData.LastCartridgeWarnings.Keys.Contains(index))
                                {
                                    _persistentData.LastCartridgeWarnings[index] = warnings;
                                }
                                else
                                {
                                    lastWarning = _persistentData.LastCartridgeWarnings[index];
                                }

                                // PREHEATING newly set sends TonerPreheating for that cartridge
                                // index. An already-present PREHEATING sends nothing.
                                if (!lastWarning.HasFlag(LantavoCartridgeWarnings.PREHEATING) &&
                                    warnings.HasFlag(LantavoCartridgeWarnings.PREHEATING))
                                {
                                    DoNotify(LantavoNotificationTypes.TonerPreheating, index);
                                }

                                _persistentData.LastCartridgeWarnings[index] = warnings;
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Called when a web cleaner state property changed
        /// </summary>
        /// <param name="sender">Event source of type <see cref="LantavoWebCleanerState"/></param>
        /// <param name="e">Event arguments</param>
        private void WebCleanerState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The name is taken from LantavoCartridgeState.Warnings, which must match the
                // property the web-cleaner state raises.
                if (e.PropertyName == LantavoIdHelper.GetPropertyNameOrEmpty<LantavoCartridgeState>(x => x.Warnings))
                {
                    // Offline updates are ignored, as in the other state handlers.
                    if (_hostPrinter.PrinterStateInfo.BidiState.State == LantavoBidiState.Online)
                    {
                        // Found by reference among the extra cartridges. The check below compares
                        // against one stored value, so all web cleaners share a single
                        // last-warning record.
                        var webCleaner = _hostPrinter.PrinterStateInfo.ExtraCartridges.FirstOrDefault(x => ReferenceEquals(x.State, sender));
                        var warnings = webCleaner.State.Warnings;
                        var lastWarnings = _persistentData.LastWebStateWarning;

                        if (!lastWarnings.HasFlag(LantavoCartridgeWarnings.PREHEATING) &&
                            warnings.HasFlag(LantavoCartridgeWarnings.PREHEATING))
                        {
                            // Sends value 0, because the single stored warning carries no
                            // cartridge index.
                            DoNotify(LantavoNotificationTypes.WebCleanerPreheating, 0);
                        }

                        _persistentData.LastWebStateWarning = warnings;
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Called when a printer state property changed
        /// </summary>
        /// <param name="sender">Event source of type <see cref="LantavoOpenApiCounters"/></param>
        /// <param name="e">Event arguments</param>
        [LantavoTraceEntryExit]
        private void PrinterStateCounter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Every TotalCounter change raises MaintenanceComplete. DoNotify then drops
                // entries whose threshold is not yet reached, so most counter changes send
                // nothing.
                if (e.PropertyName == LantavoIdHelper.GetPropertyNameOrEmpty<LantavoOpenApiCounters>(x => x.TotalCounter))
                {
                    DoNotify(LantavoNotificationTypes.MaintenanceComplete, 0);
                }
                else if (e.PropertyName == LantavoIdHelper.GetPropertyNameOrEmpty<LantavoOpenApiCounters>(x => x.SupportedCounters))
                {
                    // A change in SupportedCounters re-evaluates which counter placeholders are
                    // visible and broadcasts the change to clients.
                    UpdateCounterPlaceholders();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Timer callback for metered sending. It runs the metered check only once the manager is
        /// initialized, then re-arms the one-shot timer.
        /// </summary>
        [LantavoTraceEntryExit]
        private void MeteredNotification_TimerEvent(Object sender)
        {
            try
            {
                if (Initialized)
                    DoNotify(LantavoNotificationTypes.MeteredEmailSending, 0);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }

            // Outside the try, so the timer is re-armed even when DoNotify throws. Without this
            // call the metered check would run only once.
            _meteredNotificationTimer.Change(_meteredNotificationTimerDueTime, _meteredNotificationTimerPeriod);
        }

        /// <summary>
        /// Called when the pending jobs collection changed
        /// </summary>
        /// <param name="sender">Event source of type <see cref="LantavoPendingJobManager"/></param>
        /// <param name="e">Event arguments</param>
        private void JobManager_PendingJobsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Only Remove and Add are handled. Replace, Move and Reset raise no job
                // notifications.
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Remove:
                        {
                            if (e.OldItems != null)
                            {
                                foreach (var oldObject in e.OldItems)
                                {
                                    // Items that are not LantavoJobItemSubset become null, and
                                    // GetStatuses would then throw. The catch ends the rest of the
                                    // batch.
                                    var jobItem = oldObject as LantavoJobItemSubset;
                                    var statuses = jobItem.GetStatuses();
                                    // PARTIALLY_DONE and READY_FOR_PRINT are cleared first so they
                                    // do not spoil the exact FAILED comparison. Example: FAILED
                                    // plus PARTIALLY_DONE becomes FAILED and sends JobFailed.
                                    statuses = statuses & ~LantavoProcessingStatuses.PARTIALLY_DONE;
                                    statuses = statuses & ~LantavoProcessingStatuses.READY_FOR_PRINT;

                                    // Exact equality: FAILED combined with any other remaining
                                    // flag, such as FINISHED, does not send JobFailed.
                                    if (statuses == LantavoProcessingStatuses.FAILED)
                                    {
                                        DoNotify(LantavoNotificationTypes.JobFailed, jobItem.Id);
                                    }

                                    // Independent of the failure check, so FAILED plus FINISHED
                                    // sends only JobCompleted. The job id is passed as the
                                    // notification value.
                                    if (statuses.HasFlag(LantavoProcessingStatuses.FINISHED))
                                    {
                                        DoNotify(LantavoNotificationTypes.JobCompleted, jobItem.Id);
                                    }
                                }
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Add:
                        {
                            if (e.NewItems != null)
                            {
                                foreach (var newObject in e.NewItems)
                                {
                                    var jobItem = newObject as LantavoJobItemSubset;
                                    // Every added job sends JobCreated with its id. DoNotify then
                                    // loads the job subset by that id for the placeholders.
                                    DoNotify(LantavoNotificationTypes.JobCreated, jobItem.Id);
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Handles collection changed events.
        /// </summary>
        /// <param name="sender">Event source of type <see cref="List{T}"/> </param>
        /// <param name="eventArgs">Event arguments</param>
        private void This_EntriesChanged(object sender, EventArgs eventArgs)
        {
            try
            {
                // Re-running InitListEntries hooks entries added since the last run and creates
                // their send records. Entries already hooked are skipped.
                InitListEntries();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Called when a notification entry propery changed.
        /// </summary>
        /// <param name="sender">Event source of type <see cref="LantavoNotificationEntry"/></param>
        /// <param name="e">Event arguments</param>
        private void NotificationEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A sender that is not a LantavoNotificationEntry becomes null and makes
                // LastEmailSendData throw, which the catch traces.
                var notification = sender as LantavoNotificationEntry;

                if (e.PropertyName == LantavoIdHelper.GetPropertyNameOrEmpty<LantavoNotificationEntry>(x => x.MaintenanceThreshold))
                {
                    // Resetting the stored counter to 0 restarts the maintenance baseline.
                    // Example: with threshold 1000 and a current total of 50000, the next
                    // total-counter change sends MaintenanceComplete, and DoNotify then stores
                    // 50000 as the new baseline. The reset reaches disk with the next persistent
                    // save.
                    LastEmailSendData(notification).TotalCounter = 0;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Called when the host printer extra cartridge list changed
        /// </summary>
        /// <param name="sender">Event source of type <see cref="LantavoPrinterStateInfo"/></param>
        /// <param name="eventArgs">Event arguments</param>
        private void ExtraCartridges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            try
            {
                // Only additions are handled: new web cleaners get a warning subscription.
                // Removals and other actions are ignored here.
                switch (eventArgs.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        if (eventArgs.NewItems != null)
                        {
                            foreach (var newObject in eventArgs.NewItems)
                            {
                                var extraCartridge = newObject as LantavoExtraCartridge;
                                // Items that are not extra cartridges, and cartridges of other
                                // types, are skipped by the null and type check.
                                if (extraCartridge != null && extraCartridge.Type == LantavoExtraCartridgeType.WEB_CLEANER)
                                {
                                    extraCartridge.State.PropertyChanged += WebCleanerState_PropertyChanged;
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #region overrides

        /// <summary>
        /// See <see cref="LantavoManagerBase.Initialize"/>
        /// </summary>
        /// <param name="doCheckList">Value indicating whether to check the list <see cref="LantavoListManagerWithStorage{T, I}.Initialize"/></param>
        [LantavoTraceEntryExit]
        public override void Initialize(bool doCheckList)
        {
            // Base initialization runs first. The entries are then hooked and persisted, so
            // EntriesChanged handling starts only after the initial list exists.
            base.Initialize(doCheckList);
            EntriesChanged += This_EntriesChanged;
            InitListEntries();
        }

        /// <summary>
        /// See <see cref="LantavoListManager{T}.InitSystemList"/>
        /// </summary>
        [LantavoTraceEntryExit]
        protected override void InitSystemList()
        {
            // Order matters. Placeholders must exist before registration sets their visibility.
            // Persisted data must be loaded before RegisterHostPrinter, because
            // ClearPersistentData compares the printer id with the loaded HostPrinterId and seeds
            // states into the loaded object.
            InitPlaceholderList();
            LoadPersistentSetting();
            RegisterHostPrinter(_targetManager.HostPrinter);
        }
        #endregion
        
        /// <summary>
        /// Creates the default placeholders and adds them to <see cref="_placeholders"/>.
        /// </summary>
        private void InitPlaceholderList()
        {
            // Each placeholder gets a fixed Id. The order of Add calls below is the order
            // Placeholders returns.
            var placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.NotificationPlaceholder_EventMessage_Name,
                Description = DorraRoResource.NotificationPlaceholder_EventMessage_Description,
                LocalizationKey = "NotificationPlaceholder_EventMessage_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING,
                IsActive = true,
                IsVisible = true,
                Id = 0
            };

            // Every placeholder shares the manager's reader-writer lock, so its state is guarded
            // by the same lock as the list.
            placeholder.ReaderWriterLock = ReaderWriterLock;
            _placeholders.Add(placeholder);

            // In NotificationEvents, & binds tighter than |. It reads as all types without the
            // validation bits, plus MeteredEmailSending, so the metered type is included even if
            // the mask removed it.
            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_PrinterName_Name,
                Description = DorraRoResource.CommonPlaceholder_PrinterName_Description,
                LocalizationKey = "Placeholder_PrinterName_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = true,
                Id = 1
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_PrinterIp_Name,
                Description = DorraRoResource.CommonPlaceholder_PrinterIp_Description,
                LocalizationKey = "NotificationPlaceholder_PrinterIp_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = true,
                Id = 2
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_PrinterSerialNumber_Name,
                Description = DorraRoResource.CommonPlaceholder_PrinterSerialNumber_Description,
                LocalizationKey = "NotificationPlaceholder_PrinterSerialNumber_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = true,
                Id = 3
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.NotificationPlaceholder_DealerName_Name,
                Description = DorraRoResource.NotificationPlaceholder_DealerName_Description,
                LocalizationKey = "NotificationPlaceholder_DealerName_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = true,
                Id = 4
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.NotificationPlaceholder_DealerPhone_Name,
                Description = DorraRoResource.NotificationPlaceholder_DealerPhone_Description,
                LocalizationKey = "NotificationPlaceholder_DealerPhone_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = true,
                Id = 5
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_CounterA_Name,
                Description = DorraRoResource.CommonPlaceholder_CounterA_Description,
                LocalizationKey = "NotificationPlaceholder_PrintedArea_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = true,
                Id = 6
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            // Registered as the CounterA value placeholder so UpdateCounterPlaceholders can toggle
            // it. It starts visible.
            this._placeholderForCounters[LantavoOpenApiCapableCounter.CounterA] = placeholder;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_CounterAUnit_Name,
                Description = DorraRoResource.CommonPlaceholder_CounterAUnit_Description,
                LocalizationKey = "NotificationPlaceholder_PrintedAreaUnit_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = true,
                Id = 7
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            // Registered as the CounterA unit placeholder. It gets the same visibility as its
            // value placeholder.
            this._placeholderForCounterUnits[LantavoOpenApiCapableCounter.CounterA] = placeholder;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_CounterB_Name,
                Description = DorraRoResource.CommonPlaceholder_CounterB_Description,
                LocalizationKey = "NotificationPlaceholder_PrintedLength_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = true,
                Id = 8
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            this._placeholderForCounters[LantavoOpenApiCapableCounter.CounterB] = placeholder;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_CounterBUnit_Name,
                Description = DorraRoResource.CommonPlaceholder_CounterBUnit_Description,
                LocalizationKey = "NotificationPlaceholder_PrintedLengthUnit_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = true,
                Id = 9
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            this._placeholderForCounterUnits[LantavoOpenApiCapableCounter.CounterB] = placeholder;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_TotalRun_Name,
                Description = DorraRoResource.CommonPlaceholder_TotalRun_Description,
                LocalizationKey = "NotificationPlaceholder_TotalRun_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = true,
                Id = 10
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_DateTime_Name,
                Description = DorraRoResource.CommonPlaceholder_DateTime_Description,
                LocalizationKey = "NotificationPlaceholder_DateTime_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING,
                IsActive = true,
                IsVisible = true,
                Id = 11
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            _placeholders.Add(placeholder);

            // EVERYTHING & JobNotifications reduces to the job bits contained in EVERYTHING, so
            // the job ticket, user and tag placeholders apply only to job events.
            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_JobTicket_Name,
                Description = DorraRoResource.CommonPlaceholder_JobTicket_Description,
                LocalizationKey = "NotificationPlaceholder_HolderJobTicket_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & LantavoNotificationTypes.JobNotifications,
                IsActive = true,
                IsVisible = true,
                Id = 12
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_JobUser_Name,
                Description = DorraRoResource.CommonPlaceholder_JobUser_Description,
                LocalizationKey = "Placeholder_UserName_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & LantavoNotificationTypes.JobNotifications,
                IsActive = true,
                IsVisible = true,
                Id = 13
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_AccountingTagOne_Name,
                Description = DorraRoResource.CommonPlaceholder_AccountingTagOne_Description,
                LocalizationKey = "Placeholder_AccountingTagOne_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & LantavoNotificationTypes.JobNotifications,
                IsActive = true,
                IsVisible = true,
                Id = 14,
            };
            placeholder.ReaderWriterLock = ReaderWriterLock;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_AccountingTagTwo_Name,
                Description = DorraRoResource.CommonPlaceholder_AccountingTagTwo_Description,
                LocalizationKey = "Placeholder_AccountingTagTwo_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & LantavoNotificationTypes.JobNotifications,
                IsActive = true,
                IsVisible = true,
                Id = 15,
            };
            placeholder.ReaderWriterLock = ReaderWriterLock;
            _placeholders.Add(placeholder);

            // Volume placeholders are created inactive and hidden. UpdateCounterPlaceholders never
            // touches them, since they are in neither counter map.
            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.NotificationPlaceholder_VolumeCopy_Name,
                Description = DorraRoResource.NotificationPlaceholder_VolumeCopy_Description,
                LocalizationKey = "NotificationPlaceholder_VolumeCopy_Tooltip",
                NotificationEvents = LantavoNotificationTypes.MeteredEmailSending | LantavoNotificationTypes.MaintenanceComplete,
                IsActive = false,
                IsVisible = false,
                Id = 16
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.NotificationPlaceholder_VolumeNetworkPrinting_Name,
                Description = DorraRoResource.NotificationPlaceholder_VolumeNetworkPrinting_Description,
                LocalizationKey = "NotificationPlaceholder_VolumeNetworkPrinting_Tooltip",
                NotificationEvents = LantavoNotificationTypes.MeteredEmailSending | LantavoNotificationTypes.MaintenanceComplete,
                IsActive = false,
                IsVisible = false,
                Id = 17
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.NotificationPlaceholder_VolumeScanToFile_Name,
                Description = DorraRoResource.NotificationPlaceholder_VolumeScanToFile_Description,
                LocalizationKey = "NotificationPlaceholder_VolumeScanToFile_Tooltip",
                NotificationEvents = LantavoNotificationTypes.MeteredEmailSending | LantavoNotificationTypes.MaintenanceComplete,
                IsActive = false,
                IsVisible = false,
                Id = 18
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            this._placeholders.Add(placeholder);

            // Counters C through G start hidden. They become visible only when the printer lists
            // them in SupportedCounters.
            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_CounterC_Name,
                Description = DorraRoResource.CommonPlaceholder_CounterC_Description,
                LocalizationKey = "NotificationPlaceholder_CounterC_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = false,
                Id = 19
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            this._placeholderForCounters[LantavoOpenApiCapableCounter.CounterC] = placeholder;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_CounterCUnit_Name,
                Description = DorraRoResource.CommonPlaceholder_CounterCUnit_Description,
                LocalizationKey = "NotificationPlaceholder_CounterCUnit_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = false,
                Id = 20
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            this._placeholderForCounterUnits[LantavoOpenApiCapableCounter.CounterC] = placeholder;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_CounterD_Name,
                Description = DorraRoResource.CommonPlaceholder_CounterD_Description,
                LocalizationKey = "NotificationPlaceholder_CounterD_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = false,
                Id = 21
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            this._placeholderForCounters[LantavoOpenApiCapableCounter.CounterD] = placeholder;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_CounterDUnit_Name,
                Description = DorraRoResource.CommonPlaceholder_CounterDUnit_Description,
                LocalizationKey = "NotificationPlaceholder_CounterDUnit_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = false,
                Id = 22
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            this._placeholderForCounterUnits[LantavoOpenApiCapableCounter.CounterD] = placeholder;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_CounterE_Name,
                Description = DorraRoResource.CommonPlaceholder_CounterE_Description,
                LocalizationKey = "NotificationPlaceholder_CounterE_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = false,
                Id = 23
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            this._placeholderForCounters[LantavoOpenApiCapableCounter.CounterE] = placeholder;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_CounterEUnit_Name,
                Description = DorraRoResource.CommonPlaceholder_CounterEUnit_Description,
                LocalizationKey = "NotificationPlaceholder_CounterEUnit_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = false,
                Id = 24
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            this._placeholderForCounterUnits[LantavoOpenApiCapableCounter.CounterE] = placeholder;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_CounterF_Name,
                Description = DorraRoResource.CommonPlaceholder_CounterF_Description,
                LocalizationKey = "NotificationPlaceholder_CounterF_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = false,
                Id = 25
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            this._placeholderForCounters[LantavoOpenApiCapableCounter.CounterF] = placeholder;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_CounterFUnit_Name,
                Description = DorraRoResource.CommonPlaceholder_CounterFUnit_Description,
                LocalizationKey = "NotificationPlaceholder_CounterFUnit_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = false,
                Id = 26
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            this._placeholderForCounterUnits[LantavoOpenApiCapableCounter.CounterF] = placeholder;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_CounterG_Name,
                Description = DorraRoResource.CommonPlaceholder_CounterG_Description,
                LocalizationKey = "NotificationPlaceholder_CounterG_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = false,
                Id = 27
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            this._placeholderForCounters[LantavoOpenApiCapableCounter.CounterG] = placeholder;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.CommonPlaceholder_CounterGUnit_Name,
                Description = DorraRoResource.CommonPlaceholder_CounterGUnit_Description,
                LocalizationKey = "NotificationPlaceholder_CounterGUnit_Tooltip",
                NotificationEvents = LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation | LantavoNotificationTypes.MeteredEmailSending,
                IsActive = true,
                IsVisible = false,
                Id = 28
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            this._placeholderForCounterUnits[LantavoOpenApiCapableCounter.CounterG] = placeholder;
            _placeholders.Add(placeholder);

            // Scan and tier placeholders apply only to metered sending and maintenance events.
            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.NotificationPlaceholder_ScanLength_Name,
                Description = DorraRoResource.NotificationPlaceholder_ScanLength_Description,
                LocalizationKey = "NotificationPlaceholder_ScanLength_Tooltip",
                NotificationEvents = LantavoNotificationTypes.MeteredEmailSending | LantavoNotificationTypes.MaintenanceComplete,
                IsActive = true,
                IsVisible = true,
                Id = 30
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            _placeholders.Add(placeholder);

            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.NotificationPlaceholder_ScanCount_Name,
                Description = DorraRoResource.NotificationPlaceholder_ScanCount_Description,
                LocalizationKey = "NotificationPlaceholder_ScanCount_Tooltip",
                NotificationEvents = LantavoNotificationTypes.MeteredEmailSending | LantavoNotificationTypes.MaintenanceComplete,
                IsActive = true,
                IsVisible = true,
                Id = 31
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            _placeholders.Add(placeholder);

            // PrepareAndSendNotification looks for this placeholder's display name, wrapped in
            // braces, to decide whether tier data must be loaded.
            placeholder = new LantavoNotificationPlaceholder
            {
                DisplayName = DorraRoResource.NotificationPlaceholder_TierInfo_Name,
                Description = DorraRoResource.NotificationPlaceholder_TierInfo_Description,
                LocalizationKey = "NotificationPlaceholder_TierInfo_Tooltip",
                NotificationEvents = LantavoNotificationTypes.MeteredEmailSending | LantavoNotificationTypes.MaintenanceComplete,
                IsActive = true,
                IsVisible = true,
                Id = 32
            };

            placeholder.ReaderWriterLock = ReaderWriterLock;
            // Counter visibility is evaluated next. It changes nothing while no host printer with
            // OpenApi state is registered.
            _placeholders.Add(placeholder);

            // init counter related placeholders
            UpdateCounterPlaceholders();
        }

        /// <summary>
        /// Updates the visibility of the counter related placeholders according to the current state. 
        /// </summary>
        private void UpdateCounterPlaceholders()
        {
            // Without a host printer or its OpenApi state, visibility stays as it is and no change
            // is broadcast.
            if (_hostPrinter != null && _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi != null)
            {
                var counter = _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Counter;

                // Each enum value is checked against both maps, so a counter's value and unit
                // placeholders always get the same visibility.
                foreach (LantavoOpenApiCapableCounter capCounter in Enum.GetValues(typeof(LantavoOpenApiCapableCounter)))
                {
                    LantavoNotificationPlaceholder placeholder = null;

                    if (this._placeholderForCounterUnits.TryGetValue(capCounter, out placeholder))
                    {
                        placeholder.IsVisible = counter.SupportedCounters.HasFlag(capCounter);
                    }

                    if (this._placeholderForCounters.TryGetValue(capCounter, out placeholder))
                    {
                        placeholder.IsVisible = counter.SupportedCounters.HasFlag(capCounter);
                    }
                }

                // Clients are told to refresh placeholders after every evaluation, whether or not
                // any visibility changed.
                SessionManager.AddChangeInfoToAllClients(LantavoChanges.NotificationPlaceholdersChanged);
            }
        }

        /// <summary>
        /// Sends notification event regarding the printer state error flag.
        /// </summary>
        [LantavoTraceEntryExit]
        private void CheckPrinterStateErrorChanged()
        {
            // Offline states are neither compared nor stored, so errors that appear and clear
            // while offline are never reported.
            if (_hostPrinter.PrinterStateInfo.BidiState.State == LantavoBidiState.Online)
            {
                var printerError = _hostPrinter.PrinterStateInfo.State.Errors;
                var printerLastError = _persistentData.LastPrinterStateError;

                // Nothing happens when the error flags are unchanged. The new value is stored
                // before any notification is sent.
                if (printerLastError != printerError)
                {
                    var debugInfo = string.Empty;
                    _persistentData.LastPrinterStateError = printerError;
                    debugInfo += string.Format(CultureInfo.InvariantCulture, "Printer state error changed from {0} to {1}", printerLastError, printerError) + Environment.NewLine;

                    // SERVICECALL newly set sends ServiceCallRequired with value 0.
                    if (!printerLastError.HasFlag(LantavoPrinterErrors.SERVICECALL) &&
                        printerError.HasFlag(LantavoPrinterErrors.SERVICECALL))
                    {
                        DoNotify(LantavoNotificationTypes.ServiceCallRequired, 0);
                    }

                    // This error flag newly set sends ChangedOutputTray with value 0.
                    if (!printerLastError.HasFlag(LantavoPrinterErrors.DEVICE_DRIVER_COMMUNICATION_ERROR_OR_INTERNAL_ERROR_B) &&
                        printerError.HasFlag(LantavoPrinterErrors.DEVICE_DRIVER_COMMUNICATION_ERROR_OR_INTERNAL_ERROR_B))
                    {
                        DoNotify(LantavoNotificationTypes.ChangedOutputTray, 0);
                    }

                    // Keeps only flags that are newly set and not among the four excluded ones.
                    // Example: last SERVICECALL, new SERVICECALL plus one other flag leaves that
                    // other flag and sends GeneralErrorNotification. New SERVICECALL alone leaves
                    // NONE.
                    var remainingErrors = printerError;
                    remainingErrors = remainingErrors &
                                      ~LantavoPrinterErrors.SERVICECALL &
                                      ~LantavoPrinterErrors.DEVICE_DRIVER_COMMUNICATION_ERROR_OR_INTERNAL_ERROR_B &
                                      ~LantavoPrinterErrors.RENEW_PM_SP_DEVICE_DRIVER_COMMUNICATION_ERROR_OR_INTERNAL_ERROR_A &
                                      ~LantavoPrinterErrors.RENEW_PM_SP_ON_OFF_DEVICE_DRIVER_COMMUNICATION_ERROR_OR_INTERNAL_ERROR_A &
                                      ~printerLastError;

                    // Errors that clear never notify. The debug text is traced only on this
                    // general path.
                    if (remainingErrors != LantavoPrinterErrors.NONE)
                    {
                        debugInfo += string.Format(CultureInfo.InvariantCulture, "General error notification: {0}", remainingErrors) + Environment.NewLine;

                        // OpenApi status codes are added to the trace when available. The
                        // notification is sent either way.
                        if (_hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi != null)
                        {
                            debugInfo += string.Format(CultureInfo.InvariantCulture, "General error notification: Code_error {0}; Door_open {1}; Paper jam {2}, Status {3}", 
                                _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.CodeError, _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.CodeDoorOpen,
                                _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.CodePaperJam, _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.Status) + Environment.NewLine;
                        }

                        LantavoTracer.TraceDebug(debugInfo);
                        DoNotify(LantavoNotificationTypes.GeneralErrorNotification, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the list entries.
        /// </summary>
        private void InitListEntries()
        {
            // Each preset gets a send record with counter 0 and the current time, so its metered
            // interval starts counting from its first appearance here.
            foreach (var entry in this.Presets)
            {
                LastEmailSendData(entry);

                if (!_registeredNotification.Contains(entry))
                {
                    entry.PropertyChanged += NotificationEntry_PropertyChanged;
                    _registeredNotification.Add(entry);
                }
            }

            // Saved even when no new entry was hooked, so send records created above reach disk.
            SavePersistentSetting();
        }

        /// <summary>
        /// Registers and unregsisters from notification events for the host printer.
        /// </summary>
        /// <param name="printer">Host printer</param>
        [LantavoTraceEntryExit]
        private void RegisterHostPrinter(LantavoInstalledPrinter printer)
        {
            // For the same instance, nothing is unsubscribed, resubscribed or cleared.
            if (_hostPrinter != printer)
            {
                // This unsubscribe block mirrors the subscribe block below. Any new subscription
                // must be added to both, or the old printer keeps calling these handlers.
                if (_hostPrinter != null)
                {
                    if (_hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi != null)
                    {
                        _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Counter.PropertyChanged -= PrinterStateCounter_PropertyChanged;
                    }

                    foreach (var toner in _hostPrinter.PrinterStateInfo.ColorantCartridges)
                    {
                        toner.State.PropertyChanged -= TonerState_PropertyChanged;
                    }

                    _hostPrinter.PrinterStateInfo.ExtraCartridges.CollectionChanged -= ExtraCartridges_CollectionChanged;

                    // Web cleaners are found by type, because only they had the warning handler
                    // attached.
                    foreach (var webCleaner in _hostPrinter.PrinterStateInfo.ExtraCartridges.Where(x => x.Type == LantavoExtraCartridgeType.WEB_CLEANER))
                    {
                        webCleaner.State.PropertyChanged -= WebCleanerState_PropertyChanged;
                    }

                    foreach(var feeder in _hostPrinter.PrinterStateInfo.Feeders)
                    {
                        feeder.State.PropertyChanged -= FeederState_PropertyChanged;
                    }
                }

                // Assigned between unsubscription and subscription, so handlers reading
                // _hostPrinter see the new printer once its events are hooked.
                _hostPrinter = printer;

                if (_hostPrinter != null)
                {
                    if (_hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi != null)
                    {
                        _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Counter.PropertyChanged += PrinterStateCounter_PropertyChanged;
                    }

                    // Only cartridges and feeders present at registration are hooked. Of the state
                    // collections, only extra cartridges are watched for later additions.
                    foreach (var toner in _hostPrinter.PrinterStateInfo.ColorantCartridges)
                    {
                        toner.State.PropertyChanged += TonerState_PropertyChanged;
                    }

                    foreach(var feeder in _hostPrinter.PrinterStateInfo.Feeders)
                    {
                        feeder.State.PropertyChanged += FeederState_PropertyChanged;
                    }

                    _hostPrinter.PrinterStateInfo.ExtraCartridges.CollectionChanged += ExtraCartridges_CollectionChanged;

                    foreach (var webCleaner in _hostPrinter.PrinterStateInfo.ExtraCartridges.Where(x => x.Type == LantavoExtraCartridgeType.WEB_CLEANER))
                    {
                        webCleaner.State.PropertyChanged += WebCleanerState_PropertyChanged;
                    }

                    // Counter placeholder visibility now follows the new printer's supported
                    // counters.
                    UpdateCounterPlaceholders();
                }

                // Also runs when printer is null. ClearPersistentData then leaves the stored
                // states untouched.
                ClearPersistentData(printer);
            }
        }

        /// <summary>
        /// Clears persistent data if the current printer is not the one from last session.
        /// </summary>
        /// <param name="printer">Host printer for current session</param>
        private void ClearPersistentData(LantavoInstalledPrinter printer)
        {
            // Only a different printer id resets stored states. The same printer keeps the loaded
            // values, so changes made between sessions are still detected when the next event
            // arrives.
            if (printer != null && printer.Id != _persistentData.HostPrinterId)
            {
                _persistentData.LastCartridgeErrors.Clear();
                _persistentData.LastCartridgeWarnings.Clear();
                _persistentData.LastFeederErrors.Clear();
                // Seeding with current states means conditions already present on a newly seen
                // printer count as known and do not notify at once.
                _persistentData.LastPrinterStateError = _hostPrinter.PrinterStateInfo.State.Errors;

                foreach (var cartridge in _hostPrinter.PrinterStateInfo.ColorantCartridges)
                {
                    _persistentData.LastCartridgeErrors[cartridge.Index] = cartridge.State.Errors;
                    _persistentData.LastCartridgeWarnings[cartridge.Index] = cartridge.State.Warnings;
                }

                foreach (var feeder in _hostPrinter.PrinterStateInfo.Feeders)
                {
                    _persistentData.LastFeederErrors[feeder.Index] = feeder.State.Errors;
                }

                // Only the first web cleaner's warnings are seeded, matching the single stored
                // web-cleaner value.
                var webCleaner = _hostPrinter.PrinterStateInfo.ExtraCartridges.FirstOrDefault(x => x.Type == LantavoExtraCartridgeType.WEB_CLEANER);

                if (webCleaner != null)
                {
                    _persistentData.LastWebStateWarning = webCleaner.State.Warnings;
                }
            }
        }

        /// <summary>
        /// Checks the notification list and triggers email sending/sending of attachments.
        /// </summary>
        /// <param name="notificationType"><see cref="LantavoNotificationTypes"/></param>
        /// <param name="value">Notification value</param>
        [LantavoTraceEntryExit]
        private void DoNotify(LantavoNotificationTypes notificationType, long value)
        {
            // An entry is selected when any bit of its Notifications overlaps the type.
            // ActiveListEntries decides which entries are active.
            var toDo = ActiveListEntries.Where(x => (x.Notifications & notificationType) != 0).ToList();
            // Read once, so the threshold check and the stored baseline use the same value.
            var currentTotalCounter = GetCurrentTotalCounter();

            if (notificationType.HasFlag(LantavoNotificationTypes.MaintenanceComplete))
            {
                // Drops entries whose threshold is not yet reached. Example: threshold 1000 and
                // stored total 5000. A current total of 5800 gives 6000 > 5800, so the entry is
                // dropped; a current total of 6000 keeps it.
                toDo.RemoveAll(x => x.MaintenanceThreshold + LastEmailSendData(x).TotalCounter > currentTotalCounter);
            }

            if (notificationType.HasFlag(LantavoNotificationTypes.MeteredEmailSending))
            {
                // Drops entries whose next metered time, computed from the last sending date, is
                // still in the future. For entries never seen, LastEmailSendData creates a record
                // stamped with the current time.
                toDo.RemoveAll(x => DateTime.Now.CompareTo(x.NextMeteredEmailSendingTime(LastEmailSendData(x).SendingDate)) < 0);

                // Metered sends need an online host printer. Returning here leaves sending dates
                // unchanged, so the next timer run tries again.
                if (_hostPrinter == null || _hostPrinter.PrinterStateInfo.BidiState.State != LantavoBidiState.Online)
                {
                    return;
                }
            }

            if (toDo.Any())
            {
                LantavoJobItemSubset jobItemSubset = null;

                // HasFlag is true when every bit of notificationType lies within JobNotifications.
                // Only then is value treated as a job id and the job subset loaded.
                if (LantavoNotificationTypes.JobNotifications.HasFlag(notificationType))
                {
                    jobItemSubset = _jobManager.GetJobItemSubset(value);
                }

                foreach (var entry in toDo)
                {
                    // Sending happens on worker threads started by DoSendNotification, so the
                    // records below are updated before the emails actually go out.
                    PrepareAndSendNotification(entry, null, value, jobItemSubset);

                    // Uses the entry's own flags, not notificationType. An entry subscribed to
                    // MaintenanceComplete has its counter baseline moved by any notification it
                    // receives.
                    if (entry.Notifications.HasFlag(LantavoNotificationTypes.MaintenanceComplete))
                    {
                        LastEmailSendData(entry).TotalCounter = currentTotalCounter;
                    }

                    // Likewise, any notification sent to an entry with MeteredEmailSending
                    // restarts its metered interval.
                    if (entry.Notifications.HasFlag(LantavoNotificationTypes.MeteredEmailSending))
                    {
                        LastEmailSendData(entry).SendingDate = DateTime.Now;
                    }
                }

                // Saved only when at least one entry was selected.
                SavePersistentSetting();
            }
        }

        /// <summary>
        /// Gets the current meter total value.
        /// </summary>
        /// <returns>The current meter total value.</returns>
        private long GetCurrentTotalCounter()
        {
            // Returns 0 when there is no host printer or no OpenApi state; otherwise the printer's
            // total counter, cast to long.
            var currentTotal = 0L;

            if (_hostPrinter != null)
            {
                if (_hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi != null)
                {
                    currentTotal = (long)_hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Counter.TotalCounter;
                }
            }

            return currentTotal;
        }

        /// <summary>
        /// Gets all specified attachments for notifications configured for metered email sending.
        /// </summary>
        /// <param name="basePath">Path containing attachment data</param>
        /// <param name="notification">notification</param>
        /// <param name="creationDate">Server-local date and time</param>
        /// <returns>all attachments for the given notification</returns>
        private IEnumerable<string> GetAttachmentsForNotification(string basePath, LantavoNotificationEntry notification, DateTime creationDate)
        {
            var attachments = new List<string>();
            var rawLogArchive = string.Empty;
            var destPath = string.Empty;
            // Raw attachments are added only for metered entries with AttachRawInfo. Otherwise the
            // result is empty.
            var useAttachment = notification.AttachRawInfo && notification.Notifications.HasFlag(LantavoNotificationTypes.MeteredEmailSending);

            if (useAttachment)
            {
                // DateTime.MinValue requests the archive from the earliest possible date.
                rawLogArchive = _accountingLogManager.RetrieveRawLogFileArchive(DateTime.MinValue);
                destPath = Path.Combine(basePath, _accountingLogManager.AccountingArchiveName(creationDate));

                try
                {
                    // The target is deleted first because File.Move throws when the destination
                    // exists. If the move fails with an IOException, the archive is attached under
                    // its original path.
                    File.Delete(destPath);
                    File.Move(rawLogArchive, destPath);
                }
                catch (IOException ex)
                {
                    LantavoTracer.TraceError("Problem renaming {0} to {1}: {2}", rawLogArchive, destPath, ex.Message);
                    destPath = rawLogArchive;
                }

                attachments.Add(destPath);
            }

            return attachments;
        }

        /// <summary>
        /// Saves <see cref="LantavoNotificationManagerPersistentData"/> to disk.
        /// </summary>
        private void SavePersistentSetting()
        {
            // Only SerializationException is caught. Other errors reach the caller, which in the
            // event handlers is their own catch.
            var path = Path.Combine(SettingManager.ServerSetting.DatabaseDirectory, SENT_NOTIFICATIONS_FILE_NAME);

            try
            {
                LantavoXmlManager.SerializeInto<LantavoNotificationManagerPersistentData>(path, _persistentData);
            }
            catch (SerializationException e)
            {
                LantavoTracer.TraceException(e);
            }
        }

        /// <summary>
        /// Loads <see cref="LantavoNotificationManagerPersistentData"/> from disk.
        /// </summary>
        private void LoadPersistentSetting()
        {
            var path = Path.Combine(SettingManager.ServerSetting.DatabaseDirectory, SENT_NOTIFICATIONS_FILE_NAME);

            // A missing file keeps the defaults from the constructor. A file that fails to
            // deserialize is traced and replaced by fresh defaults.
            if (File.Exists(path))
            {
                try
                {
                    LantavoTracer.TraceInfo("Using settings path " + path);
                    _persistentData = LantavoXmlManager.DeserializeFrom<LantavoNotificationManagerPersistentData>(path);
                }
                catch (SerializationException e)
                {
                    LantavoTracer.TraceException(e);
                    _persistentData = new LantavoNotificationManagerPersistentData();
                }
            }
        }

        /// <summary>
        /// Gets the statistics for the metered email sending.
        /// </summary>
        /// <param name="notification"><see cref="LantavoNotificationEntry"/></param>
        /// <returns>The statistics for the metered email sending.</returns>
        private LantavoLastNotificationSendData LastEmailSendData(LantavoNotificationEntry notification)
        {
            LantavoLastNotificationSendData result;

            // Records are keyed by entry id and created on first access. The stored object itself
            // is returned, so callers update the persisted record directly.
            if (!_persistentData.LastSendingData.TryGetValue(notification.Id, out result))
            {
                result = new LantavoLastNotificationSendData { TotalCounter = 0, SendingDate = DateTime.Now };
                _persistentData.LastSendingData[notification.Id] = result;
            }

            return result;
        }

        /// <summary>
        /// Actually responsible for sending the email(s).
        /// </summary>
        /// <param name="notification">Notification entry</param>
        /// <param name="expander">Placeholder expander to be used</param>
        /// <param name="additionalRecipient">Additional recipient</param>
        /// <param name="attachmentPaths">Attachment paths</param>
        /// <param name="deleteAttachments">Value indicating whether to delete attachments</param>
        /// <param name="reportSmtpState">Action to be invoked with the SMTP result</param>
        /// <param name="pdfFileName">Path + file name of the PDF</param>
        private void DoSendNotification(LantavoNotificationEntry notification, LantavoNotificationPlaceholderExpander expander, string additionalRecipient, IEnumerable<string> attachmentPaths, bool deleteAttachments, Action<int> reportSmtpState, string pdfFileName, string attachmentBasePath)
        {
            // When the SMTP settings are not valid, or there is no recipient, no thread starts and
            // reportSmtpState is not called.
            if (SettingManager.ServerSetting.SystemSetting.SmtpSetting.Valid())
            {
                // Null or whitespace text and subject become empty strings before placeholder
                // expansion.
                var expandedText = !String.IsNullOrWhiteSpace(notification.Text) ? notification.Text : string.Empty;
                var subject = !String.IsNullOrWhiteSpace(notification.Subject) ? notification.Subject : string.Empty;
                // Copied so the worker thread can append the PDF path without changing the
                // caller's list.
                List<string> localAttachmentPath = new List<string>(attachmentPaths);
                // Empty recipient strings are dropped. The job owner's address, if any, is
                // appended afterwards.
                List<string> recipients = new List<string>(notification.Recipients.Where(x => !String.IsNullOrEmpty(x)));
                var dateTimeNow = DateTime.Now;

                expandedText = expander.ExpandText(expandedText);
                subject = expander.ExpandText(subject);

                if (!String.IsNullOrEmpty(additionalRecipient))
                {
                    recipients.Add(additionalRecipient);
                }

                if (recipients.Any())
                {
                    // The send runs on its own named thread. The caller returns immediately and
                    // learns the result only through reportSmtpState.
                    new Thread(() =>
                    {
                        int smtpResult = 0;

                        try
                        {
                            // A PDF is rendered only when a file name is passed.
                            // PrepareAndSendNotification passes one only for metered entries with
                            // AttachRawInfo.
                            if (!String.IsNullOrWhiteSpace(pdfFileName))
                            {
                                PdfDocument pdfDocument = null;

                                try
                                {
                                    // The PDF is written into the attachment directory as the
                                    // given file name plus .pdf.
                                    var destPath = Path.Combine(attachmentBasePath, pdfFileName + ".pdf");
                                    pdfDocument = new PdfDocument();
                                    string fontName = SettingManager.ServerSetting.PdfFontName;

                                    // Without a configured font, one is chosen from the first two
                                    // letters of the default client language. A language string
                                    // shorter than two characters makes Substring throw, and the
                                    // catch below skips the PDF.
                                    if (String.IsNullOrWhiteSpace(fontName))
                                    {
                                        switch (this.SettingManager.ServerSetting.SystemSetting.TouchClientSetting.DefaultLanguage.Substring(0, 2))
                                        {
                                            case "zh":
                                            case "ja":
                                                fontName = "Microsoft YaHei";
                                                break;

                                            case "ko":
                                                fontName = "Malgun Gothic";
                                                break;

                                            default:
                                                fontName = "Arial";
                                                break;
                                        }
                                    }

                                    // The title is the subject up to its first colon, followed by
                                    // the entry's display name.
                                    var docTitle = GetTitleFromSubject(subject, notification);
                                    pdfDocument.ApplyDocumentSettings("DORRELOR", docTitle, subject, null, dateTimeNow, "DORRELOR System K");
                                    pdfDocument.CreatePage(docTitle, expandedText, this.SettingManager.ServerSetting.SystemSetting.DealerInfoSetting.DealerLogoData, fontName, false);

                                    pdfDocument.Save(destPath);
                                    LantavoTracer.TraceInfo("Created PDF \"{0}\" using font \"{1}\".", pdfFileName, fontName);
                                    localAttachmentPath.Add(destPath);
                                }
                                catch (Exception ex)
                                {
                                    // A PDF failure is traced but does not stop the email, which
                                    // is then sent without the PDF.
                                    LantavoTracer.TraceException(ex);
                                }
                                finally
                                {
                                    if (pdfDocument != null)
                                    {
                                        pdfDocument.Dispose();
                                    }
                                }
                            }

                            // The result code is kept for logging and the callback. Any exception
                            // during sending maps it to -1.
                            smtpResult = _emailSender.DoSendEmail(recipients, subject, expandedText, localAttachmentPath, SettingManager.ServerSetting.SystemSetting.SmtpSetting);
                        }
                        catch (Exception ex)
                        {
                            LantavoTracer.TraceException(ex);
                            smtpResult = -1;
                        }
                        finally
                        {
                            List<string> tmp = new List<string>();

                            // With deleteAttachments, every attachment, including the PDF and the
                            // moved log archive, is deleted and then the whole directory
                            // recursively. Otherwise only pdfFileName is passed to File.Delete.
                            if (deleteAttachments)
                            {
                                tmp.AddRange(localAttachmentPath);
                            }
                            else
                            {
                                tmp.Add(pdfFileName);
                            }

                            // Each deletion is tried separately, so one IOException does not stop
                            // the remaining files from being deleted.
                            foreach (var toDelete in tmp)
                            {
                                try
                                {
                                    File.Delete(toDelete);
                                }
                                catch (IOException ex)
                                {
                                    LantavoTracer.TraceExceptionMessageAndType(ex, "path = {0}", toDelete);
                                }
                            }

                            if (deleteAttachments)
                            {
                                try
                                {
                                    Directory.Delete(attachmentBasePath, true);
                                }
                                catch (IOException ex)
                                {
                                    LantavoTracer.TraceExceptionMessageAndType(ex, "path = {0}", attachmentBasePath);
                                }
                            }
                        }

                        // The trace lists the entry's configured recipients, not the final list
                        // that includes the job owner.
                        if (smtpResult == LantavoEmailSender.SmtpResultSuccess)
                        {
                            LantavoTracer.TraceInfo("Notification email sent to {0}.", String.Join(", ", notification.Recipients));
                        }
                        else
                        {
                            LantavoTracer.TraceError("Notification email sending to {0} failed with state {1}", String.Join(", ", notification.Recipients), smtpResult);
                        }

                        // reportSmtpState runs on this worker thread after cleanup, not on the
                        // caller's thread.
                        if (reportSmtpState != null)
                        {
                            reportSmtpState.Invoke(smtpResult);
                        }

                    }) { Name = nameof(LantavoNotificationManager) }.Start();
                }
                else
                {
                    LantavoTracer.TraceInfo("Notification email failed because no recipient was set.");
                }
            }
            else
            {
                LantavoTracer.TraceInfo("Notification email failed because SMTP settings incomplete.");
            }
        }

        /// <summary>
        /// Creates a CSV file containing accounting tier information.
        /// The tiers are written in rows, the accounting of each selected tier is a column below.
        /// The tiers are sorted ascendingly for each accounting entry.
        /// Date and accounting are sorted descendingly by date, newest first.
        /// </summary>
        /// <param name="path">Destination path</param>
        /// <param name="tieredAccountingInfo">Accounting tier information</param>
        /// <returns>Destination path and file name</returns>
        private string CreateAccountingTierCsv(string path, IEnumerable<LantavoAccountingTierInfo> tieredAccountingInfo)
        {
            string result = String.Empty;

            // Null or empty input returns an empty string without creating a file.
            if (tieredAccountingInfo != null && tieredAccountingInfo.Any())
            {
                // Units default to the culture's fallback system. With a host printer, the first
                // system whose IsImperial is the opposite of the printer's IsMetric is used
                // instead.
                LantavoUnitsInfo units = LantavoConversion.GetFallbackSystem(SettingManager.CurrentCulture);

                if (_hostPrinter != null)
                {
                    units = LantavoConversion.AvailableSystems.FirstOrDefault(x => x.IsImperial == !_hostPrinter.IsMetric);
                }

                try
                {
                    result = Path.Combine(path, "accountingtiers.csv");
                    // Any older file is deleted first, and the writer below creates it anew as
                    // UTF-8.
                    File.Delete(result);

                    using (StreamWriter writer = new StreamWriter(result, false, Encoding.UTF8))
                    {
                        using (var csv = new CsvWriter(writer))
                        {
                            // group by tier id
                            var orderedResults = tieredAccountingInfo.GroupBy(x => x.TierEntry.Id);

                            // write header (tier, year)
                            csv.WriteField("Tier");

                            // Header columns come from the first tier group only, newest month
                            // first. Every group is therefore expected to carry the same start
                            // dates in the same order.
                            foreach (var year in orderedResults.First().OrderByDescending(x => x.StartDate))
                            {
                                csv.WriteField(year.StartDate.ToString("yyyy-MM", CultureInfo.InvariantCulture));
                            }

                            csv.NextRecord();

                            // write tier name and tier values                           
                            foreach (var result1 in orderedResults)
                            {
                                // Each row starts with the tier display name, then one area value
                                // per start date, newest first, formatted with the current
                                // culture.
                                csv.WriteField(result1.First().TierEntry.DisplayName);

                                foreach (var fifa in result1.OrderByDescending(x => x.StartDate))
                                {
                                    var area = units.Area.FromStandardRounded(fifa.Area * 1000.0 * 1000.0).ToString(this.SettingManager.CurrentCulture);
                                    csv.WriteField(area);
                                }

                                csv.NextRecord();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure is traced and returns an empty string, which
                    // PrepareAndSendNotification reports as a warning.
                    LantavoTracer.TraceException(e);
                    result = String.Empty;
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a meter report file name for metered email sendings.
        /// </summary>
        /// <param name="notificationEntry">Notification entry</param>
        /// <param name="creationDate">Report creation date</param>
        /// <returns>Created file name without extension</returns>
        private static string MeterReportFileNameWithoutExtension(LantavoNotificationEntry notificationEntry, DateTime creationDate)
        {
            string result;

            // Only metered entries get a report name. The empty name for other entries also means
            // no PDF is rendered for them.
            if (notificationEntry.Notifications.HasFlag(LantavoNotificationTypes.MeteredEmailSending))
            {
                // Example: an interval that formats as X gives "X Meter Report" followed directly
                // by the eight-digit year, month and day of the creation date.
                result = string.Format(CultureInfo.InvariantCulture, "{0} Meter Report{1:yyyyMMdd}", notificationEntry.EmailSendingInterval, creationDate);
            }
            else
            {
                result = string.Empty;
            }

            // Characters invalid in file names, for example from the interval text, are replaced
            // by underscores.
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                result = result.Replace(c, '_');
            }

            return result;
        }

        /// <summary>
        /// Gets PDF title from email subject.
        /// </summary>
        /// <param name="subject">Email subject</param>
        /// <returns>PDF title</returns>
        private static string GetTitleFromSubject(string subject, LantavoNotificationEntry notification)
        {
            string name;

            if (!String.IsNullOrWhiteSpace(subject))
            {
                // Invariant-culture search for the first colon only. Example: subject "Toner low:
                // tray 2" with display name "Office" gives "Toner low - Office".
                var colonIndex = subject.IndexOf(":", StringComparison.InvariantCulture);

                name = colonIndex != -1 ? subject.Substring(0, colonIndex) : subject;
            }
            else
            {
                name = string.Empty;
            }

            // An empty subject with a display name gives a title starting with " - ". A null entry
            // leaves the subject part alone.
            if (!string.IsNullOrEmpty(notification?.DisplayName))
            {
                name = name + " - " + notification.DisplayName;
            }

            return name;
        }

        /// <summary>
        /// Responsible for the preparation of email bodies and attachments and sends the email via <see cref="DoSendNotification"/>
        /// </summary>
        /// <param name="notificationEntry">Notification entry</param>
        /// <param name="resultCallback">Action to be executed with the SMTP result</param>
        /// <param name="value">Value at the time of the notification event.</param>
        /// <param name="jobItemSubset">Job info or null</param>
        private void PrepareAndSendNotification(LantavoNotificationEntry notificationEntry, Action<int> resultCallback, long value, LantavoJobItemSubset jobItemSubset)
        {
            // One timestamp is used for both the report file name and the log archive name.
            var dateTime = DateTime.Now;
            // Each call gets its own directory named by a new GUID. DoSendNotification deletes it
            // after sending.
            var tmpPath = LantavoNewTools.GetTempFileName(Guid.NewGuid().ToString(), false);
            var workPath = Directory.CreateDirectory(tmpPath);
            string additionalReceiptPath = string.Empty;

            // The job owner is added only for job notifications with IncludeJobOwner and a user
            // found by SID. An empty email leaves additionalReceiptPath empty.
            if (jobItemSubset != null && notificationEntry.IncludeJobOwner)
            {
                var userInfo = _userAccountingProvider.GetUserBySid(jobItemSubset.UserSid);

                if (userInfo != null)
                {
                    additionalReceiptPath = userInfo.Email;
                }
            }

            var fileName = MeterReportFileNameWithoutExtension(notificationEntry, dateTime);
            // get accounting tier information if:
            // - attachments are wanted or 
            // - accounting tier information is requested
            IEnumerable<LantavoAccountingTierInfo> accountingInfo = null;
            // accountingInfo feeds the CSV attachment; its accumulated form feeds the tier
            // placeholder in the expander.
            IEnumerable<LantavoAccountingTierInfo> accumulatedAccountingInfo = null;

            // Tier data is loaded only when the text contains the tier placeholder in braces, or
            // when raw attachments are wanted for a metered entry. Otherwise
            // accumulatedAccountingInfo stays null for the expander. A null Text counts as empty.
            if ((notificationEntry.Text ?? string.Empty).Contains($"{{{DorraRoResource.NotificationPlaceholder_TierInfo_Name}}}") || (notificationEntry.AttachRawInfo && notificationEntry.Notifications.HasFlag(LantavoNotificationTypes.MeteredEmailSending)))
            {
                accountingInfo = _accountingLogManager.RetrieveAccountingTierInfo(DateTime.MinValue, _accountingTierProvider.ActiveListEntries);
                accumulatedAccountingInfo = LantavoAccountingTierInfo.AccumulateTierInfo(accountingInfo);
            }

            // The expander combines the current printer, job, settings and tier data. value is the
            // notification value, such as a cartridge index or a job id.
            var expander = new LantavoNotificationPlaceholderExpander(_hostPrinter, SettingManager.NetworkSetting, jobItemSubset, SettingManager.ScanCounter, SettingManager.CurrentCulture, SettingManager.ServerSetting.SystemSetting.DealerInfoSetting, notificationEntry.Notifications, accumulatedAccountingInfo, value);
            var attachmentPaths = new List<string>();
            attachmentPaths.AddRange(GetAttachmentsForNotification(workPath.FullName, notificationEntry, dateTime));

            // create accounting tier file
            if (accountingInfo != null && accountingInfo.Any() && notificationEntry.AttachRawInfo)
            {
                // A CSV is attached only when tier data was loaded, is non-empty and AttachRawInfo
                // is set.
                var tierFile = CreateAccountingTierCsv(workPath.FullName, accountingInfo);

                if (!string.IsNullOrEmpty(tierFile))
                {
                    attachmentPaths.Add(tierFile);
                }
                else
                {
                    LantavoTracer.TraceWarning("No accounting tier CSV created despite data available.");
                }
            }

            // deleteAttachments is always true here, so the temp directory and every file in it
            // are removed after sending. The PDF name is passed only for AttachRawInfo entries.
            DoSendNotification(notificationEntry, expander, additionalReceiptPath, attachmentPaths, true, resultCallback, notificationEntry.AttachRawInfo ? fileName : string.Empty, workPath.FullName);
        }

        /// <summary>
        /// Starts a new thread and sends a test email.
        /// </summary>
        /// <param name="setting"><see cref="LantavoSmtpSetting"/></param>
        /// <param name="id">Test email ID</param>
        /// <param name="recipient">Test email recipient</param>
        /// <param name="subject">Test email subject</param>
        /// <param name="emailBody">Test email body</param>
        [LantavoTraceEntryExit]
        public void SendTestEmail(LantavoSmtpSetting setting, Guid id, string recipient, string subject, string emailBody)
        {
            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            // The session is read on the calling thread and captured for the worker. Without a
            // session, nothing is sent.
            var sessionInfo = SessionManager.GetCurrentSessionInfo();

            if (sessionInfo != null)
            {
                new Thread(() =>
                {
                    int smtpResult = 0;

                    try
                    {
                        var recipients = new List<string> { recipient };
                        // Sends with the passed SMTP setting rather than the stored server
                        // setting, and with no attachments.
                        smtpResult = _emailSender.DoSendEmail(recipients, subject, emailBody, new List<string>(), setting);
                    }
                    catch (Exception)
                    {
                        // Any exception is reported to the client as -1.
                        smtpResult = -1;
                    }

                    // The result goes back over the requesting client's callback channel, tagged
                    // with the id passed in.
                    SessionManager.GetCallbackChannel(sessionInfo.ClientId).ServiceCallbackReportTestEmailResult(id, smtpResult);
                }) { Name = nameof(LantavoNotificationManager) }.Start();
            }
            else
            {
                LantavoTracer.TraceError("Current session is null, test email cannot be send.");
            }
        }

        /// <summary>
        /// Starts a new thread and sends a test email.
        /// </summary>
        /// <param name="interactionId">Test notification email.</param>
        /// <param name="notificationEntry">Notification entry.</param>
        [LantavoTraceEntryExit]
        public void SendTestNotificationEmail(Guid interactionId, LantavoNotificationEntry notificationEntry)
        {
            if (notificationEntry == null)
            {
                throw new ArgumentNullException("notificationEntry");
            }

            var sessionInfo = SessionManager.GetCurrentSessionInfo();

            if (sessionInfo != null)
            {
                // DoSendNotification's worker invokes this after sending, reporting to the
                // requesting client with interactionId.
                Action<int> resultCallback = (smtpResult) =>
                {
                    SessionManager.GetCallbackChannel(sessionInfo.ClientId).ServiceCallbackReportTestEmailResult(interactionId, smtpResult);
                };

                new Thread(() =>
                    {
                        var smtpResult = 0;

                        try
                        {
                            // Value 0 and no job, so job placeholders have nothing to expand. This
                            // path bypasses DoNotify, so no send records are changed.
                            PrepareAndSendNotification(notificationEntry, resultCallback, 0, null);
                        }
                        catch (Exception)
                        {
                            // Only failures during synchronous preparation reach here. Failures on
                            // the send thread are reported by that thread through resultCallback.
                            smtpResult = -1;
                            resultCallback(smtpResult);
                        }
                    })
                { Name = nameof(LantavoNotificationManager) }.Start();
            }
            else
            {
                LantavoTracer.TraceError("Current session is null, test email cannot be send.");
            }
        }

        /// <summary>
        ///  See <see cref="IDisposable.Dispose"/>
        /// </summary>
        /// <param name="disposing">Value indicating whether this method is called from <see cref="IDisposable.Dispose"/></param>
        protected override void Dispose(bool disposing)
        {
            // Guarded by Disposed, so unsubscription happens once. base.Dispose still runs on
            // every call.
            if (!this.Disposed)
            {
                if (disposing)
                {
                    // Passing null unsubscribes from every host printer state object.
                    // ClearPersistentData ignores null, so stored states are kept.
                    RegisterHostPrinter(null);

                    if (_meteredNotificationTimer != null)
                        _meteredNotificationTimer.Dispose();

                    // Unhooks every entry hooked by InitListEntries, then empties the tracking
                    // list.
                    foreach (var notification in _registeredNotification)
                    {
                        notification.PropertyChanged -= NotificationEntry_PropertyChanged;
                    }

                    _registeredNotification.Clear();
                    RegisterHostPrinter(null);
                    // Removes the constructor and Initialize subscriptions, so the other managers
                    // stop calling into this instance.
                    _targetManager.TargetChanged -= TargetManager_TargetChanged;
                    _jobManager.PendingJobsCollectionChanged -= JobManager_PendingJobsCollectionChanged;
                    EntriesChanged -= This_EntriesChanged;
                }
            }

            base.Dispose(disposing);
        }
    }
}
