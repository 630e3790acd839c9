/*
 * Holds the state behind the target manager: the observable list of targets (installed printers,
 * clusters, queues), the available printer definitions read from the static printer directory, the
 * host printer and its persisted OpenApi counter. Initialize prepares the directories, loads
 * definitions before installed printers so those can be upgraded to changed definition versions,
 * loads the counter and hooks print service logon and logoff. Each installed printer is stored as
 * <Id>.XML in the printer directory, kept in step by a CollectionChanged handler. A nested
 * provider answers size, margin and placement queries by target ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Serialization;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using De.Lantavo.Server.Logic;
using Ninject;

namespace De.Lantavo.Server.Logic
{
    public sealed partial class LantavoTargetManager : ILantavoTargetManager, IDisposable
    {
        #region Fields

        /// <summary>
        /// Reserved ID that AddTarget never hands out to a new target.
        /// </summary>
        public const int MagicPrinterIdForScan = -2;
        private const string RESOURCES_PATH = "Resources";
        private const string MEDIATEMPLATES_PATH = "MediaTemplates";

        /// <summary>
        /// Largest difference in total count between the stored host counter and the printer's
        /// reported counter that CheckOpenApiCounter still accepts automatically.
        /// </summary>
        private const int _maximumCounterDelta = 200;
        /// <summary>
        /// Both counter files live in the printer directory. SecureSerializeInto writes the backup
        /// together with the primary, and SetupCounter reads the backup only when the primary is
        /// missing or unreadable.
        /// </summary>
        private const string _hostPrinterCounterFileName = @"hostprinter.ctr";
        private const string _hostPrinterBackupCounterFileName = @"hostprinter_bck.ctr";
        /// <summary>
        /// Read from the static printer directory when a host printer with OpenApi state is set up.
        /// </summary>
        public const string MediaSlotFileName = "MediaTypeSlots.XML";

        /// <summary>
        /// Gets or sets the cloned installed printers.
        /// </summary>
        IEnumerable<LantavoInstalledPrinter> _clonedInstalledPrinters;

        /// <summary>
        /// Guarded by _targetsReaderWriterLock. Its CollectionChanged event is subscribed only
        /// after ReadTargets has filled it; from then on every add, remove or replace rewrites the
        /// printer XML files.
        /// </summary>
        private readonly ObservableCollection<ILantavoTarget> _targets = new ObservableCollection<ILantavoTarget>();
        /// <summary>
        /// Guarded by _availablePrintersReaderWriterLock; UpgradePrinter and
        /// AddOrUpdateAvailablePrinter match installed printers against it by template ID.
        /// </summary>
        private readonly List<LantavoPrinterInfo> _availablePrinterInfos = new List<LantavoPrinterInfo>();
        private string _printerDirectory = string.Empty;

        private readonly ReaderWriterLockSlim _targetsReaderWriterLock = new ReaderWriterLockSlim();
        private readonly ReaderWriterLockSlim _availablePrintersReaderWriterLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Serializes writes of the host counter file between state merges and manual counter
        /// resets.
        /// </summary>
        private readonly object _counterFileLock = new object();
        private bool _initialized;
        private bool _disposed;

        private readonly ILantavoPrinterModuleManager _printerModuleManager;
        private readonly ILantavoSessionManager _sessionManager;
        private readonly ILantavoCallbackManager _callbackManager;
        private readonly LantavoServerSetting _serverSetting;
        private readonly LantavoServerType _serverType;
        private readonly ILantavoSettingManager _settingManager;
        /// <summary>
        /// The server's own record of the host printer counters, compared with each counter the
        /// printer reports and restored from disk by SetupCounter.
        /// </summary>
        private LantavoOpenApiCounters _hostPrinterCounter;
        private string _counterFile;
        private string _backupCounterFile;

        private readonly ILantavoProviders _providers;

        #endregion

        #region Construction and Initialization

        /// <summary>
        /// Guards the lazily built clone cache; every write path takes it to reset
        /// _clonedInstalledPrinters to null. The field is static, so all instances of the class
        /// share it.
        /// </summary>
        static object _clonedInstalledPrintersLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoTargetManager"/> class.
        /// </summary>
        /// <param name="printerModuleManager">The printer module manager.</param>
        /// <param name="sessionManager">The session manager.</param>
        /// <param name="callbackManager">The callback manager.</param>
        /// <param name="settingManager">The setting manager.</param>
        /// <param name="providers">The targets providers.</param>
        /// <exception cref="System.ArgumentNullException">
        /// printerModuleManager
        /// or
        /// sessionManager
        /// or
        /// callbackManager
        /// or
        /// settingManager
        /// or
        /// providers
        /// </exception>
        [Inject]
        public LantavoTargetManager(ILantavoPrinterModuleManager printerModuleManager, ILantavoSessionManager sessionManager, ILantavoCallbackManager callbackManager, ILantavoSettingManager settingManager, ILantavoProviders providers)
        {
            if (printerModuleManager == null)
            {
                throw new ArgumentNullException("printerModuleManager");
            }

            if (sessionManager == null)
            {
                throw new ArgumentNullException("sessionManager");
            }

            if (callbackManager == null)
            {
                throw new ArgumentNullException("callbackManager");
            }

            if (settingManager == null)
            {
                throw new ArgumentNullException("settingManager");
            }

            if (providers == null)
            {
                throw new ArgumentNullException("providers");
            }

            _printerModuleManager = printerModuleManager;
            _sessionManager = sessionManager;
            _callbackManager = callbackManager;
            _settingManager = settingManager;
            // Server settings and type are read once here; Initialize relies on their printer and
            // static printer directories.
            _serverSetting = settingManager.ServerSetting;
            _serverType = settingManager.ServerType;
            // Changes to the history queue setting reach the host printer's secure file shredding
            // flag through HistoryQueueSetting_PropertyChanged.
            _serverSetting.SystemSetting.HistoryQueueSetting.PropertyChanged += new PropertyChangedEventHandler(HistoryQueueSetting_PropertyChanged);
            _providers = providers;
        }

        /// <summary>
        /// Initializes this singleton instance.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">Thrown when the current instance has already been disposed.</exception>
        /// <exception cref="System.InvalidOperationException">Thrown when the current instance is not initialized.</exception>
        [LantavoTraceEntryExit]
        public void Initialize()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // A second call throws, so initialization runs at most once per instance.
            if (_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonAlreadyInitialized, GetType().FullName));
            }

            // copy lantavo installed printer demo for target manager
            CreatePrinterDirectoryForDemoPrinter();

            // The demo copy above may have just created the printer directory, so existence is
            // checked only afterwards; a missing directory aborts initialization with
            // InvalidOperationException.
            if (Directory.Exists(_serverSetting.PrinterDirectory))
            {
                _printerDirectory = _serverSetting.PrinterDirectory;
            }
            else
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not a valid path", "_printerDirectory"));
            }

            // copy static printer data for target manager
            CreateStaticPrinterDirectory();

            // Likewise the static directory is seeded on first start before it is checked.
            if (Directory.Exists(_serverSetting.StaticPrinterDirectory))
            {
                StaticPrinterDirectory = _serverSetting.StaticPrinterDirectory;
            }
            else
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not a valid path", "StaticPrinterDirectory"));
            }

            // Order matters: definitions are loaded before ReadTargets because it upgrades
            // installed printers against them, and the host printer setup inside it reads media
            // slots from StaticPrinterDirectory. The counter is loaded afterwards and the logon
            // and logoff handlers are attached once targets exist.
            GetAllAvailablePrinters();
            ReadTargets();
            SetupCounter();

            _sessionManager.ClientLogOn += SessionManager_ClientLogOn;
            _sessionManager.ClientLogOff += SessionManager_ClientLogOff;
            _providers.TargetProvider = new LantavoTargetProviderHelper(this);

            // Set last, so the guarded public methods keep throwing InvalidOperationException
            // until every step above has succeeded.
            _initialized = true;
        }

        #endregion

        #region Events, Setter and Getter

        public string StaticPrinterDirectory { get; private set; }

        LantavoInstalledPrinter _hostPrinter;
        public LantavoInstalledPrinter HostPrinter
        {
            get { return _hostPrinter; }
            private set
            {
                // The event fires only on an actual change; when the host printer is cleared it
                // carries ID -1.
                if (_hostPrinter != value)
                {
                    _hostPrinter = value;
                    OnTargetChanged(new LantavoTargetChangedEventArgs(_hostPrinter?.Id ?? -1, LantavoTargetChangeTypes.HostPrinter));
                }
            }
        }

        /// <summary>
        /// Occurs when a target has changed.
        /// </summary>
        public event EventHandler<LantavoTargetChangedEventArgs> TargetChanged;

        /// <summary>
        /// Raises the event <see cref="TargetChanged"/>.
        /// </summary>
        /// <param name="e">The <see cref="LantavoTargetChangedEventArgs"/> instance containing the event data.</param>
        private void OnTargetChanged(LantavoTargetChangedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(TargetChanged, this, e);
        }

        /// <summary>
        /// Occurs when the available printer info changes.
        /// </summary>
        public event EventHandler<LantavoAvailablePrinterChangedEventArgs> AvailablePrinterChanged;

        /// <summary>
        /// Raises the event <see cref="AvailablePrinterChanged"/>.
        /// </summary>
        private void OnAvailablePrinterAdded(IEnumerable<LantavoPrinterInfo> newPrinterInfos)
        {
            LantavoNewToolsPortable.Raise(AvailablePrinterChanged, this, new LantavoAvailablePrinterChangedEventArgs(newPrinterInfos));
        }

        public event EventHandler<EventArgs> WakeUpPrinterNeeded;

        private void OnWakeUpPrinterNeeded()
        {
            LantavoNewToolsPortable.Raise(WakeUpPrinterNeeded, this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the installed printers.
        /// </summary>
        /// <value>
        /// The installed printers.
        /// </value>
        public IEnumerable<ILantavoTarget> Targets
        {
            get
            {
                _targetsReaderWriterLock.EnterReadLock();
                try
                {
                    // Returns a list copied under the read lock. The copy can be enumerated
                    // without locking, but the target objects in it are the same instances the
                    // manager holds.
                    return _targets.ToList();
                }
                finally
                {
                    _targetsReaderWriterLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Gets the installed printers.
        /// </summary>
        /// <value>
        /// The installed printers.
        /// </value>
        public IEnumerable<LantavoInstalledPrinter> InstalledPrinters
        {
            get
            {
                _targetsReaderWriterLock.EnterReadLock();
                try
                {
                    // Same copy semantics as Targets, restricted to installed printers; most
                    // lookups in this class go through this property.
                    return _targets.OfType<LantavoInstalledPrinter>().ToList();
                }
                finally
                {
                    _targetsReaderWriterLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Gets the installed printers.
        /// </summary>
        /// <value>
        /// The installed printers.
        /// </value>
        public IEnumerable<LantavoInstalledPrinter> ClonedInstalledPrinters
        {
            get
            {
                lock (_clonedInstalledPrintersLock)
                {

                    // Built on the first read after an invalidation: every installed printer is
                    // deep-cloned under the targets read lock and the list is kept until a write
                    // path resets the field to null. Changes to the clones do not reach the
                    // manager's printers.
                    if (_clonedInstalledPrinters == null)
                    {
                        _targetsReaderWriterLock.EnterReadLock();
                        try
                        {
                            _clonedInstalledPrinters = _targets.OfType<LantavoInstalledPrinter>().Select(x => x.DeepClone()).ToList();
                        }
                        finally
                        {
                            _targetsReaderWriterLock.ExitReadLock();
                        }
                    }
                    return _clonedInstalledPrinters;
                }
            }
        }

        /// <summary>
        /// Gets the available printers as LantavoPrinterInfo.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<LantavoPrinterInfo> AvailablePrinterInfos
        {
            get
            {
                _availablePrintersReaderWriterLock.EnterReadLock();
                try
                {
                    return _availablePrinterInfos;
                }
                finally
                {
                    _availablePrintersReaderWriterLock.ExitReadLock();
                }
            }
        }

        public bool Initialized
        {
            get { return _initialized; }
        }

        public ILantavoMediaManager MediaManager { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resolves a path from a package definition to a full path and requires it to lie inside
        /// the definition's base path, throwing DirectoryNotFoundException otherwise. Null or empty
        /// input is returned unchanged.
        /// </summary>
        private static string GetPackageSubPath(LantavoPrinterInfo printer, string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return path;
            }

            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // The base path gets exactly one trailing separator so the prefix test matches whole
            // folder names. Example: base "C:\pkg" becomes "C:\pkg\"; "C:\pkg\Media" passes
            // because "C:\pkg\Media\" starts with it, while "C:\pkgX\Media\" does not. A path
            // equal to the base also passes, and case is ignored.
            string basePath = Path.GetFullPath(printer.Template.BasePath).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(separators);
            if (!(fullPath + Path.DirectorySeparatorChar).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                LantavoTracer.TraceError("Package does not contain path {0} requested by {1}", Path.GetFileName(fullPath), printer.PrinterDescription.DisplayName);
                throw new DirectoryNotFoundException("Package path not found.");
            }

            return fullPath;
        }

        /// <summary>
        /// Rewrites the four package folder paths of a definition in place as full paths, then
        /// requires each non-empty one to exist. Every failure throws DirectoryNotFoundException,
        /// which AddOrUpdateAvailablePrinter does not catch, so one bad definition ends the whole
        /// package install.
        /// </summary>
        private static void CheckSubFolders(LantavoPrinterInfo newAvailablePrinter)
        {
            newAvailablePrinter.Template.BidiPath = GetPackageSubPath(newAvailablePrinter, newAvailablePrinter.Template.BidiPath);
            newAvailablePrinter.Template.ResourcePath = GetPackageSubPath(newAvailablePrinter, newAvailablePrinter.Template.ResourcePath);
            newAvailablePrinter.Template.MediaPath = GetPackageSubPath(newAvailablePrinter, newAvailablePrinter.Template.MediaPath);
            newAvailablePrinter.Template.MediaTemplatesPath = GetPackageSubPath(newAvailablePrinter, newAvailablePrinter.Template.MediaTemplatesPath);

            if (!String.IsNullOrEmpty(newAvailablePrinter.Template.BidiPath) && !Directory.Exists(newAvailablePrinter.Template.BidiPath))
            {
                LantavoTracer.TraceError("Package does not contain Bidi path {0} requested by {1}", Path.GetFileName(newAvailablePrinter.Template.BidiPath), newAvailablePrinter.PrinterDescription.DisplayName);
                throw new DirectoryNotFoundException("Bidi path not found for.");
            };
            if (!String.IsNullOrEmpty(newAvailablePrinter.Template.ResourcePath) && !Directory.Exists(newAvailablePrinter.Template.ResourcePath))
            {
                LantavoTracer.TraceError("Package does not contain resource path {0} requested by {1}", Path.GetFileName(newAvailablePrinter.Template.ResourcePath), newAvailablePrinter.PrinterDescription.DisplayName);
                throw new DirectoryNotFoundException("Resource path not found for.");
            }
            if (!String.IsNullOrEmpty(newAvailablePrinter.Template.MediaPath) && !Directory.Exists(newAvailablePrinter.Template.MediaPath))
            {
                LantavoTracer.TraceError("Package does not contain media path {0} requested by {1}", Path.GetFileName(newAvailablePrinter.Template.MediaPath), newAvailablePrinter.PrinterDescription.DisplayName);
                throw new DirectoryNotFoundException("Media path not found for.");
            }
            if (!String.IsNullOrEmpty(newAvailablePrinter.Template.MediaTemplatesPath) && !Directory.Exists(newAvailablePrinter.Template.MediaTemplatesPath))
            {
                LantavoTracer.TraceError("Package does not contain media template path {0} requested by {1}", Path.GetFileName(newAvailablePrinter.Template.MediaTemplatesPath), newAvailablePrinter.PrinterDescription.DisplayName);
                throw new DirectoryNotFoundException("Media template path not found for.");
            }

            
        }

        private void SetupCounter()
        {
            _counterFile = Path.Combine(_printerDirectory, _hostPrinterCounterFileName);
            _backupCounterFile = Path.Combine(_printerDirectory, _hostPrinterBackupCounterFileName);

            // Fallback chain: primary file, then backup file, then fresh empty counters. Only
            // SerializationException counts as unreadable; a corrupt primary with a valid backup
            // starts from the backup values and traces a warning.
            if (File.Exists(_counterFile))
            {
                try
                {
                    _hostPrinterCounter = LantavoXmlManager.DeserializeFrom<LantavoOpenApiCounters>(_counterFile);
                    LantavoTracer.TraceInfo("Successfully deserialized the counter from {0}. Total counter is {1}.", _counterFile, _hostPrinterCounter.TotalCounter);
                }
                catch (SerializationException ex)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ex);
                    _hostPrinterCounter = null;
                }
            }

            if (_hostPrinterCounter == null && File.Exists(_backupCounterFile))
            {
                try
                {
                    _hostPrinterCounter = LantavoXmlManager.DeserializeFrom<LantavoOpenApiCounters>(_backupCounterFile);
                    LantavoTracer.TraceWarning("Successfully deserialized the backup counter from {0}. Total counter is {1}.", _backupCounterFile, _hostPrinterCounter.TotalCounter);
                }
                catch (SerializationException e)
                {
                    LantavoTracer.TraceExceptionMessageAndType(e);
                    _hostPrinterCounter = null;
                }
            }

            if (_hostPrinterCounter == null)
            {
                _hostPrinterCounter = new LantavoOpenApiCounters();
                LantavoTracer.TraceWarning("Both {0} or the backup {1} could not be found or contain no valid values. Starting with empty counters instead.", _counterFile, _backupCounterFile);
            }
        }

        /// <summary>
        /// Only installed printers are written, as &lt;Id&gt;.XML in the printer directory with the
        /// invariant-culture ID; clusters, queues and other targets are skipped. A
        /// SerializationException is traced and not rethrown.
        /// </summary>
        private void SaveTarget(ILantavoTarget target)
        {
            LantavoInstalledPrinter installedPrinter = target as LantavoInstalledPrinter;
            if (installedPrinter != null)
            {
                string targetFile = Path.Combine(_printerDirectory, installedPrinter.Id.ToString(CultureInfo.InvariantCulture) + ".XML");
                try
                {
                    LantavoXmlManager.SerializeInto(targetFile, installedPrinter);
                    LantavoTracer.TraceInfo("Successfully serialized target {0} to {1}.", installedPrinter.DisplayName, targetFile);
                }
                catch (SerializationException ex)
                {
                    LantavoTracer.TraceWarning("The target {0} could not be saved to {1}.", installedPrinter.DisplayName, targetFile);
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        private void MergePrinterStateInfos(LantavoInstalledPrinter installedPrinter, LantavoPrinterStateInfo printerStateInfo, LantavoClientTypes clientType)
        {
            LantavoUpdateMode updateMode;

            // The update mode depends on who reported. A print service client (LocalPrinter flag)
            // uses ReplaceIfChanged even when other flags are set; workflow, administrator or web
            // clients use AppendAndReplace; anyone else MergeIfChanged. Example: LocalPrinter |
            // Administrator gives ReplaceIfChanged.
            if (clientType.HasFlag(LantavoClientTypes.LocalPrinter))
            {
                updateMode = LantavoUpdateMode.ReplaceIfChanged;
            }
            else if (clientType.HasAny(LantavoClientTypes.Workflow | LantavoClientTypes.Administrator | LantavoClientTypes.WebApplication))
            {
                updateMode = LantavoUpdateMode.AppendAndReplace;
            }
            else
            {
                updateMode = LantavoUpdateMode.MergeIfChanged;
            }

            // Overwrite media ids which are wrong due to LantavoMediaInfoDevice(of LantavoMediaManager) is changed. 
            this.AdjustMediaIdForFeedersWithChangedMediaType(installedPrinter, printerStateInfo, updateMode);

            // Media IDs are corrected before this merge because the correction compares the stored
            // feeder media types with the incoming ones, which the merge overwrites. The counter
            // check follows the merge so it sees the newly reported counter.
            installedPrinter.PrinterStateInfo.Merge(printerStateInfo, updateMode);
            if (installedPrinter.IsHostPrinter)
            {
                this.CheckOpenApiCounter();
            }
        }

        private void CheckOpenApiCounter()
        {
            if (_hostPrinter != null)
            {
                LantavoOpenApiCounters currentCounter = _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi?.Counter;

                if (currentCounter != null)
                {
                    // Three outcomes: identical counters clear the mismatch error; totals within
                    // _maximumCounterDelta also clear it, adopt the printer's values and persist
                    // them to both counter files; larger gaps set CounterMismatch and keep the
                    // server value. Example: server 1000, printer 1150, difference 150, accepted;
                    // printer 1300, difference 300, mismatch until ResetHostPrinterCounter.
                    // Without OpenApi state nothing happens.
                    if (_hostPrinterCounter.ValueEquals(currentCounter))
                    {
                        _hostPrinter.PrinterStateInfo.State.Errors &= ~LantavoPrinterErrors.CounterMismatch;
                    }
                    else if (Math.Abs(_hostPrinterCounter.TotalCounter - currentCounter.TotalCounter) <= _maximumCounterDelta)
                    {
                        _hostPrinter.PrinterStateInfo.State.Errors &= ~LantavoPrinterErrors.CounterMismatch;
                        _hostPrinterCounter.Merge(currentCounter, LantavoUpdateMode.ReplaceIfChanged);

                        lock (_counterFileLock)
                        {
                            try
                            {
                                LantavoXmlManager.SecureSerializeInto(_counterFile, _backupCounterFile, _hostPrinterCounter);
                                LantavoTracer.TraceInfo("Successfully persisted the new counter information (Total: {0}).", _hostPrinterCounter.TotalCounter);
                            }
                            catch (SerializationException ex)
                            {
                                LantavoTracer.TraceError("Error while persisting the counter information to {0}. Error: {1}.", _counterFile, ex.Message);
                            }
                        }
                    }
                    else
                    {
                        _hostPrinter.PrinterStateInfo.State.Errors |= LantavoPrinterErrors.CounterMismatch;
                        LantavoTracer.TraceWarning("Raised counter mismatch, because host counter is set to {0}, while machine counter is set to {1}.", _hostPrinterCounter.TotalCounter, currentCounter.TotalCounter);
                    }
                }
            }
        }

        /// <summary>
        /// Uppdate mediaIds of LantavoMediaInfoDevice in feeders which are attached different media types by installed printer from LantavoPrinterState got from client ( ex. web-application ).
        /// <param name="installedPrinter">The installed printer.</param>
        /// <param name="printerStateInfo">The printer state info.</param>
        /// <param name="clientUpdateMode">The client update mode.</param>
        /// </summary>
        private void AdjustMediaIdForFeedersWithChangedMediaType(LantavoInstalledPrinter installedPrinter, LantavoPrinterStateInfo printerStateInfo, LantavoUpdateMode clientUpdateMode)
        {
            foreach (LantavoFeeder installedFeeder in installedPrinter.PrinterStateInfo.Feeders)
            {
                // Feeders are paired by Index. A stored feeder without an incoming counterpart is
                // skipped with a warning, and duplicate indices in the incoming state make
                // SingleOrDefault throw.
                var syncedFeeder = printerStateInfo.Feeders.SingleOrDefault(x => x.Index == installedFeeder.Index);

                if (syncedFeeder == null)
                {
                    LantavoTracer.TraceWarning("There is no feeder with the index '{0}'.", installedFeeder.Index);
                    continue;
                }

                // The media ID is recomputed only when the stored media type was last set in the
                // update mode this client uses, the incoming media type differs, and the stored
                // media ID is in AppendAndReplace mode; AdjustMediaId picks the new ID from the
                // media subsets known for this printer.
                if (installedFeeder.LoadedMedia.MediaTypeBidi.UpdateMode == clientUpdateMode &&
                    !installedFeeder.LoadedMedia.MediaTypeBidi.ValueEquals(syncedFeeder.LoadedMedia.MediaTypeBidi) &&
                    installedFeeder.LoadedMedia.MediaIdBidi.UpdateMode == LantavoUpdateMode.AppendAndReplace)
                {
                    installedFeeder.LoadedMedia.AdjustMediaId(MediaManager.GetMediaInfoSubsetsByTargetId(installedPrinter.Id));
                }
            }
        }

        private void ReadTargets()
        {
            List<ILantavoTarget> installedTargets = new List<ILantavoTarget>();
            // Every XML file in the printer directory is read as an installed printer; files
            // failing with SerializationException are traced and skipped. A host printer's
            // activity, warning and error flags restart as Unknown rather than keeping values from
            // the stored file.
            foreach (string file in LantavoNewTools.EnumerateFiles(_printerDirectory, "XML").ToArray())
            {
                if (File.Exists(file))
                {
                    try
                    {
                        LantavoInstalledPrinter installedPrinter = LantavoXmlManager.DeserializeFrom<LantavoInstalledPrinter>(file);
                        installedPrinter.IsInConfiguration = false;

                        if (installedPrinter.IsHostPrinter)
                        {
                            installedPrinter.PrinterStateInfo.State.Activities = LantavoPrinterActivities.Unknown;
                            installedPrinter.PrinterStateInfo.State.Warnings = LantavoPrinterWarnings.Unknown;
                            installedPrinter.PrinterStateInfo.State.Errors = LantavoPrinterErrors.Unknown;
                        }
                        installedTargets.Add(installedPrinter);
                    }
                    catch (SerializationException serializationException)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(serializationException, "An error occurred during deserialization of installed printers.");
                    }
                }
            }

            // A copy is iterated because the loop writes replacements back into installedTargets,
            // which would invalidate an enumerator over that list.
            var equalsTargets = installedTargets.ToList();

            // Update target where needed to new printer definition.
            foreach (var target in equalsTargets)
            {
                var installedPrinter = target as LantavoInstalledPrinter;
                if (installedPrinter != null)
                {
                    // Printers whose version differs from the loaded definition are replaced by
                    // the upgraded object and saved right away, since the CollectionChanged
                    // handler is not hooked yet.
                    LantavoInstalledPrinter newPrinter = UpgradePrinter(installedPrinter);
                    if (newPrinter != null)
                    {
                        installedTargets[installedTargets.IndexOf(installedPrinter)] = newPrinter;
                        SaveTarget(newPrinter);
                    }
                }
            }

            _targetsReaderWriterLock.EnterWriteLock();
            try
            {
                if (installedTargets != null)
                {
                    installedTargets.ForEach((target) =>
                    {
                        // make sure every printer is not available on boot.
                        // this is subsequently set by the print services when they connect
                        target.IsAvailable = false;
                        LantavoInstalledPrinter installedPrinter = target as LantavoInstalledPrinter;
                        if (installedPrinter != null)
                        {
                            // Each printer is registered with the module manager. Non-host
                            // printers also have their state cleared, while the host printer keeps
                            // its stored state apart from the flags reset earlier.
                            _printerModuleManager.RegisterPrinter(installedPrinter);
                            if (!installedPrinter.IsHostPrinter)
                            {
                                installedPrinter.PrinterStateInfo.ResetContent(LantavoUpdateMode.ReplaceIfChanged);
                            }
                        }
                        _targets.Add(target);
                    });
                }

                // The host printer found in the list is forced to be the only host, which demotes
                // any other printer still flagged as host, and its display name follows the
                // network host name.
                LantavoInstalledPrinter defaultHostPrinter = _targets.HostPrinter();
                if (defaultHostPrinter != null)
                {
                    LantavoTracer.TraceInfo("Host printer found: '{1}', ID={0}", defaultHostPrinter.Id, defaultHostPrinter.DisplayName);
                    AdjustHostPrinterAfterAddOrUpdate(defaultHostPrinter, true);
                    defaultHostPrinter.DisplayName = _settingManager.NetworkSetting.HostName;
                }
                else
                {
                    LantavoTracer.TraceWarning("Host printer not found.");
                }

                //Log all guest printers
                foreach (var guestPrinter in _targets.GuestPrinter())
                {
                    if (guestPrinter != null)
                    {
                        LantavoTracer.TraceInfo("Guest printer found: '{1}', ID={0}", guestPrinter.Id, guestPrinter.DisplayName);
                    }
                }

                // Subscribed last so the initial adds above do not each trigger a rewrite of every
                // printer file.
                _targets.CollectionChanged += Targets_CollectionChanged;
            }
            finally
            {
                _targetsReaderWriterLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Makes the given printer the only host printer when it is forced or already flagged as
        /// host and is in _targets; otherwise nothing happens. Demoted printers lose their media
        /// type slots, and the new host gets its display name and, when it carries OpenApi state,
        /// its media slots and the secure shredding setting.
        /// </summary>
        private void AdjustHostPrinterAfterAddOrUpdate(LantavoInstalledPrinter newHostPrinter, bool forceIsHostPrinter)
        {
            List<LantavoInstalledPrinter> hostPrintersToReset = new List<LantavoInstalledPrinter>();

            // If this target is not a printer, there is no host printer.
            if (newHostPrinter == null ? forceIsHostPrinter : (forceIsHostPrinter || newHostPrinter.IsHostPrinter) && _targets.Contains(newHostPrinter))
            {
                // Set IsHostPrinter to true for the new host printer.
                if (newHostPrinter != null && !newHostPrinter.IsHostPrinter)
                {
                    newHostPrinter.IsHostPrinter = true;
                }

                // Set IsHostPrinter to false for all other printers.
                foreach (LantavoInstalledPrinter p in _targets.OfType<LantavoInstalledPrinter>())
                {
                    if (p != null && p.IsHostPrinter && p != newHostPrinter)
                    {
                        p.IsHostPrinter = false;
                        LantavoTracer.TraceWarning("Non-Host printer made to guest: '{1}', ID={0}", p.Id, p.DisplayName);
                        hostPrintersToReset.Add(p);
                    }
                }

                // HostPrinter is recomputed from the list rather than assigned directly; its
                // setter raises TargetChanged only when the host printer object changes.
                HostPrinter = _targets.HostPrinter();
                if (newHostPrinter != null)
                {
                    newHostPrinter.DisplayName = _settingManager.NetworkSetting.HostName;
                    foreach (LantavoInstalledPrinter guestPrinter in hostPrintersToReset)
                    {
                        // Media type slots are only kept on the host printer, so each demoted
                        // printer drops them.
                        guestPrinter.MediaTypeSlots = null;
                    }
                    // Slots and shredding apply only to a host printer carrying OpenApi-specific
                    // state.
                    if (newHostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi != null)
                    {
                        LoadMediaSlotsAndAddToPrinter(newHostPrinter);

                        newHostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Setting.SecureFileShredding =
                            _settingManager.ServerSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding;

                        LantavoTracer.TraceInfo("HostManager: Set Secure File Shredding of host printer to {0}", _settingManager.ServerSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);
                    }
                }
            }
        }

        private bool AdjustHostPrinterAfterDelete(LantavoInstalledPrinter oldPrinter)
        {
            // Called after the printer was removed, so the recomputed HostPrinter comes from the
            // remaining targets. Returns true only when the deleted target was a host printer.
            bool result = oldPrinter != null && oldPrinter.IsHostPrinter;
            if (result)
            {
                oldPrinter.IsHostPrinter = false;
                HostPrinter = _targets.HostPrinter();
            }

            return result;
        }

        private void CreatePrinterDirectoryForDemoPrinter()
        {
            string destinationDirectory = _serverSetting.PrinterDirectory; // Always ProgramData
            string sourceDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DemoPrinter"); // Always Application Directory
            DirectoryInfo sourceDirInfo = new DirectoryInfo(sourceDirectory);

            // Only for the OfflineWithPrint server type is the printer directory deleted and
            // refilled from the application's DemoPrinter folder, on every start, so printers
            // stored there are replaced each time. An IOException is traced and initialization
            // goes on; for other server types a present demo folder only causes a warning.
            if (LantavoNewToolsPortable.IsOfflineWithPrint(_serverType))
            {
                if (sourceDirInfo.Exists)
                {
                    try
                    {
                        LantavoTracer.TraceInfo("Initial copy of demo printer from '{0}' to '{1}'.", sourceDirectory, destinationDirectory);
                        if (Directory.Exists(destinationDirectory))
                        {
                            Directory.Delete(destinationDirectory, true);
                            LantavoTracer.TraceInfo("Successfully deleted old printer data.");
                        }
                        LantavoNewTools.CheckOrCreateDirectory(destinationDirectory);
                        LantavoNewTools.Copy(sourceDirInfo, destinationDirectory, true, true);
                        LantavoTracer.TraceInfo("Successfully copied the demo printer data.");
                    }
                    catch (IOException copyException)
                    {
                        LantavoTracer.TraceError("Could not copy data over from '{0}' to '{1}': {2}",
                          sourceDirectory, destinationDirectory, copyException.MessageAndType());
                    }
                }
                else
                {
                    LantavoTracer.TraceError("The demo printer directory '{0}' does not exist although server type is {1}.", sourceDirectory, _serverType);
                }
            }
            else if (sourceDirInfo.Exists)
            {
                LantavoTracer.TraceWarning("The demo printer directory '{0}' exists although server type is {1} but not {2}.", sourceDirectory, _serverType, LantavoServerType.OfflineWithPrint);
            }
        }

        private void CreateStaticPrinterDirectory()
        {
            string destinationDirectory = _serverSetting.StaticPrinterDirectory; // Always ProgramData
            // Seeds only on first start: if the static directory already exists nothing is copied,
            // so packages installed later are not overwritten by the bundled StaticPrinter
            // content.
            if (!Directory.Exists(destinationDirectory))
            {
                LantavoNewTools.CheckOrCreateDirectory(destinationDirectory);
                string sourceDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StaticPrinter"); // Always Application Directory

                try
                {
                    DirectoryInfo sourceDirInfo = new DirectoryInfo(sourceDirectory);

                    LantavoTracer.TraceInfo("Initial copy of static printer from '{0}' to '{1}'.", sourceDirectory, destinationDirectory);

                    if (sourceDirInfo.Exists)
                    {
                        LantavoNewTools.Copy(sourceDirInfo, destinationDirectory, true, true);

                        LantavoTracer.TraceInfo("Successfully copied the static printer data.");
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("The static printer source path '{0}' does not exist.", sourceDirectory);
                    }
                }
                catch (IOException copyException)
                {
                    LantavoTracer.TraceError("Could not copy data over from '{0}' to '{1}': {2}",
                        sourceDirectory, destinationDirectory, copyException.MessageAndType());
                }
            }
        }

        private void GetAllAvailablePrinters()
        {
            _availablePrintersReaderWriterLock.EnterWriteLock();
            try
            {
                // The list is rebuilt from scratch. Each top-level subfolder of the static
                // directory is one package folder; files directly in the static directory, such as
                // MediaTypeSlots.XML, are not read as definitions.
                _availablePrinterInfos.Clear();
                foreach (string directory in Directory.GetDirectories(StaticPrinterDirectory, "*.*", SearchOption.TopDirectoryOnly))
                {
                    _availablePrinterInfos.AddRange(LoadAvailablePrinterFromDirectory(directory));
                }
                _printerModuleManager.CleanupPrinterInfoReaders();
            }
            finally
            {
                _availablePrintersReaderWriterLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Loads the available printers  from the given directory.
        /// </summary>
        /// <param name="directory">The directory which must contain available printer .XML files only.</param>
        /// <returns>The newly loaded printers.</returns>
        private IEnumerable<LantavoPrinterInfo> LoadAvailablePrinterFromDirectory(string directory)
        {
            List<LantavoPrinterInfo> modelList = new List<LantavoPrinterInfo>();
            foreach (string file in LantavoNewTools.EnumerateFiles(directory, "xml").ToArray())
            {
                // Each definition read successfully is also registered with the printer module
                // manager; unreadable files yield null and are skipped.
                LantavoPrinterInfo newInfo = ReadAvailablePrinter(file);
                if (newInfo != null)
                {
                    modelList.Add(newInfo);
                    _printerModuleManager.RegisterPrinter(newInfo);
                }
            }
            return modelList;
        }

        private LantavoPrinterInfo ReadAvailablePrinter(string file, bool insertDefaultPaths = true)
        {
            LantavoPrinterInfo info = null;

            try
            {
                string directoryPath = Path.GetDirectoryName(file);
                var xmlHeader = LantavoXmlManager.GetXmlHeader(file);

                // Definitions whose header names no reader module are deserialized directly, with
                // the OpenApi printer state type added as known type; otherwise the named reader
                // module parses the file.
                if (string.IsNullOrEmpty(xmlHeader?.ReaderModule?.Name))
                {
                    //old Code, for compatibility
                    Type[] types = { typeof(LantavoPrinterStatePrinterSpecificOpenApi) };
                    XmlSerializer serializer = new XmlSerializer(typeof(LantavoPrinterInfo), types);
                    info = LantavoXmlManager.XmlToEntity<LantavoPrinterInfo>(file, serializer);
                }
                else
                {
                    info = _printerModuleManager.ReadPrinterInfo(xmlHeader.ReaderModule.Name, file);
                }

                if (info != null)
                {
                    LantavoPrinterInfoTemplate template = info.Template;
                    if (template != null)
                    {
                        // All template paths become absolute relative to the definition's folder.
                        // Example for "D:\Static\Model\m.xml": MediaPath "Media" becomes
                        // "D:\Static\Model\Media"; an empty BidiPath stays empty; an empty
                        // ResourcePath becomes "D:\Static\Model\Resources" only when
                        // insertDefaultPaths is true, and MediaTemplatesPath likewise defaults to
                        // "MediaTemplates".
                        template.BasePath = directoryPath;
                        template.MediaPath = Path.Combine(directoryPath, template.MediaPath);

                        if (!String.IsNullOrEmpty(template.BidiPath))
                        {
                            template.BidiPath = Path.Combine(directoryPath, template.BidiPath);
                        }
                        else
                        {
                            template.BidiPath = String.Empty;
                        }

                        if (!String.IsNullOrEmpty(template.ResourcePath))
                        {
                            template.ResourcePath = Path.Combine(directoryPath, template.ResourcePath);
                        }
                        else if (insertDefaultPaths)
                        {
                            template.ResourcePath = Path.Combine(directoryPath, RESOURCES_PATH);
                        }

                        if (!String.IsNullOrEmpty(template.MediaTemplatesPath))
                        {
                            template.MediaTemplatesPath = Path.Combine(directoryPath, template.MediaTemplatesPath);
                        }
                        else if (insertDefaultPaths)
                        {
                            template.MediaTemplatesPath = Path.Combine(directoryPath, MEDIATEMPLATES_PATH);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Missing Template-object for available printer ({0})", info);
                    }

                    // An available definition starts without reported state, whatever the file
                    // contained.
                    info.PrinterStateInfo.ResetContent(LantavoUpdateMode.ReplaceIfChanged);
                }
            }
            catch (SerializationException)
            {
                // Invalid definitions are logged at info level and yield null, which callers skip.
                LantavoTracer.TraceInfo(DorraRoResource.PrinterInfoXmlNotValid, file);
                info = null;
            }
            catch (ArgumentNullException)
            {
                LantavoTracer.TraceInfo(DorraRoResource.PrinterInfoXmlNotValid, file);
                info = null;
            }

            return info;
        }

        [LantavoTraceEntryExit]
        private void UpdateTargetAvailability(bool available, long targetId, bool notifyOtherClients)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            ILantavoTarget targetToSet = null;
            try
            {
                // Single throws when no target or several targets share the ID; that becomes
                // ArgumentException.
                targetToSet = _targets.Single(x => x.Id == targetId);
            }
            catch (InvalidOperationException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e, "The target with ID '{0} could not be found.", targetId);
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("There is no installed target for the ID '{0}'.", targetId), "targetId");
            }

            // Nothing happens if the flag already has the requested value, so a repeated logon
            // raises no extra events.
            if (targetToSet.IsAvailable != available)
            {
                targetToSet.IsAvailable = available;
                // notifyOtherClients is false on logoff, where the caller queues the Printer
                // change notice itself.
                if (notifyOtherClients)
                {
                    _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Component);
                }
                OnTargetChanged(new LantavoTargetChangedEventArgs(targetId, LantavoTargetChangeTypes.Availability));
            }
        }



        /// <summary>
        /// Loads the MediaType Slots from file and adds the ones available in CoM-server to the host printer.
        /// </summary>
        /// <param name="hostPrinter">The hostprinter to which the media slots will be added.</param>
        private void LoadMediaSlotsAndAddToPrinter(LantavoInstalledPrinter hostPrinter)
        {
            LantavoMediaTypeSlots mediaTypeSlots = null;
            try
            {
                mediaTypeSlots = LantavoXmlManager.XmlToEntity<LantavoMediaTypeSlots>(Path.Combine(StaticPrinterDirectory, MediaSlotFileName), new XmlSerializer(typeof(LantavoMediaTypeSlots)));

                // An invalid or unreadable slot file falls back to an empty valid instance, so the
                // host printer always ends up with a slot object.
                if (!mediaTypeSlots.IsValid())
                {
                    LantavoTracer.TraceError("Media slot XML is not valid");
                    mediaTypeSlots = null;
                }
            }
            catch (SerializationException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e);
                mediaTypeSlots = null;
            }

            if (mediaTypeSlots == null)
            {
                mediaTypeSlots = LantavoMediaTypeSlots.EmptyValidInstance();
            }

            // Only slots the printer can adjust are kept. Example: MaximumMediaAdjustment 3 with
            // slots 1 to 5 keeps slots 1, 2 and 3.
            var availableSlots = mediaTypeSlots.Entry.Where(slot => slot.SlotNumber <= hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.MaximumMediaAdjustment);

            mediaTypeSlots.Entry.ClearAndAdd(availableSlots.ToList());

            hostPrinter.MediaTypeSlots = mediaTypeSlots;
        }

        private LantavoInstalledPrinter UpgradePrinter(LantavoInstalledPrinter source)
        {
            LantavoInstalledPrinter upgradedPrinter = null;

            // The installed printer is matched to an available definition by template ID; without
            // a match it stays as is and null is returned.
            var printerModelTarget = _availablePrinterInfos.FirstOrDefault(x => x.Template.Id == source.Template.Id);
            if (printerModelTarget != null)
            {
                Version versionInstalled = new Version(source.LantavoHeader.XmlFile.Version);
                Version versionAvailable = new Version(printerModelTarget.LantavoHeader.XmlFile.Version);

                // Any version difference triggers the rebuild, higher or lower: installed 2.0 with
                // available 1.9 also yields a new object. Equal versions return null.
                if (!versionInstalled.Equals(versionAvailable))
                {
                    // A fresh printer is built from the definition, and the user-configured
                    // fields, paths, connections and current state are carried over, so the result
                    // keeps the old ID and can replace the old object in _targets.
                    upgradedPrinter = printerModelTarget.ToInstalledPrinter();

                    // Remember configured settings
                    upgradedPrinter.DisplayName = source.DisplayName;
                    upgradedPrinter.Id = source.Id;
                    upgradedPrinter.IsHostPrinter = source.IsHostPrinter;
                    upgradedPrinter.IsGuestPrinter = source.IsGuestPrinter;
                    upgradedPrinter.IsPaused = source.IsPaused;
                    upgradedPrinter.PrintServiceId = source.PrintServiceId;
                    upgradedPrinter.DefaultColorMediaId = source.DefaultColorMediaId;
                    upgradedPrinter.DefaultMonoMediaId = source.DefaultMonoMediaId;
                    upgradedPrinter.Placement.Merge(source.Placement);
                    upgradedPrinter.ExitTrayConfiguration.Merge(source.ExitTrayConfiguration);
                    upgradedPrinter.MediaTypeSlots = source.MediaTypeSlots;
                    upgradedPrinter.Template.BasePath = source.Template.BasePath;
                    upgradedPrinter.Template.BidiPath = source.Template.BidiPath;
                    upgradedPrinter.Template.ResourcePath = source.Template.ResourcePath;
                    upgradedPrinter.Template.MediaTemplatesPath = source.Template.MediaTemplatesPath;
                    upgradedPrinter.Connections.UpdateFrom(source.Connections);

                    // Remember current printstate
                    upgradedPrinter.PrinterStateInfo.Merge(source.PrinterStateInfo, LantavoUpdateMode.AppendAndReplace);
                    LantavoTracer.TraceInfo("Upgraded printer {0} (Template ID {1}) from version {2} to {3}", source.DisplayName, source.Template.Id, versionInstalled, versionAvailable);
                }
                else
                {
                    LantavoTracer.TraceInfo("No installed printer update needed for {0}, both at version {1}", source.DisplayName, versionInstalled);
                }
            }
            else
            {
                LantavoTracer.TraceError("Cannot find source for installed printer {0} (Template ID {1})", source.DisplayName, source.Template.Id);
            }

            return upgradedPrinter;
        }

        private static bool IsDowngradeVersion(string oldNumber, string newNumber)
        {
            // True only when the new version is strictly lower: ("2.1", "2.0") is a downgrade,
            // ("2.0", "2.0") is not. A malformed version string throws from the Version
            // constructor.
            Version newVersion = new Version(newNumber);
            return newVersion.CompareTo(new Version(oldNumber)) < 0;
        }

        /// <summary>
        /// Serializes the target file after a collection update.
        /// </summary>
        [LantavoTraceEntryExit]
        private void Targets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                string filePath = string.Empty;
                // Removed and replaced printers lose their XML file first; then every remaining
                // installed printer is written again, so a replaced printer with the same ID gets
                // its file back from the new object. Any exception is traced and not rethrown, so
                // a failed save never breaks the list change.
                if (e.OldItems != null)
                {
                    foreach (object old in e.OldItems)
                    {
                        LantavoInstalledPrinter target = old as LantavoInstalledPrinter;
                        if (target != null)
                        {
                            filePath = Path.Combine(_printerDirectory, target.Id.ToString(CultureInfo.InvariantCulture) + ".XML");
                            if (File.Exists(filePath))
                            {
                                try
                                {
                                    File.Delete(filePath);
                                }
                                catch (Exception ex)
                                {
                                    LantavoTracer.TraceWarning("The target {0} could not be deleted from disc.", target.DisplayName);
                                    LantavoTracer.TraceException(ex);
                                }
                            }
                        }
                    }
                }

                foreach (ILantavoTarget target in _targets)
                {
                    SaveTarget(target);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Handles the ClientLogOn event of the sessionManager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="LantavoClientLogOnOffEventArgs"/> instance containing the event data.</param>
        private void SessionManager_ClientLogOn(object sender, LantavoClientLogOnOffEventArgs e)
        {
            try
            {
                // Only print service clients (LocalPrinter flag) are handled; they receive every
                // printer already bound to their client ID.
                if (e != null && e.ClientType.HasFlag(LantavoClientTypes.LocalPrinter))
                {
                    List<LantavoInstalledPrinter> printerToSet = InstalledPrinters.Where(x => x.PrintServiceId == e.ClientId).ToList();

                    if (HostPrinter != null)
                    {
                        // The host printer is also claimed by the connecting service when it has
                        // no service yet, or when it is bound to another service that is not
                        // active. Example: host bound to A, A is gone, B logs on, so the host is
                        // rebound to B. If the host is already bound to this client, the query
                        // above has it and it is not added twice.
                        if (HostPrinter.PrintServiceId.Equals(Guid.Empty) || !HostPrinter.PrintServiceId.Equals(e.ClientId) && !_sessionManager.GetActivePrintServiceInfos().Select(x => x.ClientId).ToList().Contains(HostPrinter.PrintServiceId))
                        {
                            HostPrinter.PrintServiceId = e.ClientId;
                            printerToSet.Add(HostPrinter);
                        }
                    }

                    foreach (LantavoInstalledPrinter printer in printerToSet)
                    {
                        // Each printer is sent to the service as a deep clone, then marked
                        // available with a Component change notice to all clients.
                        _callbackManager.Execute(e.ClientId, service => service.OnServiceAddPrinter(new LantavoPrinterChangedEventArgs(printer.DeepClone())));
                        UpdateTargetAvailability(true, printer.Id, true);
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Handles the ClientLogOff event of the sessionManager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="LantavoClientLogOnOffEventArgs"/> instance containing the event data.</param>
        private void SessionManager_ClientLogOff(object sender, LantavoClientLogOnOffEventArgs e)
        {
            try
            {
                if (e.ClientType.HasFlag(LantavoClientTypes.LocalPrinter))
                {
                    foreach (LantavoInstalledPrinter printer in InstalledPrinters.Where(x => x.PrintServiceId == e.ClientId))
                    {
                        // The host printer keeps its last state when its service disconnects;
                        // other printers lose their reported state.
                        if (!printer.IsHostPrinter)
                        {
                            printer.PrinterStateInfo.ResetContent(LantavoUpdateMode.ReplaceIfChanged);
                        }

                        OnTargetChanged(new LantavoTargetChangedEventArgs(printer.Id, LantavoTargetChangeTypes.Changed));
                        // Marked unavailable without a separate client notice; the Printer change
                        // notice follows directly.
                        UpdateTargetAvailability(false, printer.Id, false);
                        // no need to sync client after this function, as they will get a state sync from disconnection
                        _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Printer);
                        LantavoTracer.TraceInfo("The printer '{1}' with ID '{0}' was set unavailable because its print service client was disconnected.", printer.Id, printer.DisplayName);
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void HistoryQueueSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only SecureFileShredding is forwarded, and only to a host printer with OpenApi
                // state; the value is read from the server settings, not from the event arguments.
                if (e.PropertyName == "SecureFileShredding" && this.HostPrinter != null && HostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi != null)
                {
                    HostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Setting.SecureFileShredding =
                            _settingManager.ServerSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding;

                    LantavoTracer.TraceInfo("HostManager: Set Secure File Shredding of host printer to {0}", _settingManager.ServerSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);

                    _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Printer);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion

        #region ILantavoTargetManager Members

        #region LantavoTargetProvider

        /// <summary>
        /// Adapter handed to _providers in Initialize so other components can query targets by ID;
        /// every lookup goes through a fresh Targets snapshot of the manager.
        /// </summary>
        private class LantavoTargetProviderHelper : ILantavoTargetProvider
        {
            #region Construction and destruction

            private LantavoTargetManager _targetManager;

            public LantavoTargetProviderHelper(LantavoTargetManager targetManager)
            {
                _targetManager = targetManager;
            }


            #endregion

            #region ILantavoTargetProvider interface implementation

            /// <summary>
            /// Observable Collection of changable targets ref. <see cref="ILantavoTarget"/> object type
            /// </summary>
            public ObservableCollection<ILantavoTarget> Targets
            {
                // Each read wraps a new snapshot in a new ObservableCollection; changes to it do
                // not reach the manager's list.
                get { return new ObservableCollection<ILantavoTarget>(_targetManager.Targets); }
            }

            /// <summary>
            /// Target your instance of ref. <see cref="ILantavoTarget"/> object type
            /// </summary>
            /// <param name="targetId">The id of the target.</param>
            /// <returns></returns>
            public ILantavoTarget GetTargetById(long targetId)
            {
                // Unknown IDs yield null; each call copies the target list once more.
                return Targets.FirstOrDefault(x => x.Id == targetId);
            }

            /// <summary>
            /// Maximum size of the printer in plain mm up to printer internal maximum size.
            /// </summary>
            /// <param name="targetId">The ID of the target to get the printer from.</param>
            /// <param name="mediaIdentifier">Contains the IDs to identify the media.</param>
            /// <returns>Tuple in plain mm.</returns>
            public LantavoMillimeterSizePlain GetMaximumSize(long targetId, LantavoMediaIdentifier mediaIdentifier)
            {
                if (mediaIdentifier == null)
                {
                    throw new ArgumentNullException("mediaIdentifier");
                }

                LantavoMillimeterSizePlain result = null;
                LantavoInstalledPrinter installedPrinter = GetTargetById(targetId) as LantavoInstalledPrinter;

                if (installedPrinter != null)
                {
                    result = installedPrinter.GetMaximumSize(mediaIdentifier.GetMediaIdAsString());
                }
                else
                {
                    // A target that is not an installed printer (unknown ID, cluster or queue)
                    // yields a 0 by 0 size.
                    result = new LantavoMillimeterSizePlain(0, 0);
                }

                return result;
            }

            /// <summary>
            /// Maximum size of the printer in plain mm up to maxSize and printer internal maximum size.
            /// </summary>
            /// <param name="targetId">The ID of the target to get the printer from.</param>
            /// <param name="mediaIdentifier">Contains the IDs to identify the media.</param>
            /// <param name="mediaSizeId">the currently selected medium size id</param>
            /// <param name="feederType">Selected feeder type by user</param>
            /// <returns>Tuple in plain mm.</returns>
            public LantavoMillimeterSize GetMaximumSize(long targetId, LantavoMediaIdentifier mediaIdentifier, int mediaSizeId, LantavoFeederType feederType, bool? doCropOnPrinterMargins)
            {
                LantavoMillimeterSize maxSize = null;
                LantavoInstalledPrinter printer = GetTargetById(targetId) as LantavoInstalledPrinter;

                if (printer != null)
                {
                    // Starts from the printer's maximum size and narrows it. A media size ID found
                    // among the printer's media sizes caps width and height; otherwise the widest
                    // size from GetAvailableSizes does. Example: maximum 1000 x 2000 with widest
                    // roll 914 x 50000 gives 914 x 2000.
                    maxSize = new LantavoMillimeterSize { Width = printer.MaximumSize.X, Height = printer.MaximumSize.Y };

                    var mediaSize = printer.PrinterStateInfo.MediaSizes.MediaSizes.FirstOrDefault(x => x.Id == mediaSizeId);

                    // check internal sizes
                    if (mediaSize == null)
                    {
                        var possibleSizes = printer.GetAvailableSizes(mediaIdentifier?.GetMediaIdAsString(), feederType, mediaSizeId) ?? new LantavoMillimeterSizePlain[] {};

                        // By definition, pick print maximum roll size as only one support. Take the the roll size with the maximum width.
                        var rollSize = possibleSizes.OrderByDescending(x => x.Width).FirstOrDefault();

                        if (rollSize != null)
                        {
                            maxSize.Width = Math.Min(maxSize.Width, rollSize.Width);
                            maxSize.Height = Math.Min(maxSize.Height, rollSize.Height);
                            LantavoTracer.TraceInfo("Automatic paneling: Using roll width {0} as largest currently possible", rollSize.Width);
                        }
                        else
                        {
                            LantavoTracer.TraceInfo("Automatic paneling: Using width {0} as largest size possible by printer", maxSize.Width);
                        }
                    }
                    else
                    {
                        maxSize.Width = Math.Min(maxSize.Width, mediaSize.X);
                        maxSize.Height = Math.Min(maxSize.Height, mediaSize.Y);
                        LantavoTracer.TraceInfo("Automatic paneling: Using roll width {0} as set by user", mediaSize.X);
                    }

                    // With a value, the printer border is subtracted: true uses the print margin,
                    // false the physical margin, null subtracts nothing. Example: 914 wide with 5
                    // left and 5 right gives 904.
                    if (doCropOnPrinterMargins != null)
                    {
                        var border = printer.PrinterMillimeterBorder(doCropOnPrinterMargins.Value ? LantavoMarginType.PrintMargin : LantavoMarginType.PhysicalMargin);
                        maxSize.Width -= border.Left + border.Right;
                        maxSize.Height -= border.Top + border.Bottom;
                    }
                }
               // Null when the target is not an installed printer.
               return maxSize;
            }

            public IEnumerable<LantavoMillimeterSizePlain> GetSizes(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoFeederType feederType, int mediaSizeId)
            {
                if (mediaIdentifier == null)
                {
                    throw new ArgumentNullException("mediaIdentifier");
                }

                // Unknown IDs and non-printer targets yield null instead of a list.
                return (GetTargetById(targetId) as LantavoInstalledPrinter)?.GetSizes(mediaIdentifier.GetMediaIdAsString(), feederType, mediaSizeId);
            }

            public IEnumerable<LantavoMillimeterSizePlain> GetAvailableSizes(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoFeederType feederType, int mediaSizeId)
            {
                if (mediaIdentifier == null)
                {
                    throw new ArgumentNullException("mediaIdentifier");
                }

                return (GetTargetById(targetId) as LantavoInstalledPrinter)?.GetAvailableSizes(mediaIdentifier.GetMediaIdAsString(), feederType, mediaSizeId);
            }

            public IEnumerable<LantavoMillimeterSizePlain> GetPossibleSizes(long targetId, LantavoFeederType feederType, int mediaSizeId)
            {
                return (GetTargetById(targetId) as LantavoInstalledPrinter)?.GetPossibleSizes(feederType, mediaSizeId);
            }

            /// <summary>
            /// Gets the printer border.
            /// </summary>
            /// <param name="targetId">The ID of the target to get the printer from.</param>
            /// <param name="marginType">The get behavior for effective values.</param>
            public LantavoMillimeterBorder GetPrinterBorder(long targetId, LantavoMarginType marginType)
            {
                LantavoInstalledPrinter printer = GetTargetById(targetId) as LantavoInstalledPrinter;

                if (printer != null)
                {
                    var printerMillimeterBorder = printer.PrinterMillimeterBorder(marginType);

                    return new LantavoMillimeterBorder(printerMillimeterBorder.Top, printerMillimeterBorder.Left, printerMillimeterBorder.Bottom, printerMillimeterBorder.Right);
                }

                // Non-printer targets get an all-zero border.
                return new LantavoMillimeterBorder(0, 0, 0, 0);
            }

            /// <summary>
            /// Gets the placement object. 
            /// </summary>
            /// <param name="targetId">The target id.</param>
            /// <returns></returns>
            public LantavoPlacement GetPlacement(long targetId)
            {
                LantavoInstalledPrinter printer = GetTargetById(targetId) as LantavoInstalledPrinter;

                if (printer != null)
                {
                    return printer.Placement;
                }

                // Non-printer targets get a new default placement with automatic rotation off and
                // MaximumWastage -1; for a printer its own placement object is returned.
                return new LantavoPlacement{ AnchorRoll = LantavoAnchorRoll.Default, AutoRotation = LantavoAutoRotation.Off, MaximumWastage = -1 };

            }
            #endregion

        }

        #endregion
        #endregion
        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        private void Dispose(bool disposing)
        {
            // Runs once; later calls do nothing. Afterwards the guarded public methods throw
            // ObjectDisposedException, and the disposed reader/writer locks can no longer be
            // entered.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_targets != null)
                    {
                        _targets.CollectionChanged -= Targets_CollectionChanged;
                    }

                    if (_availablePrintersReaderWriterLock != null)
                    {
                        _availablePrintersReaderWriterLock.Dispose();
                    }

                    if (_targetsReaderWriterLock != null)
                    {
                        _targetsReaderWriterLock.Dispose();
                    }

                    if (_sessionManager != null)
                    {
                        _sessionManager.ClientLogOn -= SessionManager_ClientLogOn;
                        _sessionManager.ClientLogOff -= SessionManager_ClientLogOff;
                    }
                }
                _disposed = true;
            }
        }

        [LantavoTraceEntryExit]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
