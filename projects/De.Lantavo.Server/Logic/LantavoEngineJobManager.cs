/*
 * Turns queued job objects into printer-bound print objects, groups them into print sets kept in
 * an in-memory schedule per printer, and hands those sets to a print service. Two queues of
 * printer ids feed two task execution helpers: the scheduling side pulls job items from the job
 * manager and fills a printer's schedule, and the sending side drains that schedule through the
 * callback manager. Timer ticks, job manager events, target changes and RequestJobForPrinter only
 * enqueue printer ids; the helpers do the actual work. Initialize must run once before requests
 * are accepted, because it starts the timer and subscribes to the events. A reader-writer lock
 * guards both the schedule dictionary and each printer's prioritized collection of print sets.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ninject;
using De.DorraRo;
using De.DalnoVel;
using De.DorraRo.Localization;
using De.DorraRo.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// Manages interaction with host or distributed printers using them for processing engines.
    /// </summary>
    public sealed class LantavoEngineJobManager : ILantavoEngineJobManager, IDisposable
    {
        /// <summary>
        /// Flags of activities of a printer which block the excecution of a job.
        /// </summary>
        private const LantavoPrinterActivities printerActivitiesBlockingPrint =
            LantavoPrinterActivities.RunningCalibration |
            LantavoPrinterActivities.WaitingForUserConfirmationForPrintCompletion;

        /// <summary>
        /// Whether this manager has been initialized.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Polling interval in milliseconds for timer schedule jobs.
        /// </summary>
        private int _jobManagerPollingInterval = 30 * 1000;

        /// <summary>
        /// Timer to schedule jobs for printers.
        /// </summary>    
        private readonly LantavoTimer _timerScheduleJobsForPrinters;

        /// <summary>
        /// Task execution helper to schedule jobs for printers.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorScheduleJobsForPrinters;

        /// <summary>
        /// Task execution helper to send jobs for printers.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorSendJobsForPrinters;

        /// <summary>
        /// Printers to schedule jobs. A printer will be present in this queue only once.
        /// </summary>
        private readonly ConcurrentQueue<long> _printersToScheduleJobs = new ConcurrentQueue<long>();

        /// <summary>
        /// Printers to send jobs. A printer will be present in this queue only once.
        /// </summary>
        private readonly ConcurrentQueue<long> _printersToSendJobs = new ConcurrentQueue<long>();

        /// <summary>
        /// Schedule for print sets for printers.
        /// </summary>
        private readonly ConcurrentDictionary<long, LantavoPrioritizedCollection<LantavoPrintSet, LantavoPrintSetPriority>>
            _printSetSchedule = new ConcurrentDictionary<long, LantavoPrioritizedCollection<LantavoPrintSet, LantavoPrintSetPriority>>();

        /// <summary>
        /// Media manager.
        /// </summary>
        private readonly ILantavoMediaManager _mediaManager;

        /// <summary>
        /// Stamp preset manager.
        /// </summary>
        private readonly ILantavoStampPresetManager _stampPresetManager;

        /// <summary>
        /// Job manager.
        /// </summary>
        private readonly ILantavoJobManager _jobManager;

        /// <summary>
        /// Target manager.
        /// </summary>
        private readonly ILantavoTargetManager _targetManager;

        /// <summary>
        /// Callback manager.
        /// </summary>
        private readonly ILantavoCallbackManager _callbackManager;

        /// <summary>
        /// Setting manager.
        /// </summary>
        private readonly ILantavoSettingManager _settingManager;

        /// <summary>
        /// Server setting.
        /// </summary>
        private LantavoServerSetting _serverSetting;

        /// <summary>
        /// License manager.
        /// </summary>
        private readonly ILantavoLicenseManager _licenseManager;

        /// <summary>
        /// User accounting manager.
        /// </summary>
        private readonly ILantavoUserAccountingManager _userAccountingManager;

        /// <summary>
        /// User accounting log manager.
        /// </summary>
        private readonly ILantavoAccountingLogManager _accountingLogManager;

        /// <summary>
        /// HPGL preset manager.
        /// </summary>
        private readonly ILantavoPresetManager<LantavoHpglPreset> _hpglPresetManager;

        /// <summary>
        /// PS preset manager.
        /// </summary>
        private readonly ILantavoPresetManager<LantavoPsPreset> _psPresetManager;

        /// <summary>
        /// Print quality preset manager.
        /// </summary>
        private readonly ILantavoPresetManager<LantavoPrintQualityPreset> _printQualityPresetManager;

        /// <summary>
        /// Color profile manager.
        /// </summary>
        private readonly ILantavoPresetManager<LantavoColorProfile> _colorProfileManager;

        /// <summary>
        /// Flag to detect redundant calls to <see cref="Dispose()"/>.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// A lock object for <see cref="_printSetSchedule"/>.
        /// It is an error to close or dispose this object while it is still in use.
        /// </summary>
        private readonly ReaderWriterLockSlim _printSetScheduleLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoEngineJobManager"/> class.
        /// </summary>
        /// <param name="mediaManager">Media manager.</param>
        /// <param name="jobManager">Job manager.</param>
        /// <param name="targetManager">Target manager.</param>
        /// <param name="callbackManager">Callback manager.</param>
        /// <param name="stampPresetManager">Stamp preset manager.</param>
        /// <param name="licenseManager">License manager.</param>
        /// <param name="userAccountingManager">User accounting manager.</param>
        /// <param name="settingManager">Setting manager.</param>
        /// <param name="accountingLogManager">User accounting log manager.</param>
        /// <param name="psPresetManager">PS preset manager.</param>
        /// <param name="hpglPresetManager">HPGL preset manager.</param>
        /// <param name="printQualityPresetManager">Print quality preset manager.</param>
        /// <param name="colorProfileManager">Color profile manager.</param>
        /// <exception cref="ArgumentNullException">An argument is null.</exception>
        [Inject]
        [LantavoTraceEntryExit]
        public LantavoEngineJobManager(ILantavoMediaManager mediaManager, ILantavoJobManager jobManager, ILantavoTargetManager targetManager,
            ILantavoCallbackManager callbackManager, ILantavoStampPresetManager stampPresetManager, ILantavoLicenseManager licenseManager,
            ILantavoUserAccountingManager userAccountingManager, ILantavoSettingManager settingManager,
            ILantavoAccountingLogManager accountingLogManager, ILantavoPresetManager<LantavoHpglPreset> hpglPresetManager,
            ILantavoPresetManager<LantavoPsPreset> psPresetManager,
            ILantavoPresetManager<LantavoPrintQualityPreset> printQualityPresetManager, ILantavoPresetManager<LantavoColorProfile> colorProfileManager)
        {
            // Every dependency is checked in turn before any field is stored, so the first null
            // argument throws with its parameter name and no instance is ever built with a missing
            // collaborator.
            if (mediaManager == null)
            {
                throw new ArgumentNullException("mediaManager");
            }
            if (jobManager == null)
            {
                throw new ArgumentNullException("jobManager");
            }
            if (targetManager == null)
            {
                throw new ArgumentNullException("targetManager");
            }
            if (callbackManager == null)
            {
                throw new ArgumentNullException("callbackManager");
            }
            if (stampPresetManager == null)
            {
                throw new ArgumentNullException("stampPresetManager");
            }
            if (licenseManager == null)
            {
                throw new ArgumentNullException("licenseManager");
            }
            if (userAccountingManager == null)
            {
                throw new ArgumentNullException("userAccountingManager");
            }
            if (settingManager == null)
            {
                throw new ArgumentNullException("settingManager");
            }
            if (accountingLogManager == null)
            {
                throw new ArgumentNullException("accountingLogManager");
            }
            if (hpglPresetManager == null)
            {
                throw new ArgumentNullException("hpglPresetManager");
            }
            if (psPresetManager == null)
            {
                throw new ArgumentNullException("psPresetManager");
            }
            if (printQualityPresetManager == null)
            {
                throw new ArgumentNullException("printQualityPresetManager");
            }
            if (colorProfileManager == null)
            {
                throw new ArgumentNullException("colorProfileManager");
            }

            _mediaManager = mediaManager;
            _jobManager = jobManager;
            _targetManager = targetManager;
            _callbackManager = callbackManager;
            _settingManager = settingManager;
            // The server setting is read once here and kept in a field; every later read of
            // system, host printer, workflow or file format settings in this class goes through
            // this field, not back through the setting manager.
            _serverSetting = settingManager.ServerSetting;
            _stampPresetManager = stampPresetManager;
            _licenseManager = licenseManager;
            _userAccountingManager = userAccountingManager;
            _accountingLogManager = accountingLogManager;
            _hpglPresetManager = hpglPresetManager;
            _psPresetManager = psPresetManager;
            _printQualityPresetManager = printQualityPresetManager;
            _colorProfileManager = colorProfileManager;

            // The timer is created stopped, with the interval of the server setting, and starts only
            // in Initialize. Ticks then run ScheduleJobsForPrintersTimerDoWork.
            _jobManagerPollingInterval = _serverSetting.JobManagerPollingInterval;
            // The hash code of this instance makes the timer name distinct per manager, and the
            // polling interval from the server setting is passed for both timing arguments; the
            // timer is created stopped and only Initialize starts it, after which each tick runs
            // ScheduleJobsForPrintersTimerDoWork.
            _timerScheduleJobsForPrinters = new LantavoTimer(String.Format("EngineJobManager-ScheduleJobs{0}", GetHashCode()),
                _jobManagerPollingInterval, _jobManagerPollingInterval, startImmediately: false,
                timerAction: ScheduleJobsForPrintersTimerDoWork);
            // Each helper wraps a synchronous drain loop in a function that returns an already
            // completed task; the schedule helper empties _printersToScheduleJobs and the send
            // helper empties _printersToSendJobs, and RunAsync on a helper is what triggers its
            // loop.
            _executorScheduleJobsForPrinters = new LantavoTaskExecutionHelper("EngineJobManager-ScheduleJobs").SetWorker(LantavoTaskExtensions.CreateCompletedTaskFunction(ScheduleJobsForPrintersViaExecutionHelper));
            _executorSendJobsForPrinters = new LantavoTaskExecutionHelper("EngineJobManager-SendJobs").SetWorker(LantavoTaskExtensions.CreateCompletedTaskFunction(SendJobsForPrintersViaExecutionHelper));
        }

        /// <summary>
        /// Creates the <see cref="LantavoPrintObject"/> for specified job object.
        /// </summary>
        /// <param name="jobObject">The job object.</param>
        /// <param name="jobData">The job data.</param>
        /// <param name="jobCreatorApplication">The job creator application.</param>
        /// <returns>The print object.</returns>
        [LantavoTraceEntryExit]
        private LantavoPrintObject CreateEnginePrintObject(LantavoJobObject jobObject, ILantavoBasicJobData jobData, string jobCreatorApplication)
        {
            // A null job object yields null, and JobObjectsToPrintObjects then simply skips it
            // without touching the job object's status.
            if (jobObject == null)
            {
                return null;
            }

            // The job object is walked up its hierarchy, panel to area to page to file to item;
            // each parent is dereferenced directly, so every level has to be present for the
            // conversion to go on.
            LantavoJobPanel jobPanel = jobObject.JobPanel;
            LantavoJobArea jobArea = jobPanel.JobArea;
            LantavoJobPage jobPage = jobArea.JobPage;
            LantavoJobFile jobFile = jobPage.JobFile;
            LantavoJobItem jobItem = jobFile.JobItem;
            LantavoFileDetail fileDetail = jobFile.FileDetail;

            // no engine jobs for redcord scan jobs
            if (fileDetail.FileType == LantavoFileType.RedCord || fileDetail.FileType == LantavoFileType.Unknown)
            {
                // RedCord and Unknown file types also return null rather than throwing, so the
                // caller leaves these job objects in their current status instead of marking them
                // as errors.
                return null;
            }

            // From here on the print object is filled step by step; later steps read values that
            // earlier steps wrote, so the order of these assignments matters.
            var printObject = new LantavoPrintObject();
            printObject.SetNumber = jobObject.SetNumber;
            printObject.CopyNumber = jobObject.CopyNumber;
            printObject.JobPanelId = jobPanel.Id;
            printObject.PrintSetting = jobArea.PrintSetting;

            LantavoPageDetail pageDetail = fileDetail.GetPageDetailByIndex(jobPage.PageIndex);
            
            // The printer comes from the area's used target, and the job object itself is changed
            // here by recording the attached target id; the same happens later for the monochrome
            // colorant and the feeder media size, so a conversion that throws afterwards can still
            // have altered the job object.
            var usedPrinter = _targetManager.GetTarget(jobArea.UsedTargetId) as LantavoInstalledPrinter;
            jobObject.AttachedTargetId = usedPrinter.Id;
            bool doCropOnPrinterMargins = jobArea.PlacementSetting.DoCropOnPrinterMargins;
            printObject.DoCropOnPrinterMargins = doCropOnPrinterMargins;
            printObject.PrinterBorder = usedPrinter.PrinterMillimeterBorder(LantavoMarginType.Printable);
            // The related page index is the position of this page inside the job item's page list;
            // the page, set and copy hint later shows it one-based.
            printObject.PrintRelatedPageIndex = jobItem.JobPages.IndexOf(jobPage);

            // Scaling and placement are computed by the static helper, which receives the host
            // printer setting and the job manager's status update method as a delegate.
            LantavoEngineJobManagerStatic.SetScalingPlacementToPrintObject(printObject, jobObject, null, usedPrinter,
                _serverSetting.SystemSetting.HostPrinterSetting, _jobManager.UpdateJobObjectStatus);
            // The area's effective color mode replaces the mode on the object returned by
            // DeepClone; GetColorManagementHint later reads the area's own print quality setting
            // and resolves an Auto mode by itself.
            printObject.PrintQualitySetting = jobArea.PrintQualitySetting.DeepClone();
            printObject.PrintQualitySetting.ColorMode = jobArea.CalculateEffectiveColorMode();
            printObject.TechnicalLabel = jobArea.TechnicalLabel;
            printObject.FileType = fileDetail.FileType;
            printObject.ImageDataFormat = fileDetail.ImageDataFormat;
            printObject.HpglSetting = jobArea.HpglSetting;
            printObject.PsSetting = jobArea.PsSetting;
            printObject.Id = jobObject.Id;
            printObject.JobTitle = jobItem.JobTitle;
            printObject.JobOwner = jobItem.JobOwner;
            printObject.JobId = jobItem.Id;
            // For the host printer the monochrome colorant from the host printer setting is
            // applied to both the print object and the job object only if the printer lists it
            // among its possible monochrome plane colorants; otherwise both keep what they had and
            // only a warning is traced.
            if (usedPrinter.IsHostPrinter)
            {
                LantavoColorantColor printerMonochromeColorant = _serverSetting.SystemSetting.HostPrinterSetting.MonochromeColorant;
                if (usedPrinter.PossibleMonochromePlaneColorants.Contains(printerMonochromeColorant))
                {
                    printObject.MonochromeColorant = printerMonochromeColorant;
                    jobObject.UsedMonochromeColorant = printerMonochromeColorant;
                }
                else
                {
                    // Host printer can't use colorant present in settings. Keep object setting and only log a warning.
                    LantavoTracer.TraceWarning("Ignored monochrome colorant {0} not possible by host printer", printerMonochromeColorant);
                }
            }

            // The accounting user is looked up by the SID stored on the job item; when no user
            // matches, the user name becomes an empty string instead of null.
            LantavoUser user = _userAccountingManager.GetUserBySid(jobItem.AccountingSetting.UserSid);
            printObject.UserName = user != null ? user.DisplayName : String.Empty;
            // Each accounting value is keyed by the display name of its tag; values whose tag id
            // has no matching tag are dropped, and because the dictionary indexer overwrites, two
            // tags with the same display name leave only the last value.
            foreach (LantavoAccountingValue accountingItem in jobItem.AccountingSetting.AccountingValues)
            {
                LantavoAccountingTag tag = _userAccountingManager.Tags.FirstOrDefault(x => x.Id == accountingItem.TagId);
                if (tag != null)
                {
                    printObject.AccountingFields[tag.DisplayName] = accountingItem.Value;
                }
            }
            printObject.Mirroring = jobArea.Mirroring;
            printObject.OriginalFileName = fileDetail.OriginalFileName;
            printObject.PageDetail = pageDetail;
            printObject.PrintFileFingerprint = fileDetail.HashCode;
            // The inked area flag is true only when the page is flagged and its inked area is
            // larger than zero; a flagged page with an area of 0 yields false.
            printObject.IsInkedArea = jobPage.IsInkedArea && jobPage.PageDetail.InkedArea.Area > 0;
            // The media print mode version path is resolved per job object; its media info version
            // and print mode version are kept in locals because the source DPI hint and the
            // printer hint at the end of this method use them.
            LantavoMediaPrintModeVersionPath mediaPrintModeVersionPath = _mediaManager.GetMediaPrintModeVersionPath(jobObject);
            printObject.MediaPrintModeVersionPath = mediaPrintModeVersionPath;
            LantavoMediaInfoVersion mediaInfoVersion = mediaPrintModeVersionPath.MediaInfoVersion;
            LantavoPrintModeVersion printModeVersion = mediaPrintModeVersionPath.PrintModeVersion;
            // SetMediaZoomToPrintObject reads MediaPrintModeVersionPath.MediaId, so it has to run
            // after the path is assigned on the line above.
            SetMediaZoomToPrintObject(printObject, usedPrinter);
            printObject.ImageEnhancement = jobArea.ImageEnhancement;
            SetStampToPrintObject(printObject, jobArea, jobData);
            SetFoldingAndExitTrayToPrintObject(printObject, jobArea, usedPrinter);
            // SetFeederToPrintObject throws ArgumentException when no media size can be chosen;
            // JobObjectsToPrintObjects catches that and marks the job object as Error.
            SetFeederToPrintObject(printObject, jobObject, usedPrinter);
            LantavoSystemSetting systemSetting = _serverSetting.SystemSetting;
            printObject.PostscriptMinimumLineWidth = systemSetting.FileFormatSetting.PostscriptMinimumLineWidth;
            printObject.PostscriptMinimumFeatureSize = systemSetting.FileFormatSetting.PostscriptMinimumFeatureSize;
            printObject.PostscriptMonochromeDitherMode = systemSetting.FileFormatSetting.PostscriptMonochromeDitherMode;
            printObject.HpglMinimumLineWidth = systemSetting.FileFormatSetting.HpglMinimumLineWidth;
            printObject.HpglMinimumGrayscale = systemSetting.FileFormatSetting.HpglMinimumGrayscale;
            printObject.HpglMinimumDitheredLineWidth = systemSetting.FileFormatSetting.HpglMinimumDitheredLineWidth;
            printObject.DwfMinimumLineWeight = systemSetting.FileFormatSetting.DwfMinimumLineWeight;
            // A print density is set only for printers that report the printer specific open API
            // state; the copy density is used when the job file carries a scan setting, the rip
            // density otherwise.
            if (usedPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi != null)
            {
                if (jobFile.ScanSetting != null)
                {
                    // Scanner
                    printObject.PrintDensity = usedPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Setting.PrintDensityCopy;
                }
                else
                {
                    // Rip
                    printObject.PrintDensity = usedPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Setting.PrintDensityRip;
                }
                // Clamp values according to the possible range
                var printerStatePrinterSpecificOpenApi = usedPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi;
                // Every K, C, M and Y value is clamped into the range from minus to plus the
                // printer's density range; with a range of 10, a value of 14 becomes 10 and a
                // value of -12 becomes -10, while 3 stays 3.
                int printDensityRange = printerStatePrinterSpecificOpenApi.Status.PrintDensityRange;
                foreach (var assignment in printObject.PrintDensity.Density)
                {
                    assignment.ValueK = (short)Math.Min(assignment.ValueK, printDensityRange);
                    assignment.ValueC = (short)Math.Min(assignment.ValueC, printDensityRange);
                    assignment.ValueM = (short)Math.Min(assignment.ValueM, printDensityRange);
                    assignment.ValueY = (short)Math.Min(assignment.ValueY, printDensityRange);
                    assignment.ValueK = (short)Math.Max(assignment.ValueK, -printDensityRange);
                    assignment.ValueC = (short)Math.Max(assignment.ValueC, -printDensityRange);
                    assignment.ValueM = (short)Math.Max(assignment.ValueM, -printDensityRange);
                    assignment.ValueY = (short)Math.Max(assignment.ValueY, -printDensityRange);
                }
            }

            // Set scan filter
            if (jobFile.ScanSetting != null)
            {
                // Black-white and gray scans both take the mono filter chain and color scans the
                // color chain; any other mode, such as Auto, throws ArgumentException, which the
                // caller turns into an Error status on the job object.
                switch (jobFile.ScanSetting.ColorMode)
                {
                    case LantavoColorMode.BlackWhite:
                    case LantavoColorMode.Gray:
                        // Send B/W filter
                        printObject.ScanToFileFilterChain = jobFile.ScanSetting.FilterChainMono;
                        break;
                    case LantavoColorMode.Color:
                        // Send Color filter
                        printObject.ScanToFileFilterChain = jobFile.ScanSetting.FilterChainColor;
                        break;
                    default:
                        // Error, no subpage should have Auto as colormode
                        LantavoTracer.TraceError("Invalid color mode {0} in scan setting", jobFile.ScanSetting.ColorMode);
                        throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Invalid color mode {0} in scan setting", jobFile.ScanSetting.ColorMode));
                }
            }

            // set DongleState
            SetDongleToPrintObject(printObject, jobArea);

            // set default paramter
            printObject.CostTrackingData = new LantavoCostTrackingData();
            // Each new print object starts with a fresh cost tracking record, status PrintSetSent
            // and progress 0.
            printObject.Status = LantavoProcessingStatuses.PrintSetSent;
            printObject.Progress = 0;

            // All hints are localized format strings built with the setting manager's current
            // culture at the moment of conversion.
            printObject.ProgramNameHint = GetProgramNameHint(jobCreatorApplication);
            printObject.ProgramVersionHint = GetProgramVersionHint();
            // The source DPI hint shows the raster resolution for raster pages and the print
            // mode's render DPI for PostScript, PDF and HPGL pages; other page types get null.
            printObject.SourceDpiHint = GetSourceDpiHint(pageDetail, printModeVersion.RenderDpi);
            // The output DPI and scale hints read PrintResolution and Scaling from the print
            // object, and the page hint reads PageDetail, so these lines need to stay after every
            // step that fills the print object.
            printObject.OutputDpiHint = GetOutputDpiHint(printObject.PrintResolution);
            printObject.PrinterHint = GetPrinterHint(usedPrinter, mediaInfoVersion, printModeVersion);
            printObject.ColorManagementHint = GetColorManagementHint(jobArea, usedPrinter.PrinterDescription.SupportsColor);
            printObject.FileSpecificPresetHint = GetFileSpecificPresetHint(pageDetail, jobArea);
            printObject.FilterHint = GetFilterHint(jobArea);
            printObject.ScaleHint = GetScaleHint(printObject.Scaling);
            printObject.JobNumberHint = GetJobNumberHint(printObject.JobId);
            printObject.JobOwnerHint = GetJobOwnerHint(printObject.JobOwner);
            printObject.AccountingHint = GetAccountingHint(printObject.AccountingFields);
            // The page, set and copy hint dereferences PageDetail.FileDetail without a null check,
            // unlike the file name hint below.
            printObject.PageSetCopyNumberHint = GetPageSetCopyNumberHint(printObject);
            printObject.JobTitleHint = GetJobTitleHint(printObject.JobTitle);
            // The null-conditional chain makes the file name hint null when the page detail or its
            // file detail is missing, since GetFileNameHint treats a blank path as no hint.
            printObject.FileNameHint = GetFileNameHint(jobItem.JobType, pageDetail?.FileDetail?.OriginalFileName);

            return printObject;
        }

        /// <summary>
        /// Every accounting field becomes one localized item, with blank values replaced by the
        /// not-available text; for fields Project = A and Cost = empty, two items result and are
        /// joined with the localized separator, and an empty or null dictionary yields null.
        /// </summary>
        private string GetAccountingHint(IDictionary<string, string> accountingFields)
        {
            if (accountingFields != null)
            {
                var lines = new List<string>();
                foreach (KeyValuePair<string, string> item in accountingFields)
                {
                    lines.Add(GetLocalizedFormatString("TechnicalLabel_Accounting_Item_Hint", item.Key, !String.IsNullOrWhiteSpace(item.Value) ? item.Value : GetLocalizedFormatString("TechnicalLabel_NotAvailable")));
                }
                if (lines.Any())
                {
                    return GetLocalizedFormatString("TechnicalLabel_Accounting_Hint", String.Join(GetLocalizedFormatString("TechnicalLabel_Join"), lines));
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Only the file name part of the path is shown; Print and Export are tested before Copy
        /// and Scan, so a job carrying both Print and Copy flags gets the print form, and a job
        /// with none of these flags gets null.
        /// </summary>
        private string GetFileNameHint(LantavoJobTypes jobTypes, string filePath)
        {
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                string fileName = Path.GetFileName(filePath);
                if (jobTypes.HasAny(LantavoJobTypes.Print | LantavoJobTypes.Export))
                {
                    return GetLocalizedFormatString("TechnicalLabel_FileName_Hint", fileName);
                }
                if (jobTypes.HasAny(LantavoJobTypes.Copy | LantavoJobTypes.Scan))
                {
                    return GetLocalizedFormatString("TechnicalLabel_FileName_Copy_Hint", fileName);
                }
                return null;
            }
            return null;
        }

        private string GetJobTitleHint(string jobTitle)
        {
            return GetLocalizedFormatString("TechnicalLabel_JobTitle_Hint", jobTitle);
        }

        /// <summary>
        /// All numbers in this hint are shown one-based; page index 0, set 0, copy 0 and related
        /// page index 0 appear as 1, 1, 1 and 1, next to the total page count of the file.
        /// </summary>
        private string GetPageSetCopyNumberHint(LantavoPrintObject printObject)
        {
            return GetLocalizedFormatString("TechnicalLabel_PageSetCopyNumber_Hint", printObject.PageIndex + 1, printObject.PageDetail.FileDetail.TotalNumberOfPages,
                printObject.SetNumber + 1, printObject.CopyNumber + 1, printObject.PrintRelatedPageIndex + 1);
        }

        private string GetJobOwnerHint(string jobOwner)
        {
            // A blank owner is shown with the localized not-available text instead of an empty
            // value.
            return GetLocalizedFormatString("TechnicalLabel_JobOwner_Hint", !String.IsNullOrWhiteSpace(jobOwner) ? jobOwner : GetLocalizedFormatString("TechnicalLabel_NotAvailable"));
        }

        private string GetJobNumberHint(long jobId)
        {
            return GetLocalizedFormatString("TechnicalLabel_JobNumber_Hint", jobId);
        }

        private string GetScaleHint(double scaling)
        {
            return GetLocalizedFormatString("TechnicalLabel_Scale_Hint", scaling);
        }

        private string GetOutputDpiHint(LantavoResolution printResolution)
        {
            return GetLocalizedFormatString("TechnicalLabel_OutputDpi_Hint", printResolution.ToInformation());
        }

        private string GetProgramNameHint(string jobCreatorApplication)
        {
            return GetLocalizedFormatString("TechnicalLabel_ProgramName_Hint", jobCreatorApplication);
        }

        private string GetProgramVersionHint()
        {
            // The version comes from the assembly that contains this manager, not from the job's
            // creator application.
            return GetLocalizedFormatString("TechnicalLabel_ProgramVersion_Hint", Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }

        private string GetPrinterHint(LantavoInstalledPrinter usedPrinter, LantavoMediaInfoVersion mediaInfoVersion, LantavoPrintModeVersion printModeVersion)
        {
            return GetLocalizedFormatString("TechnicalLabel_Printer_Hint", usedPrinter.DisplayName, mediaInfoVersion.DisplayName, printModeVersion.DisplayName);
        }

        private string GetSourceDpiHint(LantavoPageDetail pageDetail, int renderDpi)
        {
            if (pageDetail is LantavoRasterPageDetail)
            {
                return GetLocalizedFormatString("TechnicalLabel_SourceDpi_Hint", (pageDetail as LantavoRasterPageDetail).Resolution.ToInformation());
            }
            if (pageDetail is LantavoPostscriptPageDetail || pageDetail is LantavoPdfPageDetail || pageDetail is LantavoHpglPageDetail)
            {
                return GetLocalizedFormatString("TechnicalLabel_RenderDpi_Hint", renderDpi);
            }
            return null;
        }

        private string GetFilterHint(LantavoJobArea jobArea)
        {
            return GetPrintQualityPresetHint(jobArea);
        }

        private string GetPrintQualityPresetHint(LantavoJobArea jobArea)
        {
            // The first visible preset that fits the area's print quality setting for its print
            // mode tag is named; the order of Presets decides between several fitting ones, and
            // with no fit the localized custom text is shown.
            LantavoPrintQualityPreset preset = _printQualityPresetManager.Presets.FirstOrDefault(x => x.IsVisible && x.IsFitting(jobArea.PrintQualitySetting, jobArea.PrintModeIdentifier.TagId));
            return GetLocalizedFormatString("TechnicalLabel_PrintQualityPreset_Hint", preset?.DisplayName ?? GetLocalizedFormatString("TechnicalLabel_Custom"));
        }

        /// <summary>
        /// HPGL pages get the HPGL preset hint, PostScript and PDF pages the PS preset hint, and
        /// all other pages null.
        /// </summary>
        private string GetFileSpecificPresetHint(LantavoPageDetail pageDetail, LantavoJobArea jobArea)

        {
            if (pageDetail is LantavoHpglPageDetail)
            {
                return GetHPGLPresetHint(jobArea);
            }
            if (pageDetail is LantavoPostscriptPageDetail || pageDetail is LantavoPdfPageDetail)
            {
                return GetPSPresetHint(jobArea);
            }
            return null;
        }

        private string GetPSPresetHint(LantavoJobArea jobArea)
        {
            // A PS preset matches only when its setting has equal content to the area's PS
            // setting; the HPGL variant below works the same way with the HPGL setting.
            LantavoPsPreset preset = _psPresetManager.Presets.FirstOrDefault(x => x.IsVisible && jobArea.PsSetting.ContentEquals(x.Setting));
            return GetLocalizedFormatString("TechnicalLabel_PSPreset_Hint", preset?.DisplayName ?? GetLocalizedFormatString("TechnicalLabel_Custom"));
        }

        private string GetHPGLPresetHint(LantavoJobArea jobArea)
        {
            var preset = _hpglPresetManager.Presets.FirstOrDefault(x => x.IsVisible && jobArea.HpglSetting.ContentEquals(x.Setting));
            return GetLocalizedFormatString("TechnicalLabel_HPGLPreset_Hint", preset?.DisplayName ?? GetLocalizedFormatString("TechnicalLabel_Custom"));
        }

        /// <summary>
        /// Gets color management hint based on the specified <paramref name="jobArea"/>.
        /// Returned color mode indicator is a page scope.
        /// </summary>
        /// <param name="jobArea">Job area.</param>
        /// <param name="printerSupportsColor">Does printer support color? </param>
        /// <returns>Color management hint.</returns>
        private string GetColorManagementHint(LantavoJobArea jobArea, bool printerSupportsColor)
        {
            // Auto is resolved from the printer's capability before delegating: color when the
            // printer supports color, gray otherwise; any explicit mode is passed through
            // unchanged.
            if (jobArea.PrintQualitySetting.ColorMode == LantavoColorMode.Auto)
            {
                var effectiveColorMode = printerSupportsColor ? LantavoColorMode.Color : LantavoColorMode.Gray;
                return GetColorManagementHint(jobArea, effectiveColorMode);
            }
            return GetColorManagementHint(jobArea, jobArea.PrintQualitySetting.ColorMode);
        }

        /// <summary>
        /// Gets <paramref name="jobArea"/> parameterized color management hint.
        /// Color mode indicator (<paramref name="jobColorMode"/>) is a page scope and must be defined.
        /// </summary>
        /// <param name="jobArea">Job area.</param>
        /// <param name="jobColorMode">Page scoped color mode indicator.</param>
        /// <returns>Color management hint based on the <paramref name="jobArea"/> and <paramref name="jobColorMode"/>.</returns>
        private string GetColorManagementHint(LantavoJobArea jobArea, LantavoColorMode jobColorMode)
        {
            string colorModeHint;

            // Black-white and gray each map to one fixed hint, while color branches further on the
            // area's color management color space; anything unexpected yields an empty string plus
            // a trace warning.
            switch (jobColorMode)
            {
                case LantavoColorMode.BlackWhite:
                    colorModeHint = GetLocalizedFormatString("TechnicalLabel_ColorManagement_BlackWhite_Hint");
                    break;

                case LantavoColorMode.Gray:
                    colorModeHint = GetLocalizedFormatString("TechnicalLabel_ColorManagement_Gray_Hint");
                    break;

                case LantavoColorMode.Color:
                    var iccSetting = jobArea.PrintQualitySetting.IccSetting;
                    switch (jobArea.PrintQualitySetting.ColorManagementColorSpace)
                    {
                        case LantavoColorManagementColorSpace.Rgb:
                            colorModeHint = GetLocalizedFormatString("TechnicalLabel_ColorManagement_Color_RGB_Hint");
                            break;

                        case LantavoColorManagementColorSpace.CmykDirect:
                            colorModeHint = GetLocalizedFormatString("TechnicalLabel_ColorManagement_Color_CMYK_DIRECT_Hint");
                            break;

                        case LantavoColorManagementColorSpace.Cmyk:
                            if (iccSetting != null)
                            {
                                // Profile ids that match no color profile give a null display
                                // name, which String.Format renders as empty text inside the
                                // extended CMYK hint.
                                string rgbProfile = _colorProfileManager.Presets.FirstOrDefault(x => x.Id == iccSetting.RgbInputProfileId)?.DisplayName;
                                string cmykProfile = _colorProfileManager.Presets.FirstOrDefault(x => x.Id == iccSetting.CmykInputProfileId)?.DisplayName;
                                colorModeHint = GetLocalizedFormatString("TechnicalLabel_ColorManagement_Color_CMYK_Extended_Hint",
                                    rgbProfile, iccSetting.RgbUseEmbeddedProfile,
                                    cmykProfile, iccSetting.CmykUseEmbeddedProfile, iccSetting.RenderingIntent, iccSetting.UseFastColor, iccSetting.UseX3Profile,
                                    iccSetting.DisableColorManagementForDeviceCmyk);
                            }
                            else
                            {
                                colorModeHint = GetLocalizedFormatString("TechnicalLabel_ColorManagement_Color_CMYK_Simple_Hint");
                            }
                            break;

                        case LantavoColorManagementColorSpace.Lab:
                            if (iccSetting != null)
                            {
                                // The Lab hint lists the same input profiles and embedded-profile
                                // flags as the CMYK one, plus the rendering intent, but none of
                                // the further CMYK-only options.
                                string rgbProfile = _colorProfileManager.Presets.FirstOrDefault(x => x.Id == iccSetting.RgbInputProfileId)?.DisplayName;
                                string cmykProfile = _colorProfileManager.Presets.FirstOrDefault(x => x.Id == iccSetting.CmykInputProfileId)?.DisplayName;
                                colorModeHint = GetLocalizedFormatString("TechnicalLabel_ColorManagement_Color_LAB_Extended_Hint",
                                    rgbProfile, iccSetting.RgbUseEmbeddedProfile,
                                    cmykProfile, iccSetting.CmykUseEmbeddedProfile, iccSetting.RenderingIntent);
                            }
                            else
                            {
                                colorModeHint = GetLocalizedFormatString("TechnicalLabel_ColorManagement_Color_LAB_Simple_Hint");
                            }
                            break;

                        default:
                            colorModeHint = string.Empty;
                            LantavoTracer.TraceWarning("Unexpected color space: {0}", jobArea.PrintQualitySetting.ColorMode);
                            break;
                    }
                    break;

                default:
                    colorModeHint = string.Empty;
                    LantavoTracer.TraceWarning("Unexpected color management color space: {0}", jobArea.PrintQualitySetting.ColorManagementColorSpace);
                    break;
            }
            return colorModeHint;
        }

        /// <summary>
        /// The culture is read from the setting manager on every call, so a culture change applies
        /// to all print objects converted afterwards.
        /// </summary>
        private string GetLocalizedString(string localizationKey)
        {
            return _settingManager.CurrentCulture.GetLocalizedStringForKey(localizationKey);
        }

        /// <summary>
        /// The same culture is used for both the lookup and the formatting, so numbers such as the
        /// scale appear with that culture's decimal separator.
        /// </summary>
        private string GetLocalizedFormatString(string localizationKey, params object[] args)
        {
            string format = GetLocalizedString(localizationKey);
            return String.Format(_settingManager.CurrentCulture, format, args);
        }

        /// <summary>
        /// Sets folding and exit tray to print object.
        /// </summary>
        /// <param name="printObject">The print object.</param>
        /// <param name="jobArea">The job area.</param>
        /// <param name="usedPrinter">The used printer.</param>
        private static void SetFoldingAndExitTrayToPrintObject(LantavoPrintObject printObject, LantavoJobArea jobArea, LantavoInstalledPrinter usedPrinter)
        {
            // These -1 and Undefined values are what the print object keeps when the printer
            // reports no exit trays at all.
            printObject.ExitTray = -1;
            printObject.FoldingProgram = -1;
            printObject.DelayForNextPage = -1;
            printObject.ExitPaperOrder = LantavoPaperOrder.Undefined;
            if (usedPrinter.PrinterStateInfo.ExitTray.Any())
            {
                // Available locations are intersected with the printer's default configuration
                // when the area asks for Default, or with the area's requested locations
                // otherwise; the first reported tray whose location is contained in that result is
                // taken.
                LantavoExitTrayLocation availableExitTrayLocations = usedPrinter.GetAvailableExitTrayLocations();
                if (jobArea.Finishing.ExitTray.HasFlag(LantavoExitTrayLocation.Default))
                {
                    availableExitTrayLocations &= usedPrinter.ExitTrayConfiguration.Default;
                }
                else
                {
                    availableExitTrayLocations &= jobArea.Finishing.ExitTray;
                }
                LantavoExitTray exitTray = usedPrinter.PrinterStateInfo.ExitTray.FirstOrDefault(x => availableExitTrayLocations.HasFlag(x.Location));
                // Folding overrides the chosen tray: when folding is requested, a folder is
                // installed and the effective folding program number is non-zero, the program and
                // page delay are copied and the tray becomes the one whose index equals the
                // folder's exit tray.
                if (jobArea.Finishing.Folding != null)
                {
                    if (jobArea.Finishing.Folding.DoFolding)
                    {
                        LantavoFolder folder = usedPrinter.PrinterStateInfo.Folder;
                        if (folder != null)
                        {
                            if (folder.Installed.Installed &&
                                (jobArea.EffectiveScalingPlacement.OutputFoldingProgramNumber != 0))
                            {
                                printObject.FoldingProgram = jobArea.EffectiveScalingPlacement.OutputFoldingProgramNumber;
                                printObject.DelayForNextPage = jobArea.EffectiveScalingPlacement.OutputDelayForNextPage;
                                exitTray =
                                    usedPrinter.PrinterStateInfo.ExitTray.FirstOrDefault(
                                        x => x.Index == folder.ExitTray);
                            }
                        }
                    }
                }
                // When no tray matches, only an error is traced; the print object keeps the -1
                // tray and undefined paper order and the conversion continues.
                if (exitTray != null)
                {
                    printObject.ExitTray = exitTray.Index;
                    printObject.ExitPaperOrder = exitTray.PaperOrder;
                }
                else
                {
                    LantavoTracer.TraceError("No exit tray found");
                }
            }
        }

        /// <summary>
        /// Sets feeder to the print object.
        /// </summary>
        /// <param name="printObject">The print object which is modified.</param>
        /// <param name="jobObject">The job object.</param>
        /// <param name="usedPrinter">The used printer.</param>
        private void SetFeederToPrintObject(LantavoPrintObject printObject, LantavoJobObject jobObject, LantavoInstalledPrinter usedPrinter)
        {
            LantavoJobArea jobArea = jobObject.JobPanel.JobArea;

            // MediaSizeId starts at -1 and is checked again at the end; if no branch below sets
            // it, the method throws.
            printObject.MediaSizeId = -1;

            // find possible feeder based on loaded media size
            var possibleFeeders = jobObject.PossibleFeeders(usedPrinter, _serverSetting.SystemSetting.WorkflowSetting.RollWidthTolerance).ToList();
            // Possible feeders are sorted by the width of their loaded media, narrowest first, and
            // the first one is used; with rolls of 914 mm and 610 mm loaded, the 610 mm feeder
            // wins.
            possibleFeeders.Sort((x, y) => x.LoadedMedia.MediaSize.X.CompareTo(y.LoadedMedia.MediaSize.X));
            LantavoFeeder usedFeeder = possibleFeeders.FirstOrDefault();
            if (usedFeeder != null)
            {
                printObject.UsedFeederIndex = usedFeeder.Index;
                printObject.MediaSizeId = usedFeeder.LoadedMedia.MediaSize.Id;
                printObject.RollWidth = usedFeeder.LoadedMedia.MediaSize.X;
                LantavoTracer.TraceInfo("Set media size id to {0} ({1} mm) due to possible feeder {2}", printObject.MediaSizeId, printObject.RollWidth, printObject.UsedFeederIndex);
            }

            // For the host printer in multiple queueing mode the feeder index is forced to
            // uint.MaxValue, overriding any feeder picked above, and the media size is then taken
            // from the request or from a search for the best fitting size.
            if (usedPrinter.IsHostPrinter && _serverSetting.SystemSetting.HostPrinterSetting.QueueingMode == LantavoJobQueueingMode.Multiple)
            {
                printObject.UsedFeederIndex = uint.MaxValue;
                // Any requested media size id other than -1 and -3 is used directly; First throws
                // InvalidOperationException when the printer lists no size with that id, and
                // JobObjectsToPrintObjects only traces that exception.
                if (jobArea.RequestedFeederMediaSizeId != -1 && jobArea.RequestedFeederMediaSizeId != -3)
                {
                    // Use media size directly
                    printObject.MediaSizeId = jobArea.RequestedFeederMediaSizeId;
                    printObject.RollWidth = usedPrinter.PrinterStateInfo.MediaSizes.MediaSizes.First(x => x.Id == printObject.MediaSizeId).X;
                    LantavoTracer.TraceInfo("Set media size id to {0} as set in RequestedFeederMediaSizeId", printObject.MediaSizeId);
                }
                else if (_serverSetting.SystemSetting.HostPrinterSetting.MediaSizeMode == LantavoHostPrinterMediaSizeMode.Minimal || printObject.MediaSizeId < 0)
                {
                    // This search runs in minimal media size mode or when no feeder gave a size; a
                    // wastage of -1 is passed on to the fitting function when the area ignores
                    // wastage.
                    double wastage = usedPrinter.Placement.MaximumWastage;
                    if (jobObject.JobPanel.JobArea.IgnoreWastage)
                    {
                        wastage = -1;
                    }
                    LantavoMillimeterRectangle scaledAbsoluteOutputRectangle = jobObject.JobPanel.ScaledAbsoluteOutputRectangle;
                    double targetWidth = scaledAbsoluteOutputRectangle.Size.Width;
                    // For output rotated by 90 or 270 degrees the printed width is the rectangle's
                    // height; a 600 by 900 mm output rotated by 90 degrees gives a target width of
                    // 900.
                    if (jobArea.EffectiveScalingPlacement.OutputRotation == LantavoRotation.Rotated90Degrees ||
                        jobArea.EffectiveScalingPlacement.OutputRotation == LantavoRotation.Rotated270Degrees)
                    {
                        targetWidth = scaledAbsoluteOutputRectangle.Size.Height;
                    }

                    // Determine minimum width and height for all media excluding sheets if no sheet forced
                    LantavoMargin margin = new LantavoMargin();
                    // Candidate sizes come from the printer's feeders for the requested feeder
                    // type and are then narrowed to those the scaled output rectangle fits into,
                    // with an empty margin, the roll width tolerance and the wastage from above.
                    var mediaSizes = usedPrinter.PrinterStateInfo.MediaSizes.PossibleMediaSizes(usedPrinter.PrinterStateInfo.Feeders, jobObject.JobPanel.JobArea.RequestedFeederType);
                    var possibleMediaSizes = scaledAbsoluteOutputRectangle.MediaSizesFittingBySize(jobObject, mediaSizes, margin, _serverSetting.SystemSetting.WorkflowSetting.RollWidthTolerance, wastage);
                    // The cut type follows the requested feeder type, and an undefined cut type
                    // falls back to Cut.
                    var correspondingCutType = jobObject.JobPanel.JobArea.RequestedFeederType.CorrespondingMediaCutType();
                    if (correspondingCutType == LantavoMediaCutType.Undefined)
                    {
                        correspondingCutType = LantavoMediaCutType.Cut;
                    }
                    // With a target width of 600 mm, fitting widths of 610 and 914 mm give
                    // differences of 10 and 314, so 610 is chosen; sizes with the same width are
                    // then ordered by length.
                    possibleMediaSizes = possibleMediaSizes
                        .Where(x => x.CutType == correspondingCutType)
                        .OrderBy(x => Math.Abs(targetWidth - x.X)) // determine media size which width is the closest the printed data width
                        .ThenBy(x => x.Y); // if there are multiple sizes the shortest is used
                    if (possibleMediaSizes.Any())
                    {
                        printObject.MediaSizeId = possibleMediaSizes.First().Id;
                        printObject.RollWidth = possibleMediaSizes.First().X;
                        LantavoTracer.TraceInfo("Set media size id to {0} as smallest fitting media size", printObject.MediaSizeId);
                    }
                }
            }

            // This ArgumentException is caught by JobObjectsToPrintObjects, which sets the job
            // object's status to Error with a finish time.
            if (printObject.MediaSizeId == -1)
            {
                throw new ArgumentException("No feeder or media size found");
            }

            // The chosen media size id is also written back to the job object, not only to the
            // print object.
            jobObject.UsedFeederMediaSizeId = printObject.MediaSizeId;
            printObject.RequestedFeederType = jobArea.RequestedFeederType;
        }

        /// <summary>
        /// Sets the media zoom to print object.
        /// </summary>
        /// <param name="printObject">The print object.</param>
        /// <param name="usedPrinter">The used printer.</param>
        private void SetMediaZoomToPrintObject(LantavoPrintObject printObject, LantavoInstalledPrinter usedPrinter)
        {
            LantavoSystemSetting systemSetting = _serverSetting.SystemSetting;
            if (usedPrinter.IsHostPrinter && systemSetting.HostPrinterSetting != null)
            {
                // SingleOrDefault throws InvalidOperationException when the host printer setting
                // holds more than one zoom entry for the same media id; with no entry the
                // additional scale factors are left untouched.
                LantavoMediaZoom mediaZoom = systemSetting.HostPrinterSetting.MediaZoom.SingleOrDefault(x => x.MediaId == printObject.MediaPrintModeVersionPath.MediaId);
                if (mediaZoom != null)
                {
                    printObject.AdditionalScaleFactorX = mediaZoom.ZoomX;
                    printObject.AdditionalScaleFactorY = mediaZoom.ZoomY;
                }
            }
        }

        /// <summary>
        /// Sets stamp data to the specified print object.
        /// </summary>
        /// <param name="printObject">The print object.</param>
        /// <param name="jobArea">The job area.</param>
        /// <param name="jobData">The job data.</param>
        private void SetStampToPrintObject(LantavoPrintObject printObject, LantavoJobArea jobArea, ILantavoBasicJobData jobData)
        {
            // A new stamp setting is always assigned, so a print object whose area names no known
            // stamp preset still carries an empty stamp rather than null.
            printObject.Stamp = new LantavoStampSetting();
            LantavoStampPreset stampPreset = _stampPresetManager.Presets.FirstOrDefault(x => x.Id == jobArea.StampId);
            if (stampPreset != null)
            {
                printObject.Stamp.UpdateFrom(stampPreset.Setting);
                // Placeholders in the stamp text are expanded from the printer of the area's
                // TargetId, the network setting, the page, the job data, the scan counter and the
                // current culture.
                var expander = new LantavoStampPlaceholderExpander(_targetManager.GetTarget(jobArea.TargetId) as LantavoInstalledPrinter,
                    _settingManager.NetworkSetting, jobArea.JobPage, jobData, _settingManager.ScanCounter, _settingManager.CurrentCulture);
                printObject.Stamp.TextContent = expander.ExpandText(printObject.Stamp.TextContent);
                // The image path from the preset is passed through the stamp preset manager's
                // resolver before it is handed on.
                printObject.Stamp.ImagePath = _stampPresetManager.ResolveImagePath(printObject.Stamp.ImagePath);
            }
        }

        /// <summary>
        /// Checks the state of the dongle and sets the flag <see cref="LantavoPrintObject.UseSpecialDemoStamp"/>
        /// </summary>
        /// <param name="printObject">The print object.</param>
        /// <param name="jobArea">The JobData.</param>
        /// <remarks>This function checks each function in a bitmasked modus</remarks>
        private void SetDongleToPrintObject(LantavoPrintObject printObject, LantavoJobArea jobArea)
        {
            // Check only jobs which have a result, scans and prints
            var jobItem = jobArea.JobPage.JobFile.JobItem;
            // The flag below only ever changes from false to true until the final test print
            // check, so any one unlicensed feature is enough to request the special demo stamp.
            var fileDetail = jobArea.JobPage.JobFile.FileDetail;
            var useSpecialDemoStamp = false;

            // Check whether all Modules are licensed, define a inverse test cause the license is not optimized

            // PDF need its own dongle state
            switch (fileDetail.FileType)
            { 
                // PDF file types check feature 20 no matter which creator type sent the job; this
                // check adds to, and does not replace, the creator check below.
                case LantavoFileType.Pdf:
                case LantavoFileType.PdfRendered:
                    if (!_licenseManager.IsFeatureLicensed(20))
                    {
                        useSpecialDemoStamp = true;
                    }
                    break;
            }

            // The creator checks form an else-if chain, so only the first matching flag in this
            // order is tested; a creator carrying both PDFSender and WebSender checks feature 6
            // only, and a creator matching none falls into the final else, which checks feature 1
            // like ReceiveFile.
            if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.PDFSender))
            {
                if (!_licenseManager.IsFeatureLicensed(6))
                {
                    useSpecialDemoStamp = true;
                }
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.PostscriptSender))
            {
                if (!_licenseManager.IsFeatureLicensed(7))
                {
                    useSpecialDemoStamp = true;
                }
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.WebSender))
            {
                if (!_licenseManager.IsFeatureLicensed(4))
                {
                    useSpecialDemoStamp = true;
                }
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.StructuredContent))
            {
                if (!_licenseManager.IsFeatureLicensed(8))
                {
                    useSpecialDemoStamp = true;
                }
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.PrintStreamSender))
            {
                // For this creator a missing feature 9 stamps only jobs with Print or Export
                // flags; other job types pass.
                if (!_licenseManager.IsFeatureLicensed(9))
                {
                    if (jobItem.JobType.HasAny(LantavoJobTypes.Print | LantavoJobTypes.Export))
                    {
                        useSpecialDemoStamp = true;
                    }
                }
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.HPGLSender))
            {
                if (!_licenseManager.IsFeatureLicensed(3))
                {
                    useSpecialDemoStamp = true;
                }
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.PNGSender))
            {
                if (!_licenseManager.IsFeatureLicensed(11))
                {
                    useSpecialDemoStamp = true;
                }
            }
            else if (jobItem.JobCreatorType.HasAny(LantavoClientTypes.DynamicOpenApiImportClient | LantavoClientTypes.DynamicOpenApiExportClient))
            {
                // For the dynamic open API clients every job type flag is checked on its own, so a
                // job with several flags has to pass every one of the matching feature checks; for
                // Copy and Print the feature depends on whether the area's target is the host
                // printer.
                if (jobItem.JobType.HasFlag(LantavoJobTypes.Copy))
                {
                    if (_targetManager.HostPrinter.Id == jobArea.TargetId)
                    {
                        if (!_licenseManager.IsFeatureLicensed(14))
                        {
                            useSpecialDemoStamp = true;
                        }
                    }
                    else
                    {
                        if (!_licenseManager.IsFeatureLicensed(23)) // scanner
                        {
                            useSpecialDemoStamp = true;
                        }
                    }
                }
                if (jobItem.JobType.HasFlag(LantavoJobTypes.Print))
                {
                    if (_targetManager.HostPrinter.Id == jobArea.TargetId)
                    {
                        if (!_licenseManager.IsFeatureLicensed(15))
                        {
                            useSpecialDemoStamp = true;
                        }
                    }
                    else
                    {
                        if (!_licenseManager.IsFeatureLicensed(24)) // scanner
                        {
                            useSpecialDemoStamp = true;
                        }
                    }
                }
                if (jobItem.JobType.HasFlag(LantavoJobTypes.CopyExport))
                {
                    if (!_licenseManager.IsFeatureLicensed(16))
                    {
                        useSpecialDemoStamp = true;
                    }
                }
                if (jobItem.JobType.HasFlag(LantavoJobTypes.Scan))
                {
                    if (!_licenseManager.IsFeatureLicensed(17))
                    {
                        useSpecialDemoStamp = true;
                    }
                }
                if (jobItem.JobType.HasFlag(LantavoJobTypes.Export))
                {
                    if (!_licenseManager.IsFeatureLicensed(18))
                    {
                        useSpecialDemoStamp = true;
                    }
                }
                if (jobItem.JobType.HasFlag(LantavoJobTypes.CopyPrint))
                {
                    if (!_licenseManager.IsFeatureLicensed(19))
                    {
                        useSpecialDemoStamp = true;
                    }
                }
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.TiffSender))
            {
                if (!_licenseManager.IsFeatureLicensed(10))
                {
                    useSpecialDemoStamp = true;
                }
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.HardwareSender))
            {
                if (!_licenseManager.IsFeatureLicensed(5))
                {
                    useSpecialDemoStamp = true;
                }
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.ReceiveFile))
            {
                if (!_licenseManager.IsFeatureLicensed(1))
                {
                    useSpecialDemoStamp = true;
                }
            }
            else
            {
                if (!_licenseManager.IsFeatureLicensed(1))
                {
                    useSpecialDemoStamp = true;
                }
            }

            // Test Printer prints have no license
            if (jobItem.JobType.HasAny(LantavoJobTypes.TestPrint | LantavoJobTypes.RepeatLastPrint))
            {
                // Test prints and repeats of the last print never get the demo stamp, whatever the
                // checks above decided.
                useSpecialDemoStamp = false;
            }

            // The print object's flag is only ever set here, never cleared, so a value already
            // true stays true.
            if (useSpecialDemoStamp)
            {
                printObject.UseSpecialDemoStamp = true;
            }
        }

        /// <summary>
        /// Sets the prrocessinghstatus of a print set and it's objects.
        /// </summary>
        /// <param name="printSet">The print set.</param>
        /// <param name="status">The status.</param>
        [LantavoTraceEntryExit]
        private void SetProcessingStatus(LantavoPrintSet printSet, LantavoProcessingStatuses status)
        {
            if (printSet != null)
            {
                // A finish time is recorded only for Finished, Canceled and Error; for other
                // statuses null is passed to the job manager.
                DateTime? finishedAt = default(DateTime?);
                if (status.HasFlag(LantavoProcessingStatuses.Finished) || status.HasFlag(LantavoProcessingStatuses.Canceled) || status.HasFlag(LantavoProcessingStatuses.Error))
                {
                    finishedAt = DateTime.Now;
                }

                // The status goes to every print object of every task in the set, one job manager
                // update per print object id.
                foreach (LantavoPrintObject printObject in printSet.PrintTasks.SelectMany(x => x.PrintObjects))
                {
                    _jobManager.UpdateJobObjectStatus(printObject.Id, status, finishedAt);
                }
            }
        }

        /// <summary>
        /// Checks the state of the printer whether a print set can be send.
        /// </summary>
        /// <param name="printer">The printer.</param>
        /// <returns>
        /// True if print set can be send, False otherwise.
        /// </returns>
        [LantavoTraceEntryExit]
        private static bool PrinterAvailable(LantavoInstalledPrinter printer)
        {
            // A null printer counts as unavailable; otherwise the printer has to be available, not
            // paused, not in configuration, free of errors and not doing any activity in
            // printerActivitiesBlockingPrint.
            bool isAvailable = false;
            if (printer != null)
            {
                isAvailable = printer.IsAvailable && !printer.IsPaused && !printer.IsInConfiguration &&
                              printer.PrinterStateInfo.State.Errors == LantavoPrinterErrors.None &&
                              !printer.PrinterStateInfo.State.Activities.HasAny(printerActivitiesBlockingPrint);
            }
            return isAvailable;
        }

        /// <summary>
        /// Determines whether the specified printer has no print sets in queue.
        /// </summary>
        /// <param name="printerId">The printer identifier.</param>
        /// <returns>
        ///   <c>true</c> if the specified printer has print sets in queue; otherwise, <c>false</c>.
        /// </returns>
        private bool PrinterQueueHasEnoughJobs(long printerId)
        {
            // The result is true as soon as the printer's collection holds one print set; the
            // queue is fetched before the read lock is taken because GetPrintSetPriorityQueue
            // takes the same lock itself, which the default lock does not allow recursively.
            LantavoPrioritizedCollection<LantavoPrintSet, LantavoPrintSetPriority> printSetPriorityQueue = GetPrintSetPriorityQueue(printerId);
            _printSetScheduleLock.EnterReadLock();
            try
            {
                return printSetPriorityQueue.Any();
            }
            finally
            {
                _printSetScheduleLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Includes the specified print set in specified printer queue.
        /// </summary>
        /// <param name="printerId">The printer identifier.</param>
        /// <param name="printSet">The print set.</param>
        /// <param name="includeLikeAdd">if set to <c>true</c> [include like add].</param>
        private void PrinterQueueInclude(long printerId, LantavoPrintSet printSet, bool includeLikeAdd)
        {
            // The inclusion itself happens under the write lock so it cannot interleave with
            // readers peeking or counting the same collection.
            LantavoPrioritizedCollection<LantavoPrintSet, LantavoPrintSetPriority> printSetPriorityQueue = GetPrintSetPriorityQueue(printerId);
            _printSetScheduleLock.EnterWriteLock();
            try
            {
                printSetPriorityQueue.Include(printSet, includeLikeAdd);
            }
            finally
            {
                _printSetScheduleLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Clears the queue of specified printer identifier and returns the all previously contained print sets.
        /// </summary>
        /// <param name="printerId">The printer identifier.</param>
        /// <returns>
        /// Enumeration of print sets which was the content of queue to clear.
        /// </returns>
        private IEnumerable<LantavoPrintSet> PrinterQueueClear(long printerId)
        {
            LantavoPrioritizedCollection<LantavoPrintSet, LantavoPrintSetPriority> printSetPriorityQueue = GetPrintSetPriorityQueue(printerId);
            _printSetScheduleLock.EnterWriteLock();
            try
            {
                // The sets are copied into a list before clearing, so the caller can update their
                // statuses after the lock is released.
                var printSetsToRemove = new List<LantavoPrintSet>(printSetPriorityQueue);
                printSetPriorityQueue.Clear();
                return printSetsToRemove;
            }
            finally
            {
                _printSetScheduleLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Gets the print set queue by specified printer identifier.
        /// </summary>
        /// <param name="printerId">The printer identifier.</param>
        /// <returns>Print set priority queue.</returns>
        private LantavoPrioritizedCollection<LantavoPrintSet, LantavoPrintSetPriority> GetPrintSetPriorityQueue(long printerId)
        {
            // Double-checked creation: a read lock looks the printer up first, and only on a miss
            // is the write lock taken and the lookup repeated, so two threads missing together
            // still create only one collection per printer.
            LantavoPrioritizedCollection<LantavoPrintSet, LantavoPrintSetPriority> printSetPriorityQueue;
            _printSetScheduleLock.EnterReadLock();
            bool queueFound;
            try
            {
                queueFound = _printSetSchedule.TryGetValue(printerId, out printSetPriorityQueue);
            }
            finally
            {
                _printSetScheduleLock.ExitReadLock();
            }
            if (!queueFound)
            {
                _printSetScheduleLock.EnterWriteLock();
                try
                {
                    if (!_printSetSchedule.TryGetValue(printerId, out printSetPriorityQueue))
                    {
                        // The priority function returns Normal for every print set, so all sets of
                        // a printer share one priority level.
                        Func<LantavoPrintSet, LantavoPrintSetPriority> itemPriority = (x => LantavoPrintSetPriority.Normal);
                        printSetPriorityQueue = new LantavoPrioritizedCollection<LantavoPrintSet, LantavoPrintSetPriority>(itemPriority);
                        _printSetSchedule[printerId] = printSetPriorityQueue;
                    }
                }
                finally
                {
                    _printSetScheduleLock.ExitWriteLock();
                }
            }
            // The collection is returned outside the lock; callers take the lock again for each
            // operation on it.
            return printSetPriorityQueue;
        }

        /// <summary>
        /// Schedules jobs for specified printer identifier.
        /// </summary>
        /// <param name="printerId">The printer identifier.</param>
        private void ScheduleJobsForPrinter(long printerId)
        {
            // Only installed printers are considered; an id without a matching printer just logs a
            // warning and schedules nothing.
            var printer = _targetManager.InstalledPrinters.FirstOrDefault(x => x.Id == printerId);

            if (printer == null)
            {
                LantavoTracer.TraceWarning("No printer for ID {0}. Jobs will not be scheduled.", printerId);
                return;
            }

            ScheduleJobsForPrinter(printer);
        }

        /// <summary>
        /// Schedules jobs for specified printer.
        /// </summary>
        /// <param name="printer">The printer.</param>
        [LantavoTraceEntryExit]
        private void ScheduleJobsForPrinter(LantavoInstalledPrinter printer)
        {
            // When print is stopped or the printer is not available, the else branch clears the
            // printer's schedule and closes the sets it held instead of fetching work.
            if (!_jobManager.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.StopPrint)
                && PrinterAvailable(printer))
            {
                // Nothing is fetched while the printer already has at least one print set waiting
                // to be sent.
                if (!PrinterQueueHasEnoughJobs(printer.Id))
                {
                    IEnumerable<LantavoPrintTask> printTasks;
                    IEnumerable<LantavoPrintObject> printObjects;
                    bool addedPrintSet = false;

                    // Store all closed job items not returned as no job for printer at the end of loop
                    var closedPeekedJobItems = new List<LantavoJobItem>();
                    // The job manager's iteration for this printer is reset first, so the loop
                    // below starts again from its first job item each time scheduling runs.
                    _jobManager.ResetNextJobItemForPrinter(printer.Id);
                    LantavoJobItem jobItem = _jobManager.GetNextJobItemForPrinter(printer.Id);
                    while (jobItem != null)
                    {
                        // Store jobItem as it has left the job manager queue to ensure finished/closed status saving
                        // if no job found for printer.
                        closedPeekedJobItems.Add(jobItem);
                        // Under an urgent-only stop, only job items with urgent priority are
                        // processed; others are skipped but still collected for storing back.
                        if (!_jobManager.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.StopPrintUrgent) ||
                            (jobItem.JobPriority == LantavoPendingJobPriority.Urgent))
                        {
                            // The effective scaling and placement is refreshed before filtering,
                            // because the printability check and the media size selection read it.
                            RefreshScalingPlacement(jobItem);

                            // Filtering also recalculates waiting reasons and needed media sizes
                            // on the job item's objects and areas, so the waiting-reason check
                            // right after it sees fresh values.
                            IEnumerable<LantavoJobObject> printableJobObjects = FilterPrintableJobObjects(jobItem, printer);

                            // job not finished and on this printer?
                            if (printableJobObjects.Any())
                            {
                                // job is printable?
                                if (jobItem.GetWaitingReasons() == LantavoWaitingReasons.None)
                                {
                                    string creatorApplication = string.Empty;
                                    // The creator application name is looked up by the job creator
                                    // type and only feeds the program name hint.
                                    _accountingLogManager.SenderNames.TryGetValue(jobItem.JobCreatorType, out creatorApplication);
                                    printObjects = JobObjectsToPrintObjects(printableJobObjects,
                                        LantavoBasicJobData.Create(jobItem), printer, creatorApplication);
                                    if (printObjects.Any())
                                    {
                                        // Set processing state of the converted job objects
                                        // at this point all job objects are valid
                                        foreach (LantavoPrintObject printObject in printObjects)
                                        {
                                            // Each converted object's job object is marked
                                            // PrintSetSent; objects whose conversion failed keep
                                            // whatever status the conversion left.
                                            printableJobObjects.First(x => x.Id == printObject.Id).Status = LantavoProcessingStatuses.PrintSetSent;
                                        }

                                        // The piece length is the printer's maximum length, capped
                                        // by the host printer's maximum image length when that is
                                        // positive; 15000 and 5000 give 5000, and a maximum of 0
                                        // leaves 15000.
                                        double pagePieceLength = printer.MaximumSize.Y;
                                        if (_serverSetting.SystemSetting.HostPrinterSetting.MaximumImageLength > 0)
                                        {
                                            pagePieceLength = Math.Min(pagePieceLength,
                                                _serverSetting.SystemSetting.HostPrinterSetting.MaximumImageLength);
                                        }
                                        // The converted print objects are split into print tasks
                                        // using that piece length and the workflow setting.
                                        printTasks = LantavoEngineJobManagerStatic.CreatePrintTasks(printObjects, jobItem,
                                            pagePieceLength,
                                            _serverSetting.SystemSetting.WorkflowSetting);

                                        foreach (LantavoPrintTask printTask in printTasks)
                                        {
                                            foreach (LantavoPrintObject printObject in printTask.PrintObjects)
                                            {
                                                // Each job object records the id of the print task
                                                // that now carries its print object.
                                                jobItem.AllJobObjects().First(x => x.Id == printObject.Id).PrintTaskId = printTask.Id;
                                            }
                                        }

                                        LantavoTracer.TraceInfo("Found job {1} for printer {0}.", printer.Id, jobItem.Id);
                                        LantavoPrintSet printSet = LantavoEngineJobManagerStatic.CreatePrintSet(printTasks, jobItem,
                                            printer.Id, printObjects.Count(), _serverSetting.SystemSetting.WorkflowSetting);
                                        // A failing printing time estimate is only traced; the
                                        // print set is still queued.
                                        try
                                        {
                                            printSet.PrintingTime(printer);
                                        }
                                        catch (Exception exception)
                                        {
                                            LantavoTracer.TraceException(exception);
                                        }
                                        // Passing true includes the set as an add; the flag is
                                        // handed on unchanged to the prioritized collection.
                                        PrinterQueueInclude(printer.Id, printSet, true);
                                        addedPrintSet = true;
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceInfo(
                                            "Found job {1} for printer {0} but not processed because no valid job object.",
                                            printer.Id, jobItem.Id);
                                    }
                                }
                                else
                                {
                                    LantavoTracer.TraceInfo(
                                        "Found job {1} for printer {0} but not processed because not completely printable.",
                                        printer.Id, jobItem.Id);
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceInfo(
                                    "Found job {1} for printer {0} but not processed because no printable job object.",
                                    printer.Id, jobItem.Id);
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceInfo("Found job {1} for printer {0} but not processed because not urgent.",
                                printer.Id, jobItem.Id);
                        }

                        // Check if enough jobs are again on the queue
                        if (PrinterQueueHasEnoughJobs(printer.Id))
                        {
                            // After each job item the loop ends as soon as the printer has at
                            // least one queued print set; items that produced no set let the loop
                            // fetch the next one.
                            LantavoTracer.TraceDebug("The printer queue for printer {0} has enough content (after getting at least one job).", printer.Id);
                            // Leave job loop.
                            jobItem = null;
                        }
                        else
                        {
                            jobItem = _jobManager.GetNextJobItemForPrinter(printer.Id);
                        }
                    }

                    if (!closedPeekedJobItems.Any())
                    {
                        LantavoTracer.TraceInfo("Found no jobs for printer {0}.", printer.Id);
                    }
                    else
                    {
                        if (addedPrintSet)
                        {
                            LantavoTracer.TraceInfo("Found no more jobs for printer {0}. Printer will be queued for sending.", printer.Id);
                        }
                        else
                        {
                            LantavoTracer.TraceInfo("Found jobs for printer {0} but no print sets have been added. Printer will not be queued for sending.", printer.Id);
                        }
                    }

                    // Every job item taken from the job manager during this loop is stored back as
                    // closed, whether or not a print set came from it.
                    foreach (LantavoJobItem closedPeekedJobItem in closedPeekedJobItems)
                    {
                        _jobManager.StoreClosedJobItem(closedPeekedJobItem);
                    }

                    // Only a run that actually added a set puts the printer on the send list.
                    if (addedPrintSet)
                    {
                        // Printer is queued for sending only if printsets were actually added for the printer in this loop
                        AddPrinterToSendList(printer.Id);
                    }
                }
                else
                {
                    LantavoTracer.TraceDebug("The printer queue for printer {0} has enough content (before getting even one job).", printer.Id);
                }
            }
            else
            {
                ClearPrinterQueue(printer);
                LantavoTracer.TraceInfo("The printer queue for printer {0} was cleared because the printer is not ready.", printer.Id);
            }
        }

        private static void RefreshScalingPlacement(LantavoJobItem jobItem)
        {
            // Force is false, so each area recalculates its effective scaling and placement only
            // as far as that method decides on its own.
            foreach (LantavoJobArea jobArea in jobItem.AllJobAreas())
            {
                jobArea.CalculateEffectiveScalingPlacement(force: false);
            }
        }

        /// <summary>
        /// Clears queue for specified printer.
        /// </summary>
        /// <param name="printer">The printer.</param>
        [LantavoTraceEntryExit]
        private void ClearPrinterQueue(LantavoInstalledPrinter printer)
        {
            // A null printer is ignored, so ClearAllPrinterQueues can pass through any entry of
            // the installed printer list.
            if (printer == null)
            {
                return;
            }

            // Every removed set's print objects are reported as Closed through the job manager.
            foreach (LantavoPrintSet printSet in PrinterQueueClear(printer.Id))
            {
                SetProcessingStatus(printSet, LantavoProcessingStatuses.Closed);
            }
        }

        /// <summary>
        /// Clears all printer's queues.
        /// </summary>
        [LantavoTraceEntryExit]
        private void ClearAllPrinterQueues()
        {
            // Each installed printer's schedule is emptied in turn; schedules of printers no
            // longer listed stay as they are.
            foreach (LantavoInstalledPrinter printer in _targetManager.InstalledPrinters)
            {
                ClearPrinterQueue(printer);
            }
        }

        /// <summary>
        /// Compares the job objects by their set and copy numbers.
        /// </summary>
        /// <param name="object1">First job object.</param>
        /// <param name="object2">Second job object.</param>
        /// <returns></returns>
        private static int CompareJobObjectsByNumbers(LantavoJobObject object1, LantavoJobObject object2)
        {
            // Set number sorts first, then copy number; (set 0, copy 1), (1, 0) and (0, 0) sort to
            // (0, 0), (0, 1), (1, 0).
            int result = object1.SetNumber.CompareTo(object2.SetNumber);
            if (result == 0)
            {
                result = object1.CopyNumber.CompareTo(object2.CopyNumber);
            }
            return result;
        }

        /// <summary>
        /// Filters printable job objects of specified job item.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <param name="printer">The printer.</param>
        /// <returns>Printable job objects for specified job item and printer.</returns>
        [LantavoTraceEntryExit]
        private IEnumerable<LantavoJobObject> FilterPrintableJobObjects(LantavoJobItem jobItem, LantavoInstalledPrinter printer)
        {
            // The comparison wraps CompareJobObjectsByNumbers so each panel's objects are
            // processed in set and copy order.
            var jobObjectComparison = new Comparison<LantavoJobObject>(CompareJobObjectsByNumbers);
            var printableJobObjects = new List<LantavoJobObject>();
            // Only panels of areas whose used target is this printer are taken; areas bound to
            // other printers are ignored entirely.
            IEnumerable<LantavoJobPanel> jobPanels = jobItem.JobPages.SelectMany(x => x.JobAreas).Where(x => x.UsedTargetId == printer.Id).SelectMany(y => y.JobPanels);

            LantavoTracer.TraceInfo("Checking printable items for job {0}, ({1} panels).", jobItem.Id, jobPanels.Count());

            // determine useful media size for all panels
            List<LantavoJobPanel> allJobPanels = new List<LantavoJobPanel>();
            foreach (LantavoJobPanel jobPanel in jobPanels)
            {
                LantavoJobArea jobArea = jobPanel.JobArea;
                // Only job objects in Queued status are checked; objects already sent, printing or
                // finished are skipped.
                List<LantavoJobObject> jobObjects = jobPanel.JobObjects.Where(x => x.Status == LantavoProcessingStatuses.Queued).ToList();
                jobObjects.Sort(jobObjectComparison);

                foreach (LantavoJobObject jobObject in jobObjects)
                {
                    // The waiting reason is recomputed against this printer, the roll width
                    // tolerance and the host printer setting, and only objects ending with no
                    // waiting reason count as printable.
                    jobObject.WaitingReason = jobObject.WaitingReason.CheckIsPrintable(printer, jobObject,
                        _serverSetting.SystemSetting.WorkflowSetting.RollWidthTolerance, _serverSetting.SystemSetting.HostPrinterSetting);
                    // A requested media size id other than -1 is copied to the job object even
                    // when the object turns out not printable.
                    if (jobArea.RequestedFeederMediaSizeId != -1)
                    {
                        jobObject.UsedFeederMediaSizeId = jobArea.RequestedFeederMediaSizeId;
                    }
                    if (jobObject.WaitingReason == LantavoWaitingReasons.None)
                    {
                        printableJobObjects.Add(jobObject);
                    }

                    allJobPanels.Add(jobObject.JobPanel);
                }
            }
            // Iterate all job panels once to determine the needed media size of an area (maybe there are multiple
            // job panels inside one area).
            foreach (LantavoJobPanel jobPanel in allJobPanels.Distinct().OrderBy(x => x.ScaledAbsoluteOutputRectangle.Size.Width))
            {
                // Panels are visited narrowest first, and each visit overwrites the area's needed
                // media size, so for an area with several panels the widest panel's result is what
                // remains.
                LantavoJobArea jobArea = jobPanel.JobArea;
                if (jobArea.RequestedFeederMediaSizeId != -1)
                {
                    // Use media size directly
                    jobArea.NeededMediaSizeId = jobArea.RequestedFeederMediaSizeId;
                }
                else
                {
                    // A wastage of -1 is passed on when the area ignores wastage; otherwise the
                    // printer's maximum wastage is used.
                    double wastage = printer.Placement.MaximumWastage;
                    if (jobPanel.JobArea.IgnoreWastage)
                    {
                        wastage = -1;
                    }
                    IEnumerable<LantavoMediaSize> availableMediaSizes = jobPanel.PossibleMediaSizes(printer,
                        _serverSetting.SystemSetting.WorkflowSetting.RollWidthTolerance, wastage);

                    // A cut sheet request keeps only cut media sizes; other feeder types keep all
                    // possible sizes.
                    if (jobArea.RequestedFeederType == LantavoFeederType.CutSheet)
                    {
                        availableMediaSizes = availableMediaSizes.Where(x => x.CutType == LantavoMediaCutType.Cut);
                    }

                    // The narrowest fitting size wins, then the shortest among equal widths; with
                    // no fitting size the area's needed media size becomes -1.
                    LantavoMediaSize neededMediaSize = availableMediaSizes
                        .OrderBy(x => x.X)
                        .ThenBy(y => y.Y)
                        .FirstOrDefault();

                    jobArea.NeededMediaSizeId = neededMediaSize?.Id ?? -1;
                }
            }

            LantavoTracer.TraceInfo("Found {0} printable items for job {1}.", printableJobObjects.Count, jobItem.Id);
            return printableJobObjects;
        }

        /// <summary>
        /// Converts specified job objects into print objects which are bound to a specific printer.
        /// </summary>
        /// <param name="jobObjects">The job objects.</param>
        /// <param name="jobData">The job data.</param>
        /// <param name="printer">The printer.</param>
        /// <param name="jobCreatorApplication">The job creator application.</param>
        /// <returns>Print objects which are bouind to a specific printer.</returns>
        [LantavoTraceEntryExit]
        private IEnumerable<LantavoPrintObject> JobObjectsToPrintObjects(IEnumerable<LantavoJobObject> jobObjects, ILantavoBasicJobData jobData, LantavoInstalledPrinter printer, string jobCreatorApplication)
        {
            // Each job object is converted on its own, so one failing object does not stop the
            // others from becoming print objects.
            var printObjects = new List<LantavoPrintObject>();
            foreach (LantavoJobObject jobObject in jobObjects)
            {
                LantavoPrintObject printObject = null;
                // ArgumentNullException is caught before ArgumentException because it derives from
                // it; both set Error with a finish time, while InvalidOperationException is only
                // traced and leaves the job object's status unchanged.
                try
                {
                    printObject = CreateEnginePrintObject(jobObject, jobData, jobCreatorApplication);
                }
                catch (InvalidOperationException exception)
                {
                    LantavoTracer.TraceException(exception, "Conversion to engine job failed.");
                }
                catch (ArgumentNullException exception)
                {
                    jobObject.FinishedAt = DateTime.Now;
                    jobObject.Status = LantavoProcessingStatuses.Error;
                    LantavoTracer.TraceException(exception, "Conversion to engine job failed.");
                }
                catch (ArgumentException exception)
                {
                    jobObject.FinishedAt = DateTime.Now;
                    jobObject.Status = LantavoProcessingStatuses.Error;
                    LantavoTracer.TraceException(exception, "Conversion to engine job failed.");
                }
                // Successful print objects are tagged with the printer's template id before they
                // are collected.
                if (printObject != null)
                {
                    printObject.PrinterTemplateId = printer.Template.Id;
                    printObjects.Add(printObject);
                }
            }
            return printObjects;
        }

        /// <summary>
        /// Adds all installed printers to the schedule list.
        /// </summary>
        private void AddAllPrintersToScheduleList()
        {
            // Every installed printer is enqueued for scheduling; ids already waiting are not
            // added twice.
            AddPrintersToScheduleList(_targetManager.InstalledPrinters.Select(printer => printer.Id));
        }

        /// <summary>
        /// Adds the printer to schedule list.
        /// </summary>
        /// <param name="printerId">The printer identifier.</param>
        private void AddPrinterToScheduleList(long printerId)
        {
            AddPrintersToScheduleList(new[] { printerId });
        }

        /// <summary>
        /// Adds the specified printers to schedule list.
        /// </summary>
        /// <param name="printerIds">The printer identifiers.</param>
        private void AddPrintersToScheduleList(IEnumerable<long> printerIds)
        {
            // The Contains check keeps each printer id in the queue at most once; the helper is
            // run only when at least one new id was enqueued, and its task is handed to WaitNot
            // with the helper name instead of being awaited.
            bool addedSomething = false;
            foreach (long printerId in printerIds)
            {
                if (!_printersToScheduleJobs.Contains(printerId))
                {
                    _printersToScheduleJobs.Enqueue(printerId);
                    addedSomething = true;
                }
            }
            if (addedSomething)
            {
                _executorScheduleJobsForPrinters.RunAsync().WaitNot(_executorScheduleJobsForPrinters.Name);
            }
        }

        /// <summary>
        /// Adds all installed printers to the send list.
        /// </summary>
        private void AddAllPrintersToSendList()
        {
            AddPrintersToSendList(_targetManager.InstalledPrinters.Select(printer => printer.Id));
        }

        /// <summary>
        /// Adds the printer to send list.
        /// </summary>
        /// <param name="printerId">The printer identifier.</param>
        private void AddPrinterToSendList(long printerId)
        {
            AddPrintersToSendList(new[] { printerId });
        }

        /// <summary>
        /// Adds the specified printers to send list.
        /// </summary>
        /// <param name="printerIds">The printer identifiers.</param>
        private void AddPrintersToSendList(IEnumerable<long> printerIds)
        {
            // Works like the schedule variant but fills the send queue and runs the send helper.
            bool addedSomething = false;
            foreach (long printerId in printerIds)
            {
                if (!_printersToSendJobs.Contains(printerId))
                {
                    _printersToSendJobs.Enqueue(printerId);
                    addedSomething = true;
                }
            }
            if (addedSomething)
            {
                _executorSendJobsForPrinters.RunAsync().WaitNot(_executorSendJobsForPrinters.Name);
            }
        }

        /// <summary>
        /// Sends print set to print service.
        /// </summary>
        /// <param name="printSet">The print set.</param>
        /// <returns>True if success, False otherwise.</returns>
        [LantavoTraceEntryExit]
        private bool SendEngineJobToPrintService(LantavoPrintSet printSet)
        {
            bool result = false;
            // Without an available print service for the printer, the set's objects are marked
            // Closed and false is returned; the sending loop then stops for this printer and the
            // set stays in its collection.
            Guid? printServiceGuid = _targetManager.GetAvailablePrintServiceForPrinter(printSet.PrinterId);
            if (printServiceGuid != null)
            {
                bool? success;
                try
                {
                    // The service is first asked whether it accepts a set for this printer; only
                    // when it answers true are the objects marked Sending and the set actually
                    // submitted.
                    success = _callbackManager.Execute(printServiceGuid.Value, service => service.OnServiceTestSubmitPrintSet(new LantavoPrintSetTestEventArgs(printSet.PrinterId)));
                    if (success ?? false)
                    {
                        SetProcessingStatus(printSet, LantavoProcessingStatuses.Sending);
                        success = _callbackManager.Execute(printServiceGuid.Value, service => service.OnServiceSubmitPrintSet(new LantavoPrintSetReceivedEventArgs(printSet)));
                    }
                }
                catch (InvalidOperationException exception)
                {
                    success = false;
                    LantavoTracer.TraceExceptionMessageAndType(exception);
                }

                // A null answer from the callback counts as failure, just like false or an
                // InvalidOperationException.
                result = success ?? false;

                // On failure the objects go back to PrintSetSent and the set remains in the
                // collection, so a later send run tries it again.
                if (!result)
                {
                    SetProcessingStatus(printSet, LantavoProcessingStatuses.PrintSetSent);
                }
            }
            else
            {
                SetProcessingStatus(printSet, LantavoProcessingStatuses.Closed);
            }
            return result;
        }

        /// <summary>
        /// Schedules the work of the jobs for printers timer do work.
        /// </summary>
        [LantavoTraceEntryExit]
        private Task ScheduleJobsForPrintersTimerDoWork(CancellationToken cancellationToken)
        {
            // Each tick enqueues every installed printer for both scheduling and sending, which
            // retries sets that could not be sent before.
            AddAllPrintersToScheduleList();
            AddAllPrintersToSendList();
            return LantavoTaskExtensions.CreateCompletedTask();
        }

        /// <summary>
        /// Schedules the jobs for printers via execution helper.
        /// </summary>
        [LantavoTraceEntryExit]
        private void ScheduleJobsForPrintersViaExecutionHelper()
        {
            long printerId;
            // The loop runs until the queue is empty, so ids enqueued while it is draining are
            // handled in the same run.
            while (_printersToScheduleJobs.TryDequeue(out printerId))
            {
                ScheduleJobsForPrinter(printerId);
            }
        }

        /// <summary>
        /// Sends the jobs for printers via execution helper.
        /// </summary>
        [LantavoTraceEntryExit]
        private void SendJobsForPrintersViaExecutionHelper()
        {
            long printerId;
            // For each printer the first set is sent again and again until a send fails or the
            // collection is empty, then the next printer id is taken.
            while (_printersToSendJobs.TryDequeue(out printerId))
            {
                bool sentPrintSet;
                do
                {
                    // The first set is only peeked under the read lock and is removed later under
                    // the write lock, so it stays scheduled while the slow service call runs
                    // without holding the lock.
                    LantavoPrintSet printSet = null;
                    LantavoPrioritizedCollection<LantavoPrintSet, LantavoPrintSetPriority> printSetPriorityQueue = GetPrintSetPriorityQueue(printerId);
                    _printSetScheduleLock.EnterReadLock();
                    try
                    {
                        printSetPriorityQueue.TryGetFirst(out printSet);
                    }
                    finally
                    {
                        _printSetScheduleLock.ExitReadLock();
                    }
                    sentPrintSet = printSet != null && SendEngineJobToPrintService(printSet);

                    // Only a successfully submitted set is removed; a failed one stays first in
                    // its printer's collection.
                    if (sentPrintSet)
                    {
                        _printSetScheduleLock.EnterWriteLock();
                        try
                        {
                            printSetPriorityQueue.Remove(printSet);
                        }
                        finally
                        {
                            _printSetScheduleLock.ExitWriteLock();
                        }
                    }

                    // As long as print sets are sent the same printer is handled, otherwise get next printer
                }
                while (sentPrintSet);
            }
        }

        /// <summary>
        /// Stops the working jobs (sets to canceled).
        /// </summary>
        /// <param name="target">The target.</param>
        [LantavoTraceEntryExit]
        private void StopWorkingJobs(ILantavoTarget target)
        {
            // stop running jobs only for specific target
            foreach (LantavoJobItemSubset jobItem in _jobManager.RetrievePendingJobs())
            {
                // Only job objects of pending jobs whose area targets this printer are considered.
                foreach (LantavoJobObjectSubset jobObject in jobItem.AllJobAreaSubsets().Where(x => x.UsedTargetId == target.Id).SelectMany(x => x.JobPanelSubsets).SelectMany(x => x.JobObjectSubsets))
                {
                    // Objects in pre-processing, pre-processing finished, sending or printing are
                    // canceled with the current time; queued or already finished objects keep
                    // their status.
                    if (jobObject.Status.HasAny(LantavoProcessingStatuses.PreProcessing | LantavoProcessingStatuses.PreProcessingFinished | LantavoProcessingStatuses.Sending | LantavoProcessingStatuses.Printing))
                    {
                        _jobManager.UpdateJobObjectStatus(jobObject.Id, LantavoProcessingStatuses.Canceled,
                            finishedAt: DateTime.Now);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        [LantavoTraceEntryExit]
        public void Initialize()
        {
            // A second call throws, and a call after Dispose throws ObjectDisposedException; the
            // timer is started and the events subscribed only on the first call.
            if (_initialized)
            {
                throw new InvalidOperationException(DorraRoResource.SingletonAlreadyInitialized.ExceptionFormat(GetType().FullName));
            }
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            _timerScheduleJobsForPrinters.Start();
            _targetManager.TargetChanged += TargetManager_TargetChanged;

            // Job manager events
            _jobManager.PendingJobsCollectionChanged += JobManager_PendingJobsCollectionChanged;
            _jobManager.PendingJobsQueueStatusChanged += JobManager_PendingJobsQueueStatusChanged;
            _jobManager.PendingJobsWaitingReasonsChanged += JobManager_PendingJobsWaitingReasonsChanged;
            _jobManager.QueryJobItemsDelete += JobManager_QueryJobItemsDelete;

            // The flag is set last, so RequestJobForPrinter keeps rejecting calls until the timer
            // and every event handler are in place.
            _initialized = true;
        }

        /// <summary>
        /// Immediately schedules and sends job for specified printer.
        /// </summary>
        /// <param name="printerId">The printer identifier.</param>
        [LantavoTraceEntryExit]
        public void RequestJobForPrinter(long printerId)
        {
            // Disposal is checked before initialization, so a disposed manager reports
            // ObjectDisposedException even if it was never initialized.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!_initialized)
            {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            // The printer is enqueued for scheduling first and then for sending; both lists only
            // trigger their helpers and return.
            AddPrinterToScheduleList(printerId);
            AddPrinterToSendList(printerId);
        }

        /// <summary>
        /// Handles the QueryJobItemsDelete event of the job manager.
        /// </summary>
        /// <param name="sender">Object organizing event.</param>
        /// <param name="eventArgs">Event arguments with data for event.</param>
        [LantavoTraceEntryExit]
        private void JobManager_QueryJobItemsDelete(object sender, LantavoQueryJobItemsDeleteEventArgs eventArgs)
        {
            // Every exception is traced and swallowed, as in the other event handlers, so nothing
            // propagates back into the event source.
            try
            {
                LantavoPrioritizedCollection<LantavoPrintSet, LantavoPrintSetPriority> printSetPriorityQueue = GetPrintSetPriorityQueue(eventArgs.TargetId);
                _printSetScheduleLock.EnterWriteLock();
                try
                {
                    // The new status from the event is reported for each matching set before the
                    // sets are removed, both under one write lock.
                    foreach (LantavoPrintSet printSet in printSetPriorityQueue.Where(x => x.JobId == eventArgs.JobItemId))
                    {
                        SetProcessingStatus(printSet, eventArgs.NewStatus);
                    }
                    // All sets of that job item are removed from the target's collection, so none
                    // of them can be sent afterwards.
                    printSetPriorityQueue.RemoveAll(x => x.JobId == eventArgs.JobItemId);
                }
                finally
                {
                    _printSetScheduleLock.ExitWriteLock();
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the OnTargetChanged event of the target manager.
        /// </summary>
        /// <param name="sender">Object organizing event.</param>
        /// <param name="eventArgs">Event arguments with data for event.</param>
        [LantavoTraceEntryExit]
        private void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs eventArgs)
        {
            try
            {
                // Only updates of targets that turned unavailable cancel running jobs; a missing
                // target is logged as an error.
                if (eventArgs.ChangeType.HasFlag(LantavoTargetChangeTypes.Update))
                {
                    ILantavoTarget target = _targetManager.GetTarget(eventArgs.TargetId);

                    if (target == null)
                    {
                        LantavoTracer.TraceError("No target was found for target ID {0}.", eventArgs.TargetId);
                    }
                    else if (!target.IsAvailable)
                    {
                        StopWorkingJobs(target);
                    }
                }

                // The target id is enqueued for scheduling for every change type; when the id
                // belongs to no installed printer, scheduling only logs a warning.
                AddPrinterToScheduleList(eventArgs.TargetId);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the OnPendingJobsCollectionChanged event of the job manager.
        /// </summary>
        /// <param name="sender">Object organizing event.</param>
        /// <param name="eventArgs">Event arguments with data for event.</param>
        [LantavoTraceEntryExit]
        private void JobManager_PendingJobsCollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            // Any change to the pending jobs collection reschedules every installed printer.
            try
            {
                AddAllPrintersToScheduleList();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the OnPendingJobsQueueStatusChanged event of the job manager.
        /// </summary>
        /// <param name="sender">Object organizing event.</param>
        /// <param name="eventArgs">Event arguments with data for event.</param>
        [LantavoTraceEntryExit]
        private void JobManager_PendingJobsQueueStatusChanged(object sender, EventArgs eventArgs)
        {
            try
            {
                // Both stop states empty every printer's schedule and close its sets; urgent jobs
                // come back on later scheduling runs, which then process only urgent items.
                if (_jobManager.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.StopPrint))
                {
                    ClearAllPrinterQueues();
                }
                else if (_jobManager.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.StopPrintUrgent))
                {
                    ClearAllPrinterQueues();
                }
                else
                {
                    // Any other status change, such as resuming, schedules every installed printer
                    // again.
                    AddAllPrintersToScheduleList();
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the OnPendingJobsWaitingReasonsChanged event of the job manager.
        /// </summary>
        /// <param name="sender">Object organizing event.</param>
        /// <param name="eventArgs">Event arguments with data for event.</param>
        [LantavoTraceEntryExit]
        private void JobManager_PendingJobsWaitingReasonsChanged(object sender, EventArgs eventArgs)
        {
            // A change of waiting reasons may make held jobs printable, so all printers are
            // rescheduled.
            try
            {
                AddAllPrintersToScheduleList();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> if disposing call; <c>false</c> otherwise.</param>
        private void Dispose(bool disposing)
        {
            // Managed cleanup stops the timer, unsubscribes every handler that Initialize added
            // and disposes the lock; a SynchronizationLockException while the lock is held is
            // swallowed and leaves the lock undisposed.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources
                    _timerScheduleJobsForPrinters?.Stop();
                    if (_targetManager != null)
                    {
                        _targetManager.TargetChanged -= TargetManager_TargetChanged;
                    }
                    if (_jobManager != null)
                    {
                        _jobManager.PendingJobsCollectionChanged -= JobManager_PendingJobsCollectionChanged;
                        _jobManager.PendingJobsQueueStatusChanged -=JobManager_PendingJobsQueueStatusChanged;
                        _jobManager.PendingJobsWaitingReasonsChanged -= JobManager_PendingJobsWaitingReasonsChanged;
                        _jobManager.QueryJobItemsDelete -= JobManager_QueryJobItemsDelete;
                    }
                    if (_printSetScheduleLock != null)
                    {
                        try
                        {
                            _printSetScheduleLock.Dispose();
                        }
                        catch (SynchronizationLockException)
                        {
                            // assume that lock is currently in use
                            // sorry dear garbage collector, you must not dispose it
                        }
                    }
                }
            }
            // The flag is set even when the body was skipped, so repeated calls do nothing
            // further.
            _disposed = true;
        }

        /// <summary>
        /// Releases unmanaged and managed resources.
        /// </summary>
        [LantavoTraceEntryExit]
        public void Dispose()
        {
            // The managed path of Dispose(bool) runs, and finalization is suppressed for this
            // instance.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
