/*
 * Keeps the server's job templates in three places: an in-memory dictionary of working templates,
 * a list of built-in default templates built on demand, and persistent storage reached through
 * LantavoJobTemplateStorage. Callers construct it with injected managers, call Initialize once,
 * and then use the public methods, nearly all of which first check the disposed and initialized
 * state. GetTemplate looks in the working templates first, then in storage, then in the defaults.
 * The defaults depend on presets and on the host printer. A relevant preset change clears them so
 * the next lookup rebuilds them, a removed target revalidates them, and a target or media change
 * reapplies media to them. Dispose detaches the event handlers and releases the locks.
 */
namespace De.Lantavo.Server.Logic {
    using De.DorraRo;
    using De.DorraRo.FileSystem;
    using De.DorraRo.Model;
    using De.Lantavo.Persistence;
    using De.Lantavo.Printer;
    using Ninject;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading;

	/// <summary>
	/// Manages the job templates on the server.
	/// </summary>
	public class LantavoTemplateManager : ILantavoTemplateManager, IDisposable {
        #region Fields

        /// <summary>
        /// Fixed ids give each built-in default template the same identity every time the list is
        /// rebuilt, so a client holding one of these ids can still find it through GetTemplate
        /// after the defaults were cleared and recreated.
        /// </summary>
        private readonly Guid _defaultCopyMonoTemplateId = new Guid("D98472EA-A33F-41B7-BA50-3ABF6C45A94E");
        private readonly Guid _defaultCopyColorTemplateId = new Guid("A5222E83-4548-4FD9-ABB7-45368223F7AC");
        private readonly Guid _defaultPrintColorTemplateId = new Guid("C2641137-5679-4844-ACF5-2D75E597D7E5");
        private readonly Guid _defaultPrintMonoTemplateId = new Guid("9A2A15E2-B52F-4FB0-9CB5-D182790FC0F9");
        private readonly Guid _defaultScanMonoTemplateId = new Guid("94801EA0-F47B-419C-BD47-B6F67252BC06");
        private readonly Guid _defaultScanColorTemplateId = new Guid("C1545EBA-A34B-401F-8951-158CB926919B");
        private readonly Guid _defaultInfoSheetTemplateId = new Guid("B983129C-E465-45DE-AEEA-8C1757C39BE3");
        private readonly Guid _defaultFileRenamingTemplateId = new Guid("B5227CD0-B4D1-4472-958C-9D3B17D82769");
        /// <summary>
        /// Read once from the server settings in the constructor and handed to the template storage
        /// in Initialize.
        /// </summary>
        private readonly string _databaseDirectory;

        /// <summary>
        /// Working templates are per-job copies held only in memory, keyed by a generated id or by
        /// an id the caller supplies. Only RetireWorkingTemplate removes entries. Reads and writes
        /// go through _workingTemplatesLock.
        /// </summary>
        private readonly Dictionary<Guid, LantavoJobItem> _workingTemplates = new Dictionary<Guid, LantavoJobItem>();
        private readonly ReaderWriterLockSlim _workingTemplatesLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Built by CreateDefaultTemplates only while the list is empty. It is emptied by
        /// Preset_PropertyChanged and trimmed by ValidateDefaultTemplates.
        /// </summary>
        private readonly List<LantavoJobTemplate> _defaultTemplates = new List<LantavoJobTemplate>();
        /// <summary>
        /// Set from the return value of CreateDefaultTemplates. Reset to false when a preset change
        /// clears the defaults, and by ValidateDefaultTemplates when no valid default remains.
        /// </summary>
        private bool _defaultTemplatesCreated = false;
        private readonly ReaderWriterLockSlim _defaultTemplatesLock = new ReaderWriterLockSlim();

        private readonly ILantavoTargetManager _targetManager;
        private readonly ILantavoMediaManager _mediaManager;
        private readonly ILantavoPresetManager<LantavoFileFormatOutputPreset> _outputFileTypeManager;
        private readonly ILantavoPresetManager<LantavoScanQualityPreset> _scanQualityPresetManager;
        private readonly ILantavoStampPresetManager _stampPresetManager;
        /// <summary>
        /// Built in the constructor from the injected managers. Supplies the job file structures
        /// for new templates and the list of default presets that every template builder registers.
        /// </summary>
        private LantavoJobItemHelper _jobItemHelper;
        private readonly ILantavoSessionManager _sessionManager;

        private readonly ILantavoPresetManager<LantavoPrintQualityPreset> _printQualityPresetManager;
        /// <summary>
        /// Presets whose PropertyChanged event this instance subscribes to. RegisterPreset adds
        /// each preset at most once, and ClearRegisteredPresets detaches and empties them all
        /// during Dispose.
        /// </summary>
        private readonly List<ILantavoListEntry> _usedPresets = new List<ILantavoListEntry>();
        private readonly ReaderWriterLockSlim _usedPresetsLock = new ReaderWriterLockSlim();

        private bool _disposed = false;
        #endregion

		#region Properties
		/// <summary>
		/// Set to true by Initialize and never reset. The public methods except
		/// CalculateUserTemplateSubsetList throw while it is false.
		/// </summary>
		public bool Initialized { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// The session and setting managers are required. The target manager is optional, but when
        /// it is given the media manager must be given too, because both events are subscribed and
        /// default media is applied through it. The other managers are stored or passed on without
        /// a null check.
        /// </summary>
        [Inject]
		[LantavoTraceEntryExit]
		public LantavoTemplateManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager, ILantavoTargetManager targetManager, ILantavoMediaManager mediaManager, ILantavoPageSizeManager pageSizeManager, ILantavoColorProfileProvider colorProfileProvider, ILantavoPresetManager<LantavoPrintQualityPreset> printQualityPresetManager, ILantavoPresetManager<LantavoScanQualityPreset> scanQualityPresetManager, ILantavoPresetManager<LantavoFileFormatOutputPreset> outputFileTypeManager, ILantavoPresetManager<LantavoHpglPreset> hpglPresetManager, ILantavoPresetManager<LantavoPsPreset> postscriptPresetManager, ILantavoStampPresetManager stampPresetManager, ILantavoPresetManager<LantavoFoldingPreset> foldingPresetManager, ILantavoPresetManager<LantavoTechnicalLabelPreset> technicalLabelPresetManager) {
            if (sessionManager == null) {
                throw new ArgumentNullException("sessionManager");
            }
            if (settingManager == null) {
                throw new ArgumentNullException("settingManager");
            }
            if (mediaManager == null && targetManager != null) {
                throw new ArgumentNullException("mediaManager");
            }

            _sessionManager = sessionManager;
            _targetManager = targetManager;
            _mediaManager = mediaManager;
            _outputFileTypeManager = outputFileTypeManager;
            _scanQualityPresetManager = scanQualityPresetManager;
            _printQualityPresetManager = printQualityPresetManager;
            _stampPresetManager = stampPresetManager;


            // Subscribes only when a target manager exists. Dispose unsubscribes under the same
            // condition, so the two stay paired.
            if (_targetManager != null) {
                _targetManager.TargetChanged += TargetManager_TargetChanged;
                _mediaManager.MediaInfosChanged += MediaManager_MediaInfosChanged;
            }

            _jobItemHelper = new LantavoJobItemHelper(_mediaManager, _targetManager, pageSizeManager, colorProfileProvider, _printQualityPresetManager, hpglPresetManager, postscriptPresetManager, stampPresetManager, foldingPresetManager, technicalLabelPresetManager);
            _databaseDirectory = settingManager.ServerSetting.DatabaseDirectory;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Must be called exactly once before the other members are used. A second call throws
        /// InvalidOperationException, and a call after Dispose throws ObjectDisposedException.
        /// </summary>
        [LantavoTraceEntryExit]
        public void Initialize() {
            if (_disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (Initialized) {
                throw new InvalidOperationException(DorraRoResource.SingletonAlreadyInitialized.ExceptionFormat(GetType().FullName));
            }

            // Hands the storage its directory together with the FixupTemplate callback, so the
            // storage can run that per-template correction.
            LantavoJobTemplateStorage.Initialize(_databaseDirectory, FixupTemplate);

            // Set before the defaults are built. If CreateDefaultTemplates fails with an exception
            // it does not catch, the manager still counts as initialized, and later lookups retry
            // the build.
            Initialized = true;

            // Defaults are built now only when there is no target manager, which leaves just the
            // scan and renaming templates, or when a host printer is already known. Otherwise the
            // build is deferred to the first default or template lookup.
            if (_targetManager == null || _targetManager.HostPrinter != null) {
                _defaultTemplatesCreated = CreateDefaultTemplates();
            }
        }

        /// <summary>
        /// Returns the storage's subsets of stored templates whose type is Template. Working,
        /// default and last-used templates are excluded, and no disposed or initialized check is
        /// made.
        /// </summary>
        [LantavoTraceEntryExit]
        public IReadOnlyList<LantavoJobTemplateSubset> CalculateUserTemplateSubsetList() {
            return LantavoJobTemplateStorage.CalculateJobTemplateSubsetList(x => x.TemplateType == LantavoTemplateType.Template);
        }

        /// <summary>
        /// Returns the first default template whose job type contains every bit of jobType together
        /// with the Template bit, building the defaults first if needed. If the first search finds
        /// nothing, it runs the build once more, which only does work when the list is empty, and
        /// then searches again. The result is null when nothing matches.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoJobTemplate GetDefaultTemplate(LantavoJobTypes jobType) {
            LantavoJobTemplate tmpTemplate = null;

            if (_disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized) {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            // Callers must pass the concrete job type. Unknown or a type already carrying the
            // Template bit yields null, because the Template bit is added by the match itself.
            if (jobType == LantavoJobTypes.Unknown || jobType.HasFlag(LantavoJobTypes.Template)) {
                return null;
            }

            if (!_defaultTemplatesCreated) {
                // A failed build here is ignored, and the lookup below simply runs over whatever
                // defaults exist.
                try {
                    _defaultTemplatesCreated = CreateDefaultTemplates();
                }
                catch (InvalidOperationException) {
                }
            }

            tmpTemplate = _defaultTemplates.FirstOrDefault(x => x.JobItem.JobType.HasFlag(jobType) && x.JobItem.JobType.HasFlag(LantavoJobTypes.Template));
            if (tmpTemplate == null) {
                _defaultTemplatesCreated = CreateDefaultTemplates();
                tmpTemplate = _defaultTemplates.FirstOrDefault(x => x.JobItem.JobType.HasFlag(jobType) && x.JobItem.JobType.HasFlag(LantavoJobTypes.Template));
            }
            
            return tmpTemplate;
        }

        /// <summary>
        /// Searches the working templates, then storage, then the defaults by their fixed ids, in
        /// that order, and logs an error when none has the id. A working template is returned as a
        /// new Job-type wrapper around the same job item the dictionary holds, so changes made
        /// through its JobItem alter the working entry. Any template found gets at least one page
        /// through FixupJobPages.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoJobTemplate GetTemplate(Guid templateId) {
            if (_disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized) {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            LantavoJobTemplate template = null;

			_workingTemplatesLock.EnterReadLock();
			try {
				if (_workingTemplates.TryGetValue(templateId, out var jobItem)) {
					template = new LantavoJobTemplate(jobItem, templateId, LantavoTemplateType.Job);
				}
			}
			finally { _workingTemplatesLock.ExitReadLock(); }

            if (template == null) {
                template = LantavoJobTemplateStorage.RetrieveJobTemplate(templateId);
            }
            if (template == null) {
                // Builds the defaults lazily, so their fixed ids resolve even before any default
                // lookup has happened.
                if (!_defaultTemplatesCreated) {
                    _defaultTemplatesCreated = CreateDefaultTemplates();
                }
                template = _defaultTemplates.FirstOrDefault(x => x.Id == templateId);
            }
            if (template == null) {
                LantavoTracer.TraceError("No template with id {0} found", templateId);
            }
            else {
                FixupJobPages(template.JobItem);
            }

            return template;
        }

        /// <summary>
        /// Applies jobItem's settings to the template that GetTemplate resolves for the id, working
        /// in place on the object GetTemplate returns. This method makes no storage write. An
        /// unknown id instead registers a new working template under that id. Both paths return
        /// true.
        /// </summary>
        [LantavoTraceEntryExit]
        public bool UpdateTemplate(Guid templateId, LantavoJobItem jobItem) {
            if (_disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized) {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (jobItem == null) {
                throw new ArgumentNullException("jobItem");
            }

            var tmpTemplate = GetTemplate(templateId);
            if (tmpTemplate == null) {
                // The caller's job item itself becomes the working entry, so the caller and this
                // manager share the object afterwards.
                tmpTemplate = new LantavoJobTemplate(jobItem, templateId, LantavoTemplateType.Job);
				tmpTemplate.JobItem.ClearCalculatedAdaptiveValues();

                _workingTemplatesLock.EnterWriteLock();
				try { _workingTemplates[templateId] = tmpTemplate.JobItem; }
				finally { _workingTemplatesLock.ExitWriteLock(); }

                LantavoTracer.TraceInfo("Created new working template with id {0}, as template to update wasn't found", templateId);
                return true;
            }

            tmpTemplate.JobItem.UpdateJobTemplateFromJobItem(jobItem, null, null);
			tmpTemplate.JobItem.ClearCalculatedAdaptiveValues();
            return true;
        }

        /// <summary>
        /// Copies a template into a new working template under a fresh Guid and returns it, or
        /// returns null when the source id is unknown. The new item gets the Template bit, one job
        /// file structure and the source's settings. The entry remains in memory until
        /// RetireWorkingTemplate is called with the returned id.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoJobTemplate ConstructWorkingTemplate(Guid templateId) {
            if (_disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized) {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            LantavoJobTemplate tmpTemplate = null;
            var sourceTemplate = GetTemplate(templateId);

            if (sourceTemplate != null) {
                var workingTemplateId = Guid.NewGuid();
                var jobItem = LantavoJobItemHelperStatic.CreateJobItemStructure();
                jobItem.JobType |= LantavoJobTypes.Template;

                // True when the source has any of the color scan, copy or print flags. It is
                // passed to the file builder as the second argument, and its negation as the
                // first.
                bool isPrint = sourceTemplate.JobItem.JobType.HasAny(LantavoJobTypes.JobColorScan | LantavoJobTypes.JobColorCopy | LantavoJobTypes.JobColorPrint);
                jobItem.JobFiles.Add(_jobItemHelper.CreateJobFileStructureForTemplate(!isPrint, isPrint));
                jobItem.FillJobItemFromJobTemplate(sourceTemplate.JobItem);

                tmpTemplate = new LantavoJobTemplate(jobItem, workingTemplateId, LantavoTemplateType.Job);
				jobItem.ClearCalculatedAdaptiveValues();

                _workingTemplatesLock.EnterWriteLock();
				try { _workingTemplates[workingTemplateId] = jobItem; }
				finally { _workingTemplatesLock.ExitWriteLock(); }

                // Runs after registration on the same job item object, so the page it may add is
                // also visible through the dictionary entry.
                FixupJobPages(tmpTemplate.JobItem);
                LantavoTracer.TraceInfo("Working template {0} created", workingTemplateId);
            }
            else {
                LantavoTracer.TraceWarning("Template {0} not found", templateId);
            }

            return tmpTemplate;
        }

        /// <summary>
        /// Removes a working template. Returns true if the id was present and false otherwise,
        /// including for stored or default ids, which this never touches.
        /// </summary>
        [LantavoTraceEntryExit]
        public bool RetireWorkingTemplate(Guid templateId) {
            if (_disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized) {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            bool ret = false;

            _workingTemplatesLock.EnterWriteLock();
			try { ret = _workingTemplates.Remove(templateId); }
			finally { _workingTemplatesLock.ExitWriteLock(); }

            return ret;
        }

        /// <summary>
        /// Saves jobItem as a named user template, or overwrites an existing one. An existing
        /// template matches when it is of type Template and has the same display name, the same
        /// user sid, and a job type containing every bit of jobItem's type. Returns the id of the
        /// template that was written. The privacy setting is applied only to a newly created
        /// template.
        /// </summary>
        [LantavoTraceEntryExit]
        public Guid CreateTemplate(LantavoJobItem jobItem, Int32 referencePageIndex, String displayName, String userSid, Boolean isPrivate) {
            if (_disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized) {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (jobItem == null) {
                throw new ArgumentNullException("jobItem");
            }
            // The job must have at least one page, because a reference page is always taken from
            // it.
            if (!jobItem.JobPages.Any()) {
                throw new ArgumentException("Job has no pages", "jobItem");
            }

            // An index out of range, negative or too large, falls back to the last page. With 3
            // pages, index 5 selects the page at index 2 and index 1 selects the page at index 1.
            var referencePage = jobItem.JobPages.ElementAtOrDefault(referencePageIndex) ?? jobItem.JobPages.Last();

            var existingTemplate = LantavoJobTemplateStorage.UpdateFirstJobTemplate(
                x => x.TemplateType == LantavoTemplateType.Template
                    && x.DisplayName == displayName
                    && x.JobItem.JobType.HasFlag(jobItem.JobType)
                    && x.JobItem.AccountingSetting.UserSid == userSid,
                template => {
                    template.JobItem.UpdateJobTemplateFromJobItem(jobItem, null, referencePage);
                    template.JobItem.LastSubmittedAt = DateTime.Now;
                }
            );

            if (existingTemplate != null) {
                // On an overwrite, clients are told about the change only for scan job types. A
                // new template below always notifies them.
                if (existingTemplate.JobType.HasAny(LantavoJobTypes.JobScan | LantavoJobTypes.JobColorScan)) {
                    _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Templates_Changed);
                }

                LantavoTracer.TraceInfo("Overwrote old template named '{0}' (ID {1}) with new settings.", existingTemplate.DisplayName, existingTemplate.Id);
                return existingTemplate.Id;
            }
            else {
                // A new template starts from the color print default, which also registers the
                // default presets. It is then overwritten from the job, stamped with the user and
                // privacy, and given at least one page before it is stored.
                var template = new LantavoJobTemplate(CreateDefaultTemplateForPrint(true), Guid.NewGuid(), LantavoTemplateType.Template);
                template.JobItem.UpdateJobTemplateFromJobItem(jobItem, null, referencePage);
                template.JobItem.LastSubmittedAt = DateTime.Now;
                template.JobItem.AccountingSetting.UserSid = userSid;
                template.JobItem.JobType = template.JobItem.JobType.ConvertPrivacy(isPrivate);
                template.DisplayName = displayName;
                FixupJobPages(template.JobItem);
				template.JobItem.ClearCalculatedAdaptiveValues();

				LantavoJobTemplateStorage.StoreJobTemplate(template);
                _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Templates_Changed);

                LantavoTracer.TraceInfo("Saved new template named '{0}' (ID {1}).", template.DisplayName, template.Id);
                return template.Id;
            }
        }

        /// <summary>
        /// Renames a stored template. Throws ArgumentException when the storage finds no template
        /// with the id, and notifies all clients only after a successful update.
        /// </summary>
        [LantavoTraceEntryExit]
        public void RenameTemplate(Guid templateId, String newName) {
            if (_disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized) {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (newName == null) {
                throw new ArgumentNullException("newName");
            }

            if (LantavoJobTemplateStorage.UpdateJobTemplate(templateId, x => x.DisplayName = newName) == null) {
                throw new ArgumentException("No template found to be modified");
            }
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Templates_Changed);
        }

        /// <summary>
        /// Switches a stored template between private and public by converting its job type flags.
        /// Throws ArgumentException when the id is unknown.
        /// </summary>
        [LantavoTraceEntryExit]
        public void SetTemplatePrivacy(Guid templateId, bool isPrivate) {
            if (_disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized) {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            if (LantavoJobTemplateStorage.UpdateJobTemplate(templateId, x => x.JobItem.JobType = x.JobItem.JobType.ConvertPrivacy(isPrivate)) == null) {
                throw new ArgumentException("No template found to be modified");
            }
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Templates_Changed);
        }

        /// <summary>
        /// Marks the template invisible instead of removing it from storage. An unknown id is not
        /// reported, and clients are notified in either case.
        /// </summary>
        [LantavoTraceEntryExit]
        public void DeleteTemplate(Guid templateId) {
            if (_disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized) {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            LantavoJobTemplateStorage.UpdateJobTemplate(templateId, x => x.JobItem.IsVisible = false);
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Templates_Changed);
        }

        /// <summary>
        /// Keeps one LastUsed template per client and job type and overwrites it with the settings
        /// of the submitted job. When none exists yet, a new one is built from the color print
        /// default. An ArgumentException during the update or store is logged and swallowed, so the
        /// returned id can belong to a template that was never stored.
        /// </summary>
        [LantavoTraceEntryExit]
        public Guid SaveLastJobTemplate(Guid clientId, LantavoJobItem jobItem) {
            if (_disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized) {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            if (jobItem == null) {
                throw new ArgumentNullException("jobItem");
            }

            var template = LantavoJobTemplateStorage.RetrieveFirstJobTemplate(
                x => x.TemplateType == LantavoTemplateType.LastUsed
                    && x.ClientId == clientId
                    && x.JobItem.JobType.HasFlag(jobItem.JobType & ~LantavoJobTypes.ServerListFlags)
            );

            if (template == null) {
                template = new LantavoJobTemplate(CreateDefaultTemplateForPrint(true), Guid.NewGuid(), LantavoTemplateType.LastUsed);
                template.ClientId = clientId;
            }

            try {
                // Prefers the last page that is either not yet scanned or has a scan setting whose
                // scanning has not finished. The result is null when every page is finished.
                var referencePage = jobItem.JobPages.LastOrDefault(x => !x.GetStatuses().HasFlag(LantavoProcessingStatuses.FileScanned) || x.JobFile.ScanSetting != null && !x.JobFile.ScanSetting.ScanStatus.HasFlag(LantavoProcessingStatuses.ScanningFinished));
                template.JobItem.UpdateJobTemplateFromJobItem(jobItem, null, referencePage);
                template.JobItem.LastSubmittedAt = DateTime.Now;
                FixupJobPages(template.JobItem);
				template.JobItem.ClearCalculatedAdaptiveValues();

				LantavoJobTemplateStorage.StoreJobTemplate(template);

                LantavoTracer.TraceInfo("Saved last job template from job {0}.", jobItem.Id);
            }
            catch (ArgumentException ex) {
                LantavoTracer.TraceExceptionMessageAndType(ex, "Cannot save last job template.");
            }

            return template.Id;
        }

        /// <summary>
        /// Unlike SaveLastJobTemplate, this uses jobType as given, with no server list flags masked
        /// out.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoJobTemplate GetLastJobTemplate(Guid clientId, LantavoJobTypes jobType) {
            if (_disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized) {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            return LantavoJobTemplateStorage.RetrieveFirstJobTemplate(x => x.TemplateType == LantavoTemplateType.LastUsed && x.ClientId == clientId && x.JobItem.JobType.HasFlag(jobType));
        }

        #region Dispose
        /// <summary>
        /// The locks are disposed first. ClearRegisteredPresets runs before _usedPresetsLock is
        /// disposed because it needs that lock. _disposed is set even when disposing is false, and
        /// a repeated call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!_disposed) {
                if (disposing) {
					_workingTemplatesLock?.Dispose();
                    _defaultTemplatesLock?.Dispose();

                    ClearRegisteredPresets();
                    _usedPresetsLock?.Dispose();

                    if (_targetManager != null) {
                        _targetManager.TargetChanged -= TargetManager_TargetChanged;
                        _mediaManager.MediaInfosChanged -= MediaManager_MediaInfosChanged;
                    }
                }

                _disposed = true;
            }
        }

        [LantavoTraceEntryExit]
        public void Dispose() {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
		/// <summary>
		/// Returns Imperial only when a host printer exists and reports that it is not metric. A
		/// missing target manager or host printer gives Metric.
		/// </summary>
		private LantavoMediaSizeGroup GetMediaSizeGroup() {
			return (_targetManager?.HostPrinter?.IsMetric == false) ? LantavoMediaSizeGroup.Imperial : LantavoMediaSizeGroup.Metric;
		}

		/// <summary>
		/// Does nothing without a target manager. Otherwise it applies the default target and media
		/// for the given print mode tag, passing isColor as the color flag and its negation as the
		/// mono flag.
		/// </summary>
		private void HandlePrintQualityPresetPrintModeTagIdForMonoOrColorCopy(LantavoJobArea jobArea, int printModeTagId, bool isColor) {
			if (_targetManager != null) {
				LantavoJobItemHelper.ApplyDefaultTargetToJobArea(_targetManager, _mediaManager, jobArea, printModeTagId, !isColor, isColor);
			}
		}

		/// <summary>
		/// Uses the host printer's paper margins, or a default-constructed border when there is no
		/// target manager or no host printer.
		/// </summary>
		private LantavoMillimeterBorderPlain GetPlacementSettingBorderForInfoOrCalibrationSheet() {
			return _targetManager?.HostPrinter?.PrinterMillimeterBorder(LantavoMarginType.Paper) ?? new LantavoMillimeterBorderPlain();
		}

		/// <summary>
		/// Builds the defaults under the write lock, and only while the list is empty. Each
		/// template is built in its own try block, so one that throws InvalidOperationException is
		/// logged and skipped and the list can end up partial. Returns true when a build pass ran,
		/// even if every template failed. Returns false when the list was already filled.
		/// </summary>
		private bool CreateDefaultTemplates() {
            bool buildPassRan = false;

            _defaultTemplatesLock.EnterWriteLock();
			try {
                if (!_defaultTemplates.Any()) {
                    // Copy, print, info sheet and calibration sheet defaults need a target
                    // manager. The scan and renaming defaults are built in any case.
                    if (_targetManager != null) {
                        try {
                            var t = CreateDefaultTemplateForCopy(false);
                            FixupJobPages(t);
                            _defaultTemplates.Add(new LantavoJobTemplate(t, _defaultCopyMonoTemplateId, LantavoTemplateType.Preset));
                            LantavoTracer.TraceInfo("Successfully created copy template mono.");
                        }
                        catch (InvalidOperationException ex) {
                            LantavoTracer.TraceError("Default copy template mono could not be created. Error: {0}", ex.Message);
                        }

                        try {
                            var t = CreateDefaultTemplateForCopy(true);
                            FixupJobPages(t);
                            _defaultTemplates.Add(new LantavoJobTemplate(t, _defaultCopyColorTemplateId, LantavoTemplateType.Preset));
                            LantavoTracer.TraceInfo("Successfully created copy template color.");
                        }
                        catch (InvalidOperationException ex) {
                            LantavoTracer.TraceError("Default copy template color could not be created. Error: {0}", ex.Message);
                        }

                        try {
                            var t = CreateDefaultTemplateForPrint(true);
                            FixupJobPages(t);
                            _defaultTemplates.Add(new LantavoJobTemplate(t, _defaultPrintColorTemplateId, LantavoTemplateType.Preset));
                            LantavoTracer.TraceInfo("Successfully created print template color.");
                        }
                        catch (InvalidOperationException ex) {
                            LantavoTracer.TraceError("Default print template color could not be created. Error: {0}", ex.Message);
                        }

                        try {
                            var t = CreateDefaultTemplateForPrint(false);
                            FixupJobPages(t);
                            _defaultTemplates.Add(new LantavoJobTemplate(t, _defaultPrintMonoTemplateId, LantavoTemplateType.Preset));
                            LantavoTracer.TraceInfo("Successfully created print template mono.");
                        }
                        catch (InvalidOperationException ex) {
                            LantavoTracer.TraceError("Default print template mono could not be created. Error: {0}", ex.Message);
                        }

                        try {
                            var t = CreateDefaultTemplateForInfoOrCalibrationSheet(false);
                            FixupJobPages(t);
                            _defaultTemplates.Add(new LantavoJobTemplate(t, _defaultInfoSheetTemplateId, LantavoTemplateType.Preset));
                            LantavoTracer.TraceInfo("Successfully created info sheet template.");
                        }
                        catch (InvalidOperationException ex) {
                            LantavoTracer.TraceError("Default info sheet template could not be created. Error: {0}", ex.Message);
                        }

                        try {
                            var t = CreateDefaultTemplateForInfoOrCalibrationSheet(true);
                            FixupJobPages(t);
                            // This default shares the info sheet id. When both succeed, a lookup
                            // by that id finds the info sheet, because it is added first.
                            _defaultTemplates.Add(new LantavoJobTemplate(t, _defaultInfoSheetTemplateId, LantavoTemplateType.Preset));
                            LantavoTracer.TraceInfo("Successfully created calibration sheet template.");
                        }
                        catch (InvalidOperationException ex) {
                            LantavoTracer.TraceError("Default calibration sheet template could not be created. Error: {0}", ex.Message);
                        }
                    }

                    try {
                        var t = CreateDefaultTemplateForScan(true);
                        FixupJobPages(t);
                        _defaultTemplates.Add(new LantavoJobTemplate(t, _defaultScanColorTemplateId, LantavoTemplateType.Preset));
                        LantavoTracer.TraceInfo("Successfully created scan template color.");
                    }
                    catch (InvalidOperationException ex) {
                        LantavoTracer.TraceError("Default scan template color could not be created. Error: {0}", ex.Message);
                    }

                    try {
                        var t = CreateDefaultTemplateForScan(false);
                        FixupJobPages(t);
                        _defaultTemplates.Add(new LantavoJobTemplate(t, _defaultScanMonoTemplateId, LantavoTemplateType.Preset));
                        LantavoTracer.TraceInfo("Successfully created scan template mono.");
                    }
                    catch (InvalidOperationException ex) {
                        LantavoTracer.TraceError("Default scan template mono could not be created. Error: {0}", ex.Message);
                    }

                    try {
                        var t = CreateDefaultTemplateForFileRenaming();
                        FixupJobPages(t);
                        _defaultTemplates.Add(new LantavoJobTemplate(t, _defaultFileRenamingTemplateId, LantavoTemplateType.Preset));
                        LantavoTracer.TraceInfo("Successfully created file renaming template.");
                    }
                    catch (InvalidOperationException ex) {
                        LantavoTracer.TraceError("Default renaming file template could not be created. Error: {0}", ex.Message);
                    }

                    buildPassRan = true;
                }
            }
            finally { _defaultTemplatesLock.ExitWriteLock(); }

            // Runs after the write lock is released. It takes the read lock itself, and
            // ReaderWriterLockSlim in its default mode throws when a thread that holds the write
            // lock asks for a read lock.
            UpdateMediaFormatForDefaultTemplates();

            return buildPassRan;
        }

        /// <summary>
        /// Ensures a template has a page: when JobPages is empty, it adds the first page of the
        /// first job file. It leaves the template unchanged when there is no file or the first file
        /// has no page.
        /// </summary>
        private static void FixupJobPages(LantavoJobItem template) {
            if (!template.JobPages.Any()) {
                var sourceJobFile = template.JobFiles.FirstOrDefault();
                if (sourceJobFile != null) {
                    var sourceJobPage = sourceJobFile.JobPages.FirstOrDefault();
                    if (sourceJobPage != null) {
                        template.JobPages.Add(sourceJobPage);
                    }
                }
            }
        }

        /// <summary>
        /// The job type is set from the requested color before the color support check, so a color
        /// copy default on a printer without color keeps its color copy type but gets mono file and
        /// scan settings. A mono copy then has its output resolution raised from the scan preset's
        /// value to 600.
        /// </summary>
        private LantavoJobItem CreateDefaultTemplateForCopy(bool isColor) {
            var jobItem = LantavoJobItemHelperStatic.CreateJobItemStructure();
            jobItem.JobType = (isColor ? LantavoJobTypes.JobColorCopy : LantavoJobTypes.JobCopy) | LantavoJobTypes.Template;
            jobItem.SetCollate = false;

            // The != true test also covers a missing target manager, host printer or printer
            // description, all of which count as no color support.
            if (_targetManager?.HostPrinter?.PrinterDescription?.SupportsColor != true)
                isColor = false;

            var jobFile = _jobItemHelper.CreateJobFileStructureForTemplate(!isColor, isColor);
            jobFile.ScanSetting = CreateDefaultScanSetting(isColor);
            jobFile.ScanSetting.ScanStatus = LantavoProcessingStatuses.ScanningFinished;
            if (!isColor) jobFile.ScanSetting.OutputResolution = 600;
            jobItem.JobFiles.Add(jobFile);
            jobItem.JobPages.Add(jobFile.JobPages.First());

            var jobArea = jobItem.AllJobAreas().First();
            jobArea.UserRotation = LantavoRotation.ToLand;

            // Prefers the public, visible and active print quality preset with Id 4, and otherwise
            // takes the first such preset. Without a print quality preset manager or a matching
            // preset, this step is skipped.
            var printQualityPreset = _printQualityPresetManager?.Presets.Where(x => x.IsPublicVisibleActive()).FirstOrDefault(x => x.Id == 4) ?? _printQualityPresetManager?.Presets.Where(x => x.IsPublicVisibleActive()).FirstOrDefault();
            if (printQualityPreset != null) {
                jobArea.PrintQualitySetting = new LantavoPrintQualitySetting().CreateFilters();
                printQualityPreset.ApplySettingTo(jobArea.PrintQualitySetting);
                HandlePrintQualityPresetPrintModeTagIdForMonoOrColorCopy(jobArea, printQualityPreset.PrintModeTagId, isColor);
                RegisterPreset(printQualityPreset);
            }

            // Set after the preset has been applied, so the copy default always ends up black
            // whatever color mode the preset carried.
            jobArea.PrintQualitySetting.ColorMode = LantavoColorMode.Black;

            foreach (var preset in _jobItemHelper.DefaultPresets()) {
                RegisterPreset(preset);
            }

            return jobItem;
        }

        /// <summary>
        /// Subscribes to a preset's changes so that edits can invalidate the defaults. Null is
        /// ignored, and a preset already in the list, by Contains equality, is not subscribed
        /// again, so the handler is attached at most once per preset.
        /// </summary>
        private void RegisterPreset(ILantavoListEntry value) {
            _usedPresetsLock.EnterWriteLock();
            try {
                if (value != null && !_usedPresets.Contains(value)) {
                    _usedPresets.Add(value);
                    value.PropertyChanged += Preset_PropertyChanged;
                }
            }
            finally {
                _usedPresetsLock.ExitWriteLock();
            }
        }

        [LantavoTraceEntryExit]
        private void UpdateMediaFormatForDefaultTemplates() {
            var mediaSizeGroup = GetMediaSizeGroup();

            _defaultTemplatesLock.EnterReadLock();
			try {
				foreach (var template in _defaultTemplates) {
					template.JobItem.MediaSizeGroup = mediaSizeGroup;
				}
			}
			finally { _defaultTemplatesLock.ExitReadLock(); }
        }

        [LantavoTraceEntryExit]
        private void UpdateMediaForDefaultTemplate() {
            _defaultTemplatesLock.EnterReadLock();
            try {
                foreach (var template in _defaultTemplates) {
                    var jobArea = template.JobItem.AllJobAreas().First();
                    bool isPrint = template.JobItem.JobType.HasAny(LantavoJobTypes.JobColorScan | LantavoJobTypes.JobColorCopy | LantavoJobTypes.JobColorPrint);
                    LantavoJobItemHelper.ApplyDefaultTargetToJobArea(_targetManager, _mediaManager, jobArea, jobArea.PrintModeIdentifier.TagId, !isPrint, isPrint);
                }
            }
            finally { _defaultTemplatesLock.ExitReadLock(); }
        }

        /// <summary>
        /// Builds a print default with one job file and one page. Every job area is set to black
        /// even when isColor is true, and the color choice affects only the file structure.
        /// </summary>
        private LantavoJobItem CreateDefaultTemplateForPrint(bool isColor) {
            var jobItem = LantavoJobItemHelperStatic.CreateJobItemStructure();
            jobItem.JobType = (isColor ? LantavoJobTypes.JobColorPrint : LantavoJobTypes.JobPrint) | LantavoJobTypes.Template;

            var jobFile = _jobItemHelper.CreateJobFileStructureForTemplate(!isColor, isColor);
            jobItem.JobFiles.Add(jobFile);
            jobItem.JobPages.Add(jobFile.JobPages.First());

            foreach (var jA in jobItem.AllJobAreas()) {
                jA.PrintQualitySetting.ColorMode = LantavoColorMode.Black;
            }

            foreach (var preset in _jobItemHelper.DefaultPresets()) {
                RegisterPreset(preset);
            }

            return jobItem;
        }

        /// <summary>
        /// Starts from the mono print default and marks the page as inked for a calibration sheet.
        /// The image is centered, and the largest paper margin is applied on all four sides. For
        /// example, margins of top 5, bottom 17, left 3 and right 3 give 17 on every side.
        /// </summary>
        private LantavoJobItem CreateDefaultTemplateForInfoOrCalibrationSheet(bool forCalibration) {
            var jobItem = CreateDefaultTemplateForPrint(false);
            jobItem.JobType = (forCalibration ? LantavoJobTypes.JobCalibrationSheet : LantavoJobTypes.JobInfoSheet) | LantavoJobTypes.Template;
            jobItem.JobPages.First().IsInkedArea = forCalibration;

            var paperBorder = GetPlacementSettingBorderForInfoOrCalibrationSheet();
            var largestMargin = Math.Max(Math.Max(paperBorder.Top, paperBorder.Bottom), Math.Max(paperBorder.Left, paperBorder.Right));

            var jobArea = jobItem.AllJobAreas().First();
            jobArea.PlacementSetting.PlacementMode = LantavoPlacementMode.AlignImageCenterToMedia;

            jobArea.PlacementSetting.Border.Top = largestMargin;
            jobArea.PlacementSetting.Border.Bottom = largestMargin;
            jobArea.PlacementSetting.Border.Left = largestMargin;
            jobArea.PlacementSetting.Border.Right = largestMargin;

            return jobItem;
        }

        /// <summary>
        /// Unlike the copy default, the scan setting keeps the Unknown scan status from
        /// CreateDefaultScanSetting, and every job object is marked as file scanned.
        /// </summary>
        private LantavoJobItem CreateDefaultTemplateForScan(bool isColor) {
            var jobItem = LantavoJobItemHelperStatic.CreateJobItemStructure();
            jobItem.JobType = (isColor ? LantavoJobTypes.JobColorScan : LantavoJobTypes.JobScan) | LantavoJobTypes.Template;
            jobItem.SetCollate = false;

            var jobFile = _jobItemHelper.CreateJobFileStructureForTemplate(!isColor, isColor);
            jobFile.ScanSetting = CreateDefaultScanSetting(isColor);
            jobItem.JobFiles.Add(jobFile);
            jobItem.JobPages.Add(jobFile.JobPages.First());

            foreach (var jO in jobItem.AllJobObjects()) {
                jO.Status = LantavoProcessingStatuses.FileScanned;
            }

            foreach (var preset in _jobItemHelper.DefaultPresets()) {
                RegisterPreset(preset);
            }

            return jobItem;
        }

        /// <summary>
        /// Builds the renaming default from a color file structure with a color mode of Color and a
        /// ForceTopToTop rotation on every job area.
        /// </summary>
        private LantavoJobItem CreateDefaultTemplateForFileRenaming() {
            var jobItem = LantavoJobItemHelperStatic.CreateJobItemStructure();
            jobItem.JobType = LantavoJobTypes.JobFileRenaming | LantavoJobTypes.Template;

            var jobFile = _jobItemHelper.CreateJobFileStructureForTemplate(false, true);
            jobItem.JobFiles.Add(jobFile);
            jobItem.JobPages.Add(jobFile.JobPages.First());

            foreach (var jA in jobItem.AllJobAreas()) {
                jA.PrintQualitySetting.ColorMode = LantavoColorMode.Color;
                jA.UserRotation = LantavoRotation.ForceTopToTop;
            }

            foreach (var preset in _jobItemHelper.DefaultPresets()) {
                RegisterPreset(preset);
            }

            return jobItem;
        }

        /// <summary>
        /// Fills in fixed scan defaults, then applies optional presets that may override them, and
        /// registers each preset it uses so a later change clears the defaults. A stamp is taken
        /// from the first public, visible and active stamp preset. The output file type is the
        /// preset with the LC icon key whose color depths include 32 bit for color or 8 bit for
        /// mono.
        /// </summary>
        private LantavoScanSetting CreateDefaultScanSetting(bool isColor) {
            var setting = new LantavoScanSetting();

            setting.ScanMode = LantavoCutMode.AutoCut;
            setting.AutomaticHeight = true;
            setting.AutomaticWidth = true;
            setting.DoDeskew = true;
            setting.DoInvert = false;
            setting.DoDespeckle = false;
            setting.Mirroring = LantavoMirroring.Normal;
            setting.Rotation = LantavoRotation.ForceTopToTop;
            setting.ScalingFactor = 1;

            var stamp = _stampPresetManager?.Presets.FirstOrDefault(x => x.IsPublicVisibleActive());
            if (stamp != null) {
                setting.StampId = stamp.Id;
                RegisterPreset(stamp);
            }

            setting.TopLabel = String.Empty;
            setting.ScanSize.Width = 792.7;
            setting.ScanSize.Height = 1189;
            setting.RecipientEmail = String.Empty;
            setting.FileName = "scan###";
            // The destination is written as the known folder name wrapped in angle brackets,
            // formatted with the invariant culture so it does not depend on the server's locale.
            setting.FileDestinationFolder = String.Format(CultureInfo.InvariantCulture, "<{0}>", LantavoKnownFolder.TempFiles);
            setting.DoMultipage = false;
            setting.DoIncrementFileName = false;

            setting.ScanStatus = LantavoProcessingStatuses.Unknown;

            setting.OutputResolution = 300.0;
            setting.ColorMode = isColor ? LantavoColorMode.Color : LantavoColorMode.Gray;
            // Considers only public, visible and active presets that are enabled for the requested
            // color kind, and prefers the one with the Optimal icon key over the first in order.
            // Applying it can replace the resolution and other values set above.
            var scanQualityPreset = _scanQualityPresetManager?.Presets.Where(x => x.IsPublicVisibleActive() && (isColor ? x.ColorActive : x.BlackAndWhiteOrGrayActive)).FirstOrDefault(x => x.IconKey == LantavoScanQualityPresetIconKey.Optimal) ?? _scanQualityPresetManager?.Presets.Where(x => x.IsPublicVisibleActive() && (isColor ? x.ColorActive : x.BlackAndWhiteOrGrayActive)).FirstOrDefault();
            if (scanQualityPreset != null) {
                scanQualityPreset.ApplySettingTo(setting);
                // For mono, the preset decides between black and white or gray, replacing the gray
                // mode set above.
                if (!isColor) {
                    setting.ColorMode = scanQualityPreset.BlackAndWhiteOrGrayMode;
                }

                RegisterPreset(scanQualityPreset);
            }

            var ot = _outputFileTypeManager.Presets.FirstOrDefault(x => x.IconKey == LantavoOutputFileTypeIconKey.LC && x.Setting.ColorDepths.HasFlag(isColor ? LantavoColorDepths.ColorDepth32 : LantavoColorDepths.ColorDepth8));
            if (ot != null) {
                setting.FileFormatOutputSetting.UpdateFrom(ot.Setting);
                RegisterPreset(ot);
            }

            return setting;
        }

        /// <summary>
        /// A default is invalid when any of its job areas points at a target that no longer exists.
        /// With printers installed, each area of an invalid template is given the default target
        /// again, and a template whose reassignment throws is dropped. Without printers, every
        /// invalid template is dropped. It uses _targetManager without a null check and is called
        /// only from the target changed handler.
        /// </summary>
        private void ValidateDefaultTemplates() {
            // The upgradeable read lock lets the check run first and takes the write lock only
            // when there is something to repair or remove.
            _defaultTemplatesLock.EnterUpgradeableReadLock();
			try {
				var invalidTemplates = _defaultTemplates.Where(x => !x.JobItem.AllJobAreas().All(a => _targetManager.Targets.Any(t => t.Id == a.TargetId))).ToList();
				if (invalidTemplates.Any()) {
					_defaultTemplatesLock.EnterWriteLock();
					try {
						if (_targetManager.InstalledPrinters.Any()) {
							foreach (var t in invalidTemplates) {
								bool isPrint = t.JobItem.JobType.HasAny(LantavoJobTypes.JobColorScan | LantavoJobTypes.JobColorCopy | LantavoJobTypes.JobColorPrint);
								foreach (var j in t.JobItem.AllJobAreas()) {
									try {
										LantavoJobItemHelper.ApplyDefaultTargetToJobArea(_targetManager, _mediaManager, j, j.PrintModeIdentifier.TagId, !isPrint, isPrint);
									}
									catch (InvalidOperationException) {
										// Removal only affects _defaultTemplates. The loop walks
										// invalidTemplates, which is a separate list, so it
										// continues safely, and removing the same template again
										// after a second failing area is a no-op.
										_defaultTemplates.Remove(t);
									}
								}
							}
						}
						else {
							foreach (var t in invalidTemplates) {
								_defaultTemplates.Remove(t);
							}
						}
					}
					finally { _defaultTemplatesLock.ExitWriteLock(); }

					// When nothing remains, the flag turns false, and the next lookup calls
					// CreateDefaultTemplates, which rebuilds the now empty list.
					_defaultTemplatesCreated = _defaultTemplates.Any();
				}
			}
			finally { _defaultTemplatesLock.ExitUpgradeableReadLock(); }
        }

        /// <summary>
        /// Passed to the storage during Initialize. Replaces an Unknown color mode with Black, and
        /// moves any area whose target is not among the current targets onto the host printer,
        /// provided one exists.
        /// </summary>
        private void FixupTemplate(LantavoJobTemplate template) {
            var targetPrinter = _targetManager?.HostPrinter;

            foreach (var area in template.JobItem.AllJobAreas()) {
                if (area.PrintQualitySetting.ColorMode == LantavoColorMode.Unknown) {
                    area.PrintQualitySetting.ColorMode = LantavoColorMode.Black;
                }
                if (targetPrinter != null && !_targetManager.Targets.Any(x => x.Id == area.TargetId)) {
                    area.TargetId = targetPrinter.Id;
                }
            }
        }

        /// <summary>
        /// Clears all defaults so the next lookup rebuilds them with current presets. A change to
        /// IsActive, IsVisible or IsPrivate clears them only when the preset is no longer public,
        /// visible and active, while any Order change always clears them. Subscriptions are kept
        /// after a clear, and exceptions are logged so that none escapes into the event source.
        /// </summary>
        private void Preset_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            try {
                bool invalidateDefaults = false;

                if (e.PropertyName == "IsActive" || e.PropertyName == "IsVisible" || e.PropertyName == "IsPrivate") {
                    invalidateDefaults = !(sender as ILantavoListEntry).IsPublicVisibleActive();
                }
                else if (e.PropertyName == "Order") {
                    invalidateDefaults = true;
                }

                if (invalidateDefaults) {
                    _defaultTemplatesLock.EnterWriteLock();
                    try { _defaultTemplates.Clear(); _defaultTemplatesCreated = false; }
                    finally { _defaultTemplatesLock.ExitWriteLock(); }
                }
            }
            catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }
        
        /// <summary>
        /// A change can carry both flags, in which case both branches run. A removal revalidates
        /// the defaults, and a change to the host printer refreshes both the media size group and
        /// the media of the defaults.
        /// </summary>
        [LantavoTraceEntryExit]
        private void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs e) {
            try {
                if (e.ChangeType.HasFlag(LantavoTargetChangeTypes.Removed)) {
                    ValidateDefaultTemplates();
                }
                if (e.ChangeType.HasFlag(LantavoTargetChangeTypes.Changed) && _targetManager.HostPrinter != null && e.TargetId == _targetManager.HostPrinter.Id) {
                    UpdateMediaFormatForDefaultTemplates();
                    UpdateMediaForDefaultTemplate();
                }
            }
            catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// New media information is applied to the first job area of every default template.
        /// Exceptions are logged instead of being passed back to the media manager.
        /// </summary>
        [LantavoTraceEntryExit]
        private void MediaManager_MediaInfosChanged(object sender, EventArgs e) {
            try {
                UpdateMediaForDefaultTemplate();
            }
            catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Detaches Preset_PropertyChanged from every registered preset and then empties the list,
        /// all under the write lock, so a later preset change no longer reaches this instance.
        /// </summary>
        private void ClearRegisteredPresets() {
            _usedPresetsLock.EnterWriteLock();
            try {
                foreach (var preset in _usedPresets) {
                    if (preset != null) {
                        preset.PropertyChanged -= Preset_PropertyChanged;
                    }
                }
                _usedPresets.Clear();
            }
            finally {
                _usedPresetsLock.ExitWriteLock();
            }
        }
		#endregion
	}
}
