/*
 * Feeds scan jobs from the job manager into the scan processing of the base class and delivers
 * finished scan files to mailboxes. A timer, changes to the pending jobs collection and a restart
 * of the queue all call TriggerTask on one execution helper. That helper runs
 * ScheduleJobsForScannerViaExecutionHelper, which takes the next job item when the queue is not
 * stopped and the base can accept a scan job. An upload becomes a mailbox copy request that is
 * remembered together with its job file in a dictionary. When the mailbox manager raises
 * UploadFinished, the job file is looked up there and handed to HandleUploadFinished. Initialize
 * must be called once before the timer and the job manager events are active; Dispose stops the
 * timer and unhooks those events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DalnoVel;
using De.DorraRo.Exceptions;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using De.MidaNor;
using De.Lantavo.Printer;
using Ninject;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// Supplies the scan pipeline of the base class with its environment: stamp settings, licensing
    /// of the demo stamp, lead and trail edges, status updates and mailbox delivery.
    /// </summary>
    public class LantavoScanJobManager : LantavoScanJobManagerBase, ILantavoScanJobManager
    {
        #region constructor/destructor

        /// <summary>
        /// Throws ArgumentNullException for any null dependency except graphicsCoreCommandManager,
        /// which goes to the base. The UploadFinished handler is attached here, before Initialize
        /// runs, while the scheduling triggers are attached only in Initialize.
        /// </summary>
        [LantavoTraceEntryExit]
        [Inject]
        public LantavoScanJobManager(ILantavoGraphicsCoreCommandManager graphicsCoreCommandManager, ILantavoJobManager jobManager, ILantavoStampPresetProvider stampProvider, IMidaNorManager mailboxManager, ILantavoLicenseManager licenseManager, ILantavoSettingManager settingManager, ILantavoTargetManager targetManager, ILantavoUserAccountingProvider userAccountingProvider) : base(graphicsCoreCommandManager)
        {
            if (jobManager == null) throw new ArgumentNullException("jobManager");
            if(stampProvider == null) throw new ArgumentNullException("stampProvider");
            if (mailboxManager == null) throw new ArgumentNullException("mailboxManager");
            if (settingManager == null) throw new ArgumentNullException("settingManager");
            if (licenseManager == null) throw new ArgumentNullException("licenseManager");
            if (targetManager == null) throw new ArgumentNullException("targetManager");
            if (userAccountingProvider == null) throw new ArgumentNullException("userAccountingProvider");
            // save params
            _jobManager = jobManager;
            _stampProvider = stampProvider;
            _mailboxManager = mailboxManager;
            _settingManager = settingManager;
            // The server setting object is captured once; Initialize reads the polling interval
            // from it, and the copies below come from it as well.
            _serverSetting = settingManager.ServerSetting;
            _targetManager = targetManager;
            _userAccountingProvider = userAccountingProvider;
            // copy some settings
            MaximumTextRenderSize = _serverSetting.MaximumTextRenderSize;
            UseCheckGamutEx = _serverSetting.UseCheckGamutEx;
            GraphicsEngineDebugPath = _serverSetting.GraphicsEngineDebugPath;
            // save license
            _licenseManager = licenseManager;
            // hook up events
            _mailboxManager.UploadFinished += MailboxManager_UploadFinished;
            // prepare task execution helpers
            _executorScheduleJobsForScanner = new LantavoTaskExecutionHelper("ScanJobManager-ScheduleScanJobs").SetWorker(LantavoTaskExtensions.CreateCompletedTaskFunction(ScheduleJobsForScannerViaExecutionHelper));
        }
        #endregion

        #region fields
        private bool _initialized;

        protected int MaximumTextRenderSize { get; set; }
        protected bool UseCheckGamutEx { get; set; }

        private readonly ILantavoStampPresetProvider _stampProvider;
        private readonly ILantavoJobManager _jobManager;
        /// <summary>
        /// Default in milliseconds, replaced by the server setting in Initialize before the timer
        /// is created.
        /// </summary>
        private int _jobManagerPollingInterval = 30000;
        private Timer _scheduleThreadTimer;
        private readonly LantavoTaskExecutionHelper _executorScheduleJobsForScanner;

        private IMidaNorManager _mailboxManager;
        private ILantavoSettingManager _settingManager;
        private LantavoServerSetting _serverSetting;
        private ILantavoLicenseManager _licenseManager;
        private ILantavoUserAccountingProvider _userAccountingProvider;
        private ILantavoTargetManager _targetManager;
        private bool _disposed;
        /// <summary>
        /// Maps each copy request sent to the mailbox manager to its job file until UploadFinished
        /// for that request arrives.
        /// </summary>
        private readonly Dictionary<MidaNorRequest, LantavoJobFile> _dictionaryMailboxRequestToJobFile = new Dictionary<MidaNorRequest, LantavoJobFile>();
        #endregion

        #region methods

       /// <summary>
       /// Calling this a second time, or after Dispose, throws; the flag is set before the timer
       /// starts, so a failure later in the method still counts as initialized.
       /// </summary>
       [LantavoTraceEntryExit]
       public void Initialize()
       {
           if (_initialized)
           {
               throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonAlreadyInitialized, GetType().FullName));
           }
           if (_disposed)
           {
               throw new ObjectDisposedException(GetType().FullName);
           }
           _initialized = true;
           _jobManagerPollingInterval = _serverSetting.JobManagerPollingInterval;
           // Due time and period are equal, so the first timer tick comes one polling interval
           // after Initialize and not at once.
           _scheduleThreadTimer = new Timer(ScheduleThread_TimerEvent, null, _jobManagerPollingInterval, _jobManagerPollingInterval);
           _jobManager.PendingJobsCollectionChanged += JobManager_PendingJobsCollectionChanged;
           _jobManager.PendingJobsQueueStatusChanged += JobManager_PendingJobsQueueStatusChanged;
       }

        [LantavoTraceEntryExit]
        private void ScheduleJobsForScannerViaExecutionHelper()
        {
            // Checks the Stopped bit of the flags value; for example, a status that combines
            // Stopped with any other flag still blocks scheduling.
            if (((_jobManager.PendingJobsQueueStatus & LantavoPendingJobsQueueStatus.Stopped) != LantavoPendingJobsQueueStatus.Stopped) && CanAcceptScanJob())
            {
                // manual trigger for validation of _jobManager._nextJobItem before RetrieveNextJobItemForScan
                _jobManager.ResetNextJobItemForScan();
                var nextJobItem = _jobManager.RetrieveNextJobItemForScan();
                if (nextJobItem != null)
                {
                    // The item is handed to the base for processing first and only then stored
                    // back as closed in the job manager.
                    AddJobItemForProcessing(nextJobItem);
                    _jobManager.StoreClosedJobItem(nextJobItem);
                }
            }
        }

        /// <summary>
        /// Requests for a new job that come from the base go through the same execution helper as
        /// the timer and the event handlers.
        /// </summary>
        protected override void TriggerRequestNewJob()
        {
            TriggerTask(_executorScheduleJobsForScanner);
        }

        protected override void HandleFileUpload(MidaNorUploadHelper mailboxUploadHelper, LantavoJobFile jobFile)
        {
            if(mailboxUploadHelper == null) throw new ArgumentNullException("mailboxUploadHelper");
            if(jobFile == null) throw new ArgumentNullException("jobFile");

            // Copies from the temporary upload path to the final path in the target mailbox.
            var request = new MidaNorRequest(MidaNorRequestType.CopyFile,
                                                new LantavoFileInfoBasic(mailboxUploadHelper.TemporaryFullFilePath),
                                                new LantavoFileInfoBasic(mailboxUploadHelper.FinalMailboxId, mailboxUploadHelper.FinalFullFilePath));

            // If no preset has the mailbox id, the error is traced but the copy request is still
            // registered and sent without a recipient address.
            var preset = _mailboxManager.Presets.FirstOrDefault(x => x.Id == mailboxUploadHelper.FinalMailboxId);
            if (preset != null)
            {
                if (preset.Group == MidaNorGroup.eMail)
                {
                    switch (preset.EmailRecipientMode)
                    {
                        // Specific mode sets only the job's scan setting; the request's
                        // CurrentRecipientEmailAddress is left unchanged here.
                        case LantavoEmailAddressMode.Specific:
                            jobFile.ScanSetting.RecipientEmail = preset.RecipientEmailAddress;
                            break;
                        case LantavoEmailAddressMode.UserAccounting:
                            var user = _userAccountingProvider.GetUserBySid(jobFile.JobItem.AccountingSetting.UserSid);
                            // An unknown user gives a null address, which is still stored in both
                            // the request and the scan setting before the error is traced.
                            request.CurrentRecipientEmailAddress = user?.Email;
                            jobFile.ScanSetting.RecipientEmail = request.CurrentRecipientEmailAddress;
                            if (user == null)
                            {
                                LantavoTracer.TraceError("User with Sid {0} was not found", jobFile.JobItem.AccountingSetting.UserSid);
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(user.Email))
                                {
                                    LantavoTracer.TraceWarning("User with Sid {0} has no email address.", jobFile.JobItem.AccountingSetting.UserSid);
                                }
                            }
                            break;
                        // The address typed in by the user is passed on to the request unchanged.
                        case LantavoEmailAddressMode.UserInput:
                            // the user email address has been set before the copy process
                            request.CurrentRecipientEmailAddress = jobFile.ScanSetting.RecipientEmail;
                            break;
                        default:
                            // Should never reach
                            LantavoTracer.TraceError("Invalid {0}: {1}", nameof(preset.EmailRecipientMode), preset.EmailRecipientMode);
                            break;
                    }
                }
            }
            else
            {
                LantavoTracer.TraceError("No mailbox with id {0} found in mailbox manager", mailboxUploadHelper.FinalMailboxId);
            }

            // Registered before the request is sent so that UploadFinished can find the job file;
            // Dictionary.Add throws ArgumentException if an equal request is already pending.
            _dictionaryMailboxRequestToJobFile.Add(request, jobFile);
            _mailboxManager.MailboxRequest(request, Guid.Empty);
        }

        protected override MidaNorUploadHelper GetMailboxUploadHelper(string fileDestinationFolder, string fileName, LantavoFileFormatOutputSetting fileFormatSetting, int fileMailboxId, bool doIncrementFileName)
        {
            if(fileFormatSetting == null)throw new ArgumentNullException("fileFormatSetting");

            return _mailboxManager.FileUploadPreparations(fileDestinationFolder, fileName, fileFormatSetting.DefaultExtension, fileMailboxId, doIncrementFileName);
        }

        /// <summary>
        /// Flags combine: a job typed Proof and PlatePrep with only feature 16 licensed still needs
        /// the stamp, because the PlatePrep check fails. PlatePrep is satisfied by either of two
        /// features; every other type needs its one feature.
        /// </summary>
        protected override bool GetNeedDemoStamp(LantavoJobFile jobFile)
        {
            if (jobFile == null) throw new ArgumentNullException("jobFile");

            var jobItem = jobFile.JobItem;
            var needStampDeMo = false;

            if (jobItem.JobType.HasFlag(LantavoJobTypes.PlatePrep) && !_licenseManager.IsFeatureLicensed(14) && !_licenseManager.IsFeatureLicensed(23))
                needStampDeMo = true;

            if (jobItem.JobType.HasFlag(LantavoJobTypes.Proof) && !_licenseManager.IsFeatureLicensed(16))
                needStampDeMo = true;

            if (jobItem.JobType.HasFlag(LantavoJobTypes.PublicDecoder) && !_licenseManager.IsFeatureLicensed(17))
                needStampDeMo = true;

            if ((jobItem.JobType.HasFlag(LantavoJobTypes.ColorMeasurement)) && !_licenseManager.IsFeatureLicensed(19))
                needStampDeMo = true;

            return needStampDeMo;
        }

        protected override LantavoMillimeterBorder GetLeadingTrailingEdge(LantavoJobFile jobFile)
        {
            if (jobFile == null) throw new ArgumentNullException("jobFile");
            // The margins come from the host printer's master lead and trail copy values.
            var printerSetting = _serverSetting.SystemSetting.HostPrinterSetting;
            var edge  = new LantavoMillimeterBorder(0);
            // Lead and trail copy margins are added only if at least one job object is not
            // DoNotPrint; with all such or no objects the edge stays 0 on every side.
            if (jobFile.AllJobObjects().Any(x => x.Status != LantavoProcessingStatuses.DoNotPrint))
            {
                edge.Top = printerSetting.MasterLeadCopy;
                edge.Bottom = printerSetting.MasterTrailCopy;
            }
            return edge;
        }

        protected override LantavoStampSetting GetExpandedStampSetting(LantavoJobFile jobFile)
        {
            if (jobFile == null) throw new ArgumentNullException("jobFile");
            LantavoStampSetting result = null;
            try
            {
                // The stamp is chosen by the StampId of the job's scan setting among the active
                // presets only.
                var stampPreset = _stampProvider.ActiveListEntries.FirstOrDefault(x => x.Id == jobFile.ScanSetting.StampId);
                if (stampPreset != null)
                {
                    // A fresh setting is built from the preset, so expanding placeholders does not
                    // change the preset's own text.
                    result = new LantavoStampSetting(stampPreset.Setting);
                    // Placeholders are expanded against the first job page; with no pages, First
                    // throws InvalidOperationException, which the catch below turns into a null
                    // result.
                    var expander = new LantavoStampPlaceholderExpander(_targetManager.HostPrinter, _settingManager.NetworkSetting, jobFile.JobPages.First(), _settingManager.ScanCounter, _settingManager.CurrentCulture);
                    result.TextContent = expander.ExpandText(result.TextContent);
                    result.ImagePath = _stampProvider.ResolveImagePath(result.ImagePath);
                }
                else
                {
                    result = new LantavoStampSetting();
                    LantavoTracer.TraceInfo("No stamp found for id {0}", jobFile.ScanSetting.StampId);
                }
            }
            catch (LantavoOperationFailedException ex)
            {
                LantavoTracer.TraceException(ex);
            }
            catch (InvalidOperationException ex)
            {
                LantavoTracer.TraceException(ex);
            }

            // Null here means expansion failed; an empty LantavoStampSetting means no stamp was found.
            return result;
        }

        /// <summary>
        /// A failure while storing the file size is traced and does not stop the status update that
        /// follows.
        /// </summary>
        protected override void SetScanStatusAndFileSize(LantavoJobFile jobFile, LantavoProcessingStatuses status, long fileSize)
        {
            if (jobFile == null) throw new ArgumentNullException("jobFile");
            try
            {
                _jobManager.UpdateScanFileSize(jobFile.Id, fileSize);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
            SetScanStatus(jobFile, status);
        }

        protected override void SetScanStatus(LantavoJobFile jobFile, LantavoProcessingStatuses status)
        {
            if (jobFile == null) throw new ArgumentNullException("jobFile");
            try
            {
                // The local status is set before the job manager update, so if that update throws
                // the job file keeps the new status anyway.
                jobFile.ScanSetting.ScanStatus = status;
                _jobManager.UpdateScanStatus(jobFile.Id, status);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        #endregion

        #region events
        /// <summary>
        /// Runs on a thread pool thread; exceptions are caught and traced because an unhandled
        /// exception in a Timer callback would end the process.
        /// </summary>
        [LantavoTraceEntryExit]
        private void ScheduleThread_TimerEvent(object sender)
        {
            try
            {
                TriggerTask(_executorScheduleJobsForScanner);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
        }

        [LantavoTraceEntryExit]
        private void JobManager_PendingJobsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                TriggerTask(_executorScheduleJobsForScanner);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
        }

        [LantavoTraceEntryExit]
        private void JobManager_PendingJobsQueueStatusChanged(object sender, EventArgs e)
        {
            try
            {
                // Only a status change that leaves the Stopped bit clear starts scheduling; a
                // change into the stopped state does nothing.
                if (!_jobManager.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.Stopped))
                {
                    TriggerTask(_executorScheduleJobsForScanner);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
        }

        private void MailboxManager_UploadFinished(object sender, LantavoUploadFinishedEventArgs e)
        {
            try
            {
                LantavoJobFile jobFile;
                // Results for requests that this manager did not register are ignored.
                if (e.Request != null && _dictionaryMailboxRequestToJobFile.TryGetValue(e.Request, out jobFile))
                {
                    HandleUploadFinished(jobFile, e.Successful);
                    // The entry is removed only after HandleUploadFinished returns without
                    // throwing.
                    _dictionaryMailboxRequestToJobFile.Remove(e.Request);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
        }


        #endregion

        #region IDisposable
        protected override void Dispose(bool disposing)
        {
            // The base is disposed before the timer and event handlers here; the _disposed flag
            // makes a repeated call skip the cleanup below.
            base.Dispose(disposing);
            if (!_disposed)
            {
                if(disposing)
                {
                    if (_scheduleThreadTimer != null)
                    {
                        _scheduleThreadTimer.Dispose();
                        _scheduleThreadTimer = null;
                    }
                    if (_jobManager != null)
                    {
                        _jobManager.PendingJobsCollectionChanged -= JobManager_PendingJobsCollectionChanged;
                        _jobManager.PendingJobsQueueStatusChanged -= JobManager_PendingJobsQueueStatusChanged;
                    }
                }
                _disposed = true;
            }
        }
        #endregion
    }
}
