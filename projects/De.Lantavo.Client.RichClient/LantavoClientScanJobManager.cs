/*
 * Keeps a client-side history of scan jobs alongside the processing pipeline inherited from the
 * base manager. EnqueueScanJob validates a job, marks its scan files as waiting and records a
 * LantavoJobItemSubset under _jobHistoryLock before passing the job on for processing. The base
 * class then calls back into the overrides as the job advances. SetScanStatus mirrors each status
 * into the history entry. HandleFileUpload moves the finished temporary file into place.
 * HandleUploadFinished books the scan and raises JobProcessingFinished. Every read or write of
 * _jobHistory goes through _jobHistoryLock, and the history entry must exist before processing
 * starts, or the callbacks only log errors.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using De.Lantavo.Client.Common.Controllers;
using De.DorraRo;
using De.DalnoVel;
using De.DorraRo.Localization;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using De.MidaNor;
using De.Lantavo.Printer;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// LOCAL scannen
    /// </summary>
    public class LantavoClientScanJobManager : LantavoScanJobManagerBase, ILantavoClientScanJobManager
    {
        #region Fields

        private readonly LantavoImageProClientSetting _clientSetting;

        private readonly ILantavoStampPresetProvider _stampPresetProvider;

        private readonly ILantavoScanAccountingController _scanAccountingController;

        /// <summary>
        /// Guards every access to _jobHistory, because enqueueing and the processing callbacks
        /// touch the list under the same lock.
        /// </summary>
        private object _jobHistoryLock;

        private ObservableCollection<LantavoJobItemSubset> _jobHistory;

        private bool _disposed;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Read-only view over _jobHistory, so consumers see added entries and collection
        /// notifications but cannot change the list themselves.
        /// </summary>
        public ReadOnlyObservableCollection<LantavoJobItemSubset> JobHistory { get; private set; }

        #endregion Properties

        #region CTOR, Init

        [LantavoTraceEntryExit]
        [Inject]
        public LantavoClientScanJobManager(ILantavoGraphicsCoreCommandManager graphicsCoreCommandManager, ILantavoScanAccountingController scanAccountingController,
            ILantavoClientSettingController<LantavoImageProClientSetting> clientSettingManager, ILantavoStampPresetProvider stampPresetProvider)
            : base(graphicsCoreCommandManager)
        {
            // The base constructor has already run with graphicsCoreCommandManager before these
            // checks.
            if (clientSettingManager == null)
            {
                throw new ArgumentNullException("clientSettingManager");
            }
            if (stampPresetProvider == null)
            {
                throw new ArgumentNullException("stampPresetProvider");
            }
            if (scanAccountingController == null)
            {
                throw new ArgumentNullException("scanAccountingController");
            }
            // Only the current ClientSetting object is kept, so later changes are read from that
            // instance rather than from the controller.
            _clientSetting = clientSettingManager.ClientSetting;
            _stampPresetProvider = stampPresetProvider;
            _scanAccountingController = scanAccountingController;
            GraphicsEngineDebugPath = _clientSetting.GraphicsEngineDebugPath;
            _jobHistory = new ObservableCollection<LantavoJobItemSubset>();
            _jobHistoryLock = new object();
            // Created after _jobHistory so the wrapper observes that exact collection.
            JobHistory = new ReadOnlyObservableCollection<LantavoJobItemSubset>(_jobHistory);
        }

        #endregion CTOR, Init

        public event EventHandler<LantavoJobItemSubsetEventArgs> JobProcessingFinished;

        protected void OnJobProcessingFinished(LantavoJobItemSubsetEventArgs eventArgs)
        {
            JobProcessingFinished.Raise(this, eventArgs);
        }

        protected void OnJobProcessingFinished(LantavoJobItemSubset jobItemSubset)
        {
            JobProcessingFinished.Raise(this, new LantavoJobItemSubsetEventArgs(jobItemSubset));
        }

        public bool EnqueueScanJob(LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }
            // The job type must share at least one flag with AnyScan, and at least one file must
            // carry a ScanSetting, or the job is rejected before anything is changed.
            if (!jobItem.JobType.HasAny(LantavoJobTypes.AnyScan))
            {
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Invalid job type {0}", jobItem.JobType), "jobItem");
            }
            if (!jobItem.JobFiles.Any(x => x.ScanSetting != null))
            {
                throw new ArgumentException("Job is empty", "jobItem");
            }
            LantavoTracer.TraceInfo("Enqueuing scan job {0}", jobItem.Id);
            // The loop below sets the status only on files that carry a scan setting; files
            // without one are left as they are.
            foreach (LantavoJobFile jobFile in jobItem.JobFiles)
            {
                if (jobFile.ScanSetting != null)
                {
                    jobFile.ScanSetting.ScanStatus = LantavoProcessingStatuses.Waiting;
                }
                // This runs for every file, including those without a scan setting.
                jobFile.FileDetail.FilePoolFileName = jobFile.FileDetail.OriginalFileName;
            }
            // The history entry is added before AddJobItemForProcessing, so status callbacks fired
            // by processing can already find it by job id.
            lock (_jobHistoryLock)
            {
                _jobHistory.Add(new LantavoJobItemSubset(jobItem));
            }
            // The result comes straight from the base class's queueing.
            return AddJobItemForProcessing(jobItem);
        }

        protected override void SetScanStatus(LantavoJobFile jobFile, LantavoProcessingStatuses status)
        {
            // The base status update happens first; with a null jobFile only that step runs.
            base.SetScanStatus(jobFile, status);
            if (jobFile != null)
            {
                lock (_jobHistoryLock)
                {
                    // Entries are matched by job item id and then by file id. A missing file only
                    // logs, but the job entry is still refreshed so its aggregated properties
                    // follow the change.
                    LantavoJobItemSubset jobItemSubset = _jobHistory.FirstOrDefault(x => x.Id == jobFile.JobItem.Id);
                    if (jobItemSubset != null)
                    {
                        LantavoJobFileSubset jobFileSubset = jobItemSubset.JobFileSubsets.FirstOrDefault(x => x.Id == jobFile.Id);
                        if (jobFileSubset != null)
                        {
                            jobFileSubset.ScanStatus = status;
                            jobFileSubset.RefreshUnitaryProperties();
                        }
                        else
                        {
                            LantavoTracer.TraceError("Job file id {0} not found in job history", jobFile.Id);
                        }
                        jobItemSubset.RefreshUnitaryProperties();
                    }
                    else
                    {
                        LantavoTracer.TraceError("Job item id {0} for job file id {1} not found in job history", jobFile.JobItem.Id, jobFile.Id);
                    }
                }
            }
        }

        protected override void HandleFileUpload(MidaNorUploadHelper mailboxUploadHelper, LantavoJobFile jobFile)
        {
            // With a null helper or job file nothing happens, and HandleUploadFinished is not
            // called.
            if (mailboxUploadHelper != null && jobFile != null)
            {
                LantavoTracer.TraceInfo("Finishing scan processing for job {0} (File {1}", jobFile.JobItem.Id, mailboxUploadHelper.FinalFileNameWithExtension);
                if (mailboxUploadHelper.TemporaryFilePathNeeded)
                {
                    try
                    {
                        FileInfo tempFile = new FileInfo(mailboxUploadHelper.TemporaryFullFilePath);
                        string destinationFile = Path.Combine(mailboxUploadHelper.FinalFullFilePath,
                            mailboxUploadHelper.FinalFileNameWithExtension);
                        // The existing target is removed first because MoveTo fails when the
                        // destination file already exists.
                        File.Delete(destinationFile);
                        tempFile.MoveTo(destinationFile);
                        HandleUploadFinished(jobFile, true);
                    }
                    catch (Exception)
                    {
                        HandleUploadFinished(jobFile, false);
                    }
                }
                else
                {
                    // Without a temporary file, success just means the final path exists on disk.
                    HandleUploadFinished(jobFile, File.Exists(mailboxUploadHelper.FinalFullFilePath));
                }
            }
        }

        protected override MidaNorUploadHelper GetMailboxUploadHelper(string fileDestinationFolder, string fileName, LantavoFileFormatOutputSetting fileFormatSetting, int fileMailboxId, bool doIncrementFileName)
        {
            if (fileFormatSetting == null)
            {
                throw new ArgumentNullException("fileFormatSetting");
            }
            // For example, fileName "scan1" with DefaultExtension "pdf" gives "scan1.pdf". The
            // temp path is derived from that name.
            string finalFileNameWithExtension = fileName + "." + fileFormatSetting.DefaultExtension;
            string tempPath = LantavoNewTools.GetTempFileName(finalFileNameWithExtension);
            return new MidaNorUploadHelper(true, tempPath, finalFileNameWithExtension, fileDestinationFolder, 0);
        }

        protected override LantavoStampSetting GetExpandedStampSetting(LantavoJobFile jobFile)
        {
            if (jobFile == null)
            {
                throw new ArgumentNullException("jobFile");
            }
            LantavoStampSetting expandedStampSetting = null;
            // The preset is looked up by the file's StampId among the provider's active entries
            // only.
            LantavoStampPreset stampPreset = _stampPresetProvider.ActiveListEntries.FirstOrDefault(x => x.Id == jobFile.ScanSetting.StampId);
            if (stampPreset != null)
            {
                expandedStampSetting = new LantavoStampSetting(stampPreset.Setting);
                // Placeholders are expanded against the first page of the job, with no printer,
                // network setting or scan counter, using the current UI culture. A job file
                // without pages throws here.
                LantavoStampPlaceholderExpander expander = new LantavoStampPlaceholderExpander((LantavoInstalledPrinter)null, (LantavoNetworkSetting)null, jobFile.JobPages.First(), (LantavoScanCounter)null, LantavoLocalization.CurrentCulture.Culture);
                expandedStampSetting.TextContent = expander.ExpandText(expandedStampSetting.TextContent);
                // Relative or symbolic image paths are turned into a path the graphics engine can
                // load, via the provider.
                expandedStampSetting.ImagePath = _stampPresetProvider.ResolveImagePath(expandedStampSetting.ImagePath);
            }
            else
            {
                // With no matching preset, a default LantavoStampSetting is returned rather than
                // null.
                expandedStampSetting = new LantavoStampSetting();
                LantavoTracer.TraceInfo("No stamp found for id {0}", jobFile.ScanSetting.StampId);
            }
            return expandedStampSetting;
        }

        [LantavoTraceEntryExit]
        protected override void HandleFileConversionFinished(LantavoJobFile jobFile)
        {
            if (jobFile == null)
            {
                throw new ArgumentNullException("jobFile");
            }
            // The base handling runs before the source file is deleted.
            base.HandleFileConversionFinished(jobFile);
            try
            {
                File.Delete(jobFile.OriginalFileName);
            }
            catch (IOException ex)
            {
                LantavoTracer.TraceWarning("Could not delete file {0} due to IO error: {1}", jobFile.OriginalFileName, ex.Message);
            }
        }

        protected override void HandleUploadFinished(LantavoJobFile jobFile, bool success)
        {
            base.HandleUploadFinished(jobFile, success);
            // Accounting runs only for successful uploads; failed ones still reach the finish
            // event below.
            if (jobFile != null && success)
            {
                _scanAccountingController.DoScanAccounting(jobFile.JobItem);
            }
            // The event is raised while _jobHistoryLock is held, so handlers run under the lock.
            lock (_jobHistoryLock)
            {
                LantavoJobItemSubset jobItemSubset = _jobHistory.FirstOrDefault(x => x.Id == jobFile.JobItem.Id);
                if (jobItemSubset != null)
                {
                    OnJobProcessingFinished(jobItemSubset);
                }
                else
                {
                    LantavoTracer.TraceError("No job subset for job file with id {0}", jobFile.Id);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The flag is only set once, after the base class has disposed its resources.
            if (!_disposed)
            {
                _disposed = true;
            }
        }
    }
}
