/*
 * Writes print accounting and meter logs as quoted, comma-separated lines into monthly files in
 * the configured accounting log directory. It also keeps an IPSUnattend.dat key=value file in the
 * stat-info subfolder in step with printer counters, licensing and dealer settings. Initialize
 * must run once before anything else: it fixes the directories, creates Months.dat, subscribes to
 * job, target, license and dealer-setting events, starts an hourly meter timer and launches a
 * helper process. When a pending job is removed, its job objects are grouped by print task and
 * turned into LantavoPrintAccountingDataEntry values by helpers that read media, page size, print
 * mode, coverage and roll width from the other managers, then appended to the month's Color or
 * Mono log. The timer and the event handlers share _lastCounter, the counter snapshot that decides
 * whether IPSUnattend.dat is rewritten.
 */
namespace De.Lantavo.Server.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using De.DorraRo;
    using De.DalnoVel;
    using De.DorraRo.Model;
    using De.Lantavo.Printer;
    using Ninject;

    /// <summary>
    /// Adds job-to-accounting conversion, meter logging and the unattend file to the print base
    /// class. WorkingDirectory, StatInfoDirectory, MonthNames, CurrentUnitSystem,
    /// RetrieveRawLogFiles and DoScanAccounting are not declared here and are used as inherited.
    /// </summary>
    public class LantavoAccountingLogManager : LantavoAccountingLogManagerPrintBase, ILantavoAccountingLogManager, IDisposable
    {
        /// <summary>
        /// Resolved against the application base directory in StartFileTransferListener.
        /// </summary>
        private const string IPS_SERVE_FILE_NAME = "ipsServe.exe";

        private readonly ILantavoTagManager _tagManager;
        private readonly ILantavoMediaManager _mediaManager;
        private readonly IMidaNorManager _mailboxManager;
        private readonly ILantavoPageSizeManager _pageSizeManager;
        private readonly ILantavoTargetManager _targetManager;
        private readonly ILantavoStampPresetManager _stampProvider;
        private readonly ILantavoLicenseManager _licenseManager;
        private readonly ILantavoEmailPrintPresetProvider _emailPrintPresetProvider;
        private readonly ILantavoHotFolderPresetProvider _hotFolderPresetProvider;

        private readonly LantavoServerSetting _currentSetting;
        /// <summary>
        /// Initialize sets this to true only after the directories, subscriptions, timer and helper
        /// process are set up. While it is false, WriteToCounterFile and WriteUnattendFile only
        /// trace a warning.
        /// </summary>
        private bool _initialized;
        private readonly ILantavoJobManager _jobManager;
        /// <summary>
        /// Created in Initialize. Its callback runs on a thread-pool thread, separately from the
        /// event handlers that also rewrite the unattend file.
        /// </summary>
        private System.Threading.Timer _meterLogTimer;

        /// <summary>
        /// Maps the creating client type to the Sender column. JobObjectToPrintAccountingData looks
        /// keys up exactly, so a creator type not listed here leaves Sender at its default. Two
        /// types share the SDK label.
        /// </summary>
        private readonly Dictionary<LantavoClientTypes, string> _senderNames = new Dictionary<LantavoClientTypes, string>
        {
            { LantavoClientTypes.WindowsDriver, "HDI Driver" },
            { LantavoClientTypes.PrintProNet, "Plotrix PrintPro.NET" },
            { LantavoClientTypes.IppService, "Plotrix PrintPro" },
            { LantavoClientTypes.LprService, "Windows Driver" },
            { LantavoClientTypes.LinuxDriver, "SmartPrinting" },
            { LantavoClientTypes.HotFolder, "HotFolder" },
            { LantavoClientTypes.TouchClient, "TouchClient" },
            { LantavoClientTypes.TouchGuestClient, "TouchGuestClient" },
            { LantavoClientTypes.GraphicsClient, "Plotrix Color Pro / Plotrix Graphics Pro" },
            { LantavoClientTypes.ImageClient, "GraphicsClient" },
            { LantavoClientTypes.AppPortal, "Plotrix ImagePro" },
            { LantavoClientTypes.WindowsAndHpIppDriver, "Windows/HDI Driver" },
            { LantavoClientTypes.AerysServer, "SDK" },
            { LantavoClientTypes.NotSpooled, "SDK" }
        };

        /// <summary>
        /// Set by StartFileTransferListener and killed in Dispose. It stays null if the start fails
        /// with a Win32Exception.
        /// </summary>
        private Process _childProcess;
        private bool _disposed;
        /// <summary>
        /// Counters last written to IPSUnattend.dat. WriteUnattendFile skips the rewrite when new
        /// counters match this by ValueEquals, and the forced overload clears it first.
        /// </summary>
        private LantavoOpenApiCounters _lastCounter;

        /// <summary>
        /// Checks each dependency for null in the order listed and throws ArgumentNullException for
        /// the first missing one, before any field is assigned. userAccountingManager goes to the
        /// base constructor without a check here. From settingManager only ServerSetting is kept;
        /// it is read once, and this instance keeps using that object.
        /// </summary>
        [LantavoTraceEntryExit]
        [Inject]
        public LantavoAccountingLogManager(ILantavoUserAccountingManager userAccountingManager, ILantavoTagManager tagManager, ILantavoMediaManager mediaManager, ILantavoPageSizeManager pageSizeManager, ILantavoJobManager jobManager, ILantavoTargetManager targetManager, IMidaNorManager mailboxManager, ILantavoSettingManager settingManager, ILantavoLicenseManager licenseManager, ILantavoStampPresetManager stampProvider, ILantavoHotFolderPresetProvider hotFolderPresetProvider, ILantavoEmailPrintPresetProvider emailPrintPresetProvider)
            : base(userAccountingManager)
        {
            if (tagManager == null)
            {
                throw new ArgumentNullException("tagManager");
            }

            if (mediaManager == null)
            {
                throw new ArgumentNullException("mediaManager");
            }

            if (settingManager == null)
            {
                throw new ArgumentNullException("settingManager");
            }

            if (jobManager == null)
            {
                throw new ArgumentNullException("jobManager");
            }

            if (pageSizeManager == null)
            {
                throw new ArgumentNullException("pageSizeManager");
            }

            if (targetManager == null)
            {
                throw new ArgumentNullException("targetManager");
            }

            if (mailboxManager == null)
            {
                throw new ArgumentNullException("mailboxManager");
            }

            if (licenseManager == null)
            {
                throw new ArgumentNullException("licenseManager");
            }

            if (stampProvider == null)
            {
                throw new ArgumentNullException("stampProvider");
            }

            if (hotFolderPresetProvider == null)
            {
                throw new ArgumentNullException("hotFolderPresetProvider");
            }

            if (emailPrintPresetProvider == null)
            {
                throw new ArgumentNullException("emailPrintPresetProvider");
            }

            _tagManager = tagManager;
            _mediaManager = mediaManager;
            _mailboxManager = mailboxManager;
            _jobManager = jobManager;
            _pageSizeManager = pageSizeManager;
            _targetManager = targetManager;
            _currentSetting = settingManager.ServerSetting;
            _licenseManager = licenseManager;
            _stampProvider = stampProvider;
            _emailPrintPresetProvider = emailPrintPresetProvider;
            _hotFolderPresetProvider = hotFolderPresetProvider;
        }

        /// <summary>
        /// True once Initialize has passed its setup steps. RetrieveRawLogFileArchive throws before
        /// that.
        /// </summary>
        public bool Initialized
        {
            get
            {
                return _initialized;
            }
        }

        /// <summary>
        /// Returns the internal dictionary itself, so changes made by a caller affect the Sender
        /// lookups here.
        /// </summary>
        public Dictionary<LantavoClientTypes, string> SenderNames
        {
            get
            {
                return _senderNames;
            }
        }

        /// <summary>
        /// Order matters here. The working directory must be set before Months.dat and the log file
        /// are touched. _initialized must be true before the counter and unattend writes at the
        /// end, because those methods only trace a warning otherwise. A second call throws, and a
        /// missing AccountingLogDirectory throws before any subscription, timer or process exists.
        /// </summary>
        [LantavoTraceEntryExit]
        public void Initialize()
        {
            if (_initialized)
            {
                throw new InvalidOperationException(DorraRoResource.SingletonAlreadyInitialized.ExceptionFormat(GetType().FullName));
            }

            if (Directory.Exists(_currentSetting.AccountingLogDirectory))
            {
                WorkingDirectory = _currentSetting.AccountingLogDirectory;
                // StatInfoDirectory is created if missing; IPSUnattend.dat is written there.
                StatInfoDirectory = Path.Combine(WorkingDirectory, STAT_INFO_NAME);
                LantavoNewTools.CheckOrCreateDirectory(StatInfoDirectory);
            }
            else
            {
                throw new InvalidOperationException("{0} not a valid path".ExceptionFormat("WorkingDirectory"));
            }

            CreateStaticLogDirFiles();

            _jobManager.PendingJobsCollectionChanged += JobManager_PendingJobsCollectionChanged;
            // Passing null writes no line. It only creates this month's Color or Mono log file if
            // it is missing, opened for append.
            WriteToPrintAccountingFile(null);
            // The first tick fires one hour after start and then hourly. The counter and unattend
            // writes at the end of this method cover the starting state.
            _meterLogTimer = new System.Threading.Timer(MeterLogTimerCallback, null, TimeSpan.FromHours(1), TimeSpan.FromHours(1));

            // A Win32Exception while starting the helper is traced inside the call, and Initialize
            // continues with the remaining subscriptions.
            StartFileTransferListener();

            _targetManager.TargetChanged += TargetManager_TargetChanged;

            // ?? binds tighter than the conditional operator, so this reads (IsMetric ?? true) ?
            // Metric : Imperial. With no host printer the unit system falls back to Metric.
            CurrentUnitSystem = _targetManager?.HostPrinter?.IsMetric ?? true ? LantavoUnitSystem.Metric : LantavoUnitSystem.Imperial;

            _currentSetting.SystemSetting.DealerInfoSetting.PropertyChanged += DealerInfoSetting_PropertyChanged;

            _licenseManager.LicenseChanged += LicenseManager_LicenseChanged;

            _initialized = true;

            // With no host printer or no open-API state, the unattend file is still written with
            // the PScript and dealer lines but without counters.
            LantavoInstalledPrinter hostPrinter = _targetManager.HostPrinter;
            if (hostPrinter != null)
            {
                LantavoPrinterStatePrinterSpecificOpenApi openApiPrinterState = hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi;
                if (openApiPrinterState != null)
                {
                    // The meter log is written from the live counter object at this moment.
                    WriteToCounterFile(openApiPrinterState.Counter);
                    // The counter object is cloned, so _lastCounter holds a snapshot and not the
                    // printer's live counters.
                    WriteUnattendFile(openApiPrinterState.Counter?.DeepClone());
                }
                else
                {
                    WriteUnattendFile((LantavoOpenApiCounters)null);
                }
            }
            else
            {
                WriteUnattendFile((LantavoOpenApiCounters)null);
            }
        }

        /// <summary>
        /// Packs the files chosen by RetrieveRawLogFiles into a new temp zip, using Item1 as the
        /// source path and Item2 as the entry name, and returns the zip path. Any exception while
        /// adding entries is traced and swallowed. The returned file may then hold only the entries
        /// added before the failure, or may not exist at all. Nothing here deletes it.
        /// </summary>
        [LantavoTraceEntryExit]
        public string RetrieveRawLogFileArchive(DateTime startDate)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            // If this sequence is lazy, errors raised while producing it surface inside the loop
            // below and are caught there too.
            IEnumerable<Tuple<string, string>> logFilesToExport = RetrieveRawLogFiles(startDate);

            string tempFileName = LantavoNewTools.GetTempFileName("zip", false);

            ZipArchive archive = null;
            try
            {
                archive = ZipFile.Open(tempFileName, ZipArchiveMode.Create);
                foreach (Tuple<string, string> logFileToExport in logFilesToExport)
                {
                    archive.CreateEntryFromFile(logFileToExport.Item1, logFileToExport.Item2);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
            finally
            {
                // Disposing a Create-mode archive writes its central directory. Without this the
                // zip would not be readable.
                if (archive != null) 
                {
                    archive.Dispose();
                }
            }

            var zipFileInfo = new FileInfo(tempFileName);
            // A missing zip is only traced as a warning; the path is returned either way.
            if (zipFileInfo.Exists)
            {
                zipFileInfo.Refresh();
            }
            else
            {
                LantavoTracer.TraceWarning("The log file zip does not exist at {0}.", tempFileName);
            }

            return tempFileName;
        }

        /// <summary>
        /// Builds "Accounting &lt;serial&gt; &lt;model&gt; &lt;yyyy-MM-dd-HH-mm&gt;" from the host
        /// printer, or just the date part without one. It then replaces every character listed by
        /// Path.GetInvalidFileNameChars with '_', so a model name containing "A/B" becomes "A_B".
        /// </summary>
        public string AccountingFileNameWithoutExtension(DateTime creationDate)
        {
            string name;
            if (_targetManager.HostPrinter != null)
            {
                name = string.Format(CultureInfo.InvariantCulture, "Accounting {0} {1} {2:yyyy-MM-dd-HH-mm}", _targetManager.HostPrinter.PrinterStateInfo.ProductInfo.SerialNumber, _targetManager.HostPrinter.PrinterDescription.DisplayName, creationDate);
            }
            else
            {
                LantavoTracer.TraceThisCannotHappen("No hostprinter");
                name = string.Format(CultureInfo.InvariantCulture, "Accounting {0:yyyy-MM-dd-HH-mm}", creationDate);
            }
            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(invalidChar, '_');
            }
            return name;
        }

        /// <summary>
        /// Same name as AccountingFileNameWithoutExtension with ".zip" appended.
        /// </summary>
        public string AccountingArchiveName(DateTime creationDate)
        {
            return AccountingFileNameWithoutExtension(creationDate) + ".zip";
        }

        /// <summary>
        /// Builds one row of 37 fields: the 30 fixed columns below, then job type letter, graphics
        /// mode, quality mode, unit letter, colour or colorant, sender and preset name. Each branch
        /// that cannot decide a value still adds a field, so column positions never shift. Each
        /// field is wrapped in double quotes and joined by commas. A null value becomes an empty
        /// quoted field, because string.Format writes null as empty.
        /// </summary>
        private static string PrintAccountingLine(LantavoPrintAccountingDataEntry data)
        {
            // Only the horizontal DPI of each resolution is logged. Area is converted through
            // AreaToUnitSystem using the entry's own unit system and printed with seven decimals;
            // RollSize has two decimals and coverages five. Dates use MM/dd/yy HH:mm:ss in the
            // invariant culture, so the separator is '/' on any machine.
            var allFields = new List<string>
            {
                data.JobName,
                data.PageNumber.ToString(CultureInfo.InvariantCulture),
                data.TotalPageNumber.ToString(CultureInfo.InvariantCulture),
                data.SetNumber.ToString(CultureInfo.InvariantCulture),
                data.TotalSetNumber.ToString(CultureInfo.InvariantCulture),
                data.UserName,
                data.JobNumber,
                data.Description,
                Path.GetFileName(data.FileName),
                data.OriginalSize.Width.ToString(CultureInfo.InvariantCulture),
                data.OriginalSize.Height.ToString(CultureInfo.InvariantCulture),
                data.OriginalResolution.HorizontalDpi.ToString(CultureInfo.InvariantCulture),
                data.PrintSize.Width.ToString(CultureInfo.InvariantCulture),
                data.PrintSize.Height.ToString(CultureInfo.InvariantCulture),
                data.PrintResolution.HorizontalDpi.ToString(CultureInfo.InvariantCulture),
                LantavoAccountingLogManagerBase.AreaToUnitSystem(data.Area, data.UnitSystem).ToString("F7", CultureInfo.InvariantCulture),
                data.MediaName,
                data.MediaType.ToString(CultureInfo.InvariantCulture),
                data.SubMediaType.ToString(CultureInfo.InvariantCulture),
                data.RollSize.ToString("F2", CultureInfo.InvariantCulture),
                data.PageSize,
                data.StartedAt.ToString("MM/dd/yy HH:mm:ss", CultureInfo.InvariantCulture),
                data.FinishedAt.ToString("MM/dd/yy HH:mm:ss", CultureInfo.InvariantCulture),
                data.CoverageCyan.ToString("F5", CultureInfo.InvariantCulture),
                data.CoverageMagenta.ToString("F5", CultureInfo.InvariantCulture),
                data.CoverageYellow.ToString("F5", CultureInfo.InvariantCulture),
                data.CoverageBlack.ToString("F5", CultureInfo.InvariantCulture),
                data.CoverageTotal.ToString("F5", CultureInfo.InvariantCulture),
                data.Rotation ? "1" : "0",
                data.Folding ? "1" : "0"
            };

            // Pdf or Txt is tested first, so a job type carrying both a Pdf and a Tiff flag is
            // logged as P.
            if (data.JobType.HasAny(LantavoJobTypes.Pdf | LantavoJobTypes.Txt))
            {
                allFields.Add("P");
            }
            else if (data.JobType.HasAny(LantavoJobTypes.Cgmf | LantavoJobTypes.Tiff))
            {
                allFields.Add("C");
            }
            else
            {
                LantavoTracer.TraceWarning("Accounting of job with unexpected job type {0} ignored.", data.JobType);
                allFields.Add(string.Empty);
            }

            allFields.Add(data.GraphicsMode);
            allFields.Add(data.QualityMode);

            // M for metric and E for imperial. This follows the entry's UnitSystem, the same one
            // used to convert Area above.
            switch (data.UnitSystem)
            {
                case LantavoUnitSystem.Metric:
                    allFields.Add("M");
                    break;
                case LantavoUnitSystem.Imperial:
                    allFields.Add("E");
                    break;
                default:
                    LantavoTracer.TraceError("Accounting of job with unit system {0}", data.UnitSystem);
                    allFields.Add(string.Empty);
                    break;
            }

            // Colour jobs log COLOR whatever MonochromeColorant holds. An unknown colorant on a
            // non-colour job logs MONO with a warning.
            if (data.IsColor)
            {
                allFields.Add("COLOR");
            }
            else
            {
                switch (data.MonochromeColorant)
                {
                    case LantavoColorantColor.Monochrome:
                        allFields.Add("MONO");
                        break;
                    case LantavoColorantColor.Cyan:
                        allFields.Add("CYAN");
                        break;
                    case LantavoColorantColor.Magenta:
                        allFields.Add("MAGENTA");
                        break;
                    case LantavoColorantColor.Yellow:
                        allFields.Add("YELLOW");
                        break;
                    default:
                        allFields.Add("MONO");
                        LantavoTracer.TraceWarning("Unsupported monochrome colorant {0}", data.MonochromeColorant);
                        break;
                }
            }

            allFields.Add(data.Sender);
            allFields.Add(data.PresetName);

            // For the fields JobA and 3, the result is "JobA","3".
            IEnumerable<string> quotedFields = allFields.Select(x => string.Format(CultureInfo.InvariantCulture, "\"{0}\"", x));
            return String.Join(",", quotedFields);
        }

        /// <summary>
        /// Builds a meter row of 23 quoted fields: timestamp; value and unit of counters A and B;
        /// the total; 1/0 support flags for MonoA3 and ColorA4; then five groups of three for
        /// counters C to G. The timestamp is the local time of writing, not of the printer reading.
        /// </summary>
        private static string PrintCounterLine(LantavoOpenApiCounters counter)
        {
            var allFields = new List<string>();
            // Stays empty when a KeyNotFoundException interrupts the build, and WriteToCounterFile
            // treats an empty line as nothing to write. Other exceptions propagate, for example
            // the NullReferenceException from a null CounterA.
            string line = string.Empty;
            try
            {
                allFields.Add(DateTime.Now.ToString("MM/dd/yy HH:mm:ss", CultureInfo.InvariantCulture));
                allFields.Add(counter.CounterA.Value.ToString(CultureInfo.InvariantCulture));
                allFields.Add(counter.CounterA.UnitInfo.AccountingLogString);

                allFields.Add(counter.CounterB.Value.ToString(CultureInfo.InvariantCulture));
                allFields.Add(counter.CounterB.UnitInfo.AccountingLogString);

                allFields.Add(counter.TotalCounter.ToString(CultureInfo.InvariantCulture));

                // Fill up remaining columns with data as appropriate
                allFields.Add(counter.SupportedCounters.HasFlag(LantavoOpenApiCapableCounter.MonoA3) ? "1" : "0");
                allFields.Add(counter.SupportedCounters.HasFlag(LantavoOpenApiCapableCounter.ColorA4) ? "1" : "0");

                // A group needs both its capability flag and a non-null counter object. A flagged
                // but null counter gets the empty group, so the three columns are still present.
                if (counter.SupportedCounters.HasFlag(LantavoOpenApiCapableCounter.MonoA4) && (counter.CounterC != null))
                {
                    allFields.Add("1");
                    allFields.Add(counter.CounterC.Value.ToString(CultureInfo.InvariantCulture));
                    allFields.Add(counter.CounterC.UnitInfo.AccountingLogString);
                }
                else
                {
                    AddEmptyLogColumn(allFields);
                }

                if (counter.SupportedCounters.HasFlag(LantavoOpenApiCapableCounter.ColorA3) && (counter.CounterD != null))
                {
                    allFields.Add("1");
                    allFields.Add(counter.CounterD.Value.ToString(CultureInfo.InvariantCulture));
                    allFields.Add(counter.CounterD.UnitInfo.AccountingLogString);
                }
                else
                {
                    AddEmptyLogColumn(allFields);
                }

                if (counter.SupportedCounters.HasFlag(LantavoOpenApiCapableCounter.MonoLarge) && (counter.CounterE != null))
                {
                    allFields.Add("1");
                    allFields.Add(counter.CounterE.Value.ToString(CultureInfo.InvariantCulture));
                    allFields.Add(counter.CounterE.UnitInfo.AccountingLogString);
                }
                else
                {
                    AddEmptyLogColumn(allFields);
                }

                if (counter.SupportedCounters.HasFlag(LantavoOpenApiCapableCounter.ColorLarge) && (counter.CounterF != null))
                {
                    allFields.Add("1");
                    allFields.Add(counter.CounterF.Value.ToString(CultureInfo.InvariantCulture));
                    allFields.Add(counter.CounterF.UnitInfo.AccountingLogString);
                }
                else
                {
                    AddEmptyLogColumn(allFields);
                }

                if (counter.SupportedCounters.HasFlag(LantavoOpenApiCapableCounter.Other) && (counter.CounterG != null))
                {
                    allFields.Add("1");
                    allFields.Add(counter.CounterG.Value.ToString(CultureInfo.InvariantCulture));
                    allFields.Add(counter.CounterG.UnitInfo.AccountingLogString);
                }
                else
                {
                    AddEmptyLogColumn(allFields);
                }

                IEnumerable<string> quotedFields = allFields.Select(x => string.Format(CultureInfo.InvariantCulture, "\"{0}\"", x));
                line = String.Join(",", quotedFields);
            }
            catch (KeyNotFoundException)
            {
                LantavoTracer.TraceWarning("The open API counter are not initialized correctly (Key not found exception).");
            }

            return line;
        }

        /// <summary>
        /// Pads one optional counter group with a 0 support flag, a 0 value and an empty unit,
        /// which keeps later groups in fixed columns.
        /// </summary>
        private static void AddEmptyLogColumn(List<string> allFields)
        {
            allFields.Add("0");
            allFields.Add("0");
            allFields.Add(string.Empty);
        }

        /// <summary>
        /// Merges the job objects of one print task into a single entry. It starts from the first
        /// object's entry and then overrides several fields: coverage with an area-weighted
        /// average, FinishedAt with the latest finish, width with the summed widths, height with
        /// the largest height, and page numbers with the caller's counters. For two objects of area
        /// 100 and 300 with black coverage 10 and 30, black becomes (10*100 + 30*300) / 400 = 25.
        /// </summary>
        private LantavoPrintAccountingDataEntry NestedJobObjectsToPrintAccountingData(IEnumerable<LantavoJobObject> nestedJobObjects, int pageNumber, int totalPages)
        {
            double areaSum = 0;
            long widthSum = 0;
            long heightMax = 0;
            double coverageBlack = 0;
            double coverageCyan = 0;
            double coverageMagenta = 0;
            double coverageYellow = 0;
            double coverageTotal = 0;

            // A fixed early start value; any real FinishedAt replaces it.
            var lastFinishedDate = new DateTime(1900, 1, 1);

            // nestedJobObjects is enumerated here and twice more through First, so a deferred
            // query runs again each time. With no objects First throws; the caller only passes
            // groups of two or more.
            foreach (LantavoJobObject jobObject in nestedJobObjects)
            {
                LantavoPrintAccountingDataEntry subAccountingData = JobObjectToPrintAccountingData(jobObject);

                // Weights come from each panel's scaled output area, not from the Area field
                // computed for the sub-entry.
                double subArea = jobObject.JobPanel.ScaledAbsoluteOutputRectangle.Size.Area;
                areaSum += subArea;

                widthSum += subAccountingData.PrintSize.Width;
                heightMax = Math.Max(heightMax, subAccountingData.PrintSize.Height);

                coverageBlack += subAccountingData.CoverageBlack * subArea;
                coverageCyan += subAccountingData.CoverageCyan * subArea;
                coverageMagenta += subAccountingData.CoverageMagenta * subArea;
                coverageTotal += subAccountingData.CoverageTotal * subArea;
                coverageYellow += subAccountingData.CoverageYellow * subArea;

                if (subAccountingData.FinishedAt > lastFinishedDate)
                {
                    lastFinishedDate = subAccountingData.FinishedAt;
                }
            }

            LantavoPrintAccountingDataEntry accountingData = JobObjectToPrintAccountingData(nestedJobObjects.First());

            accountingData.CoverageBlack = coverageBlack / areaSum;
            accountingData.CoverageCyan = coverageCyan / areaSum;
            accountingData.CoverageMagenta = coverageMagenta / areaSum;
            accountingData.CoverageTotal = coverageTotal / areaSum;
            accountingData.CoverageYellow = coverageYellow / areaSum;

            accountingData.FinishedAt = lastFinishedDate;

            accountingData.PageNumber = pageNumber;

            accountingData.PrintSize.Width = widthSum;
            accountingData.PrintSize.Height = heightMax;

            accountingData.TotalPageNumber = totalPages;

            // Area is replaced by the first object's roll width converted from inches back to
            // millimetres, times its CostTrackingData.Wastage, divided by 1,000,000. The weighting
            // sum is not used here. For a 36-inch roll and Wastage 2000 this gives 36 × 25.4 ×
            // 2000 / 1,000,000 = 1.8288.
            accountingData.Area = accountingData.RollSize * 25.4 * nestedJobObjects.First().CostTrackingData.Wastage / 1000000.0;

            return accountingData;
        }

        /// <summary>
        /// Builds the entry for one job object by walking from panel to area, page and item. User
        /// and job fields come from FillBaseAccountingDataEntry. File, print size, media, roll,
        /// finish time, coverage, rotation, folding, print mode, sender and preset are then filled
        /// through the helpers below. Fields a helper cannot resolve keep the values the new entry
        /// starts with.
        /// </summary>
        private LantavoPrintAccountingDataEntry JobObjectToPrintAccountingData(LantavoJobObject jobObject)
        {
            LantavoJobPanel jobPanel = jobObject.JobPanel;
            LantavoJobArea jobArea = jobPanel.JobArea;
            LantavoJobPage jobPage = jobArea.JobPage;
            LantavoJobItem jobItem = jobPage.JobItem;

            // Accounted objects are those converted to print data and not flagged SkipAccounting,
            // sorted by LastPrintedAt; OrderBy puts null times first. The query is deferred and
            // runs separately for the total and for the page number.
            var orderedJobObjects = (from x in jobItem.AllJobObjects() where x.Status.HasFlag(LantavoProcessingStatuses.ConvertedToPrintData) && !x.Status.HasFlag(LantavoProcessingStatuses.SkipAccounting) select x).OrderBy(x => x.CostTrackingData.LastPrintedAt);

            var accountingData = new LantavoPrintAccountingDataEntry();
            FillBaseAccountingDataEntry(accountingData, jobItem);

            accountingData.JobName = jobItem.Id.ToString(CultureInfo.InvariantCulture);
            // Counts distinct print tasks, so a task with several objects counts once.
            accountingData.TotalPageNumber = (from x in orderedJobObjects select x.PrintTaskId).Distinct().Count();
            accountingData.TotalSetNumber = jobItem.SetCount;
            // One-based position of this object in the sorted list: in [a, b, c], b gets 2. An
            // object that is not in the list gets the list length plus one, because TakeWhile then
            // counts every element.
            accountingData.PageNumber = orderedJobObjects.TakeWhile(x => x != jobObject).Count() + 1;
            // SetNumber is zero-based on the job object and logged one-based.
            accountingData.SetNumber = jobObject.SetNumber + 1;

            OriginalFileToAccountingData(jobPage, accountingData);

            // Without a media print mode, PrintResolution and PrintSize keep their initial values.
            LantavoMediaPrintModeVersionPath mediaPrintModeInfo = _mediaManager.GetMediaPrintModeVersionPath(jobObject);

            if (mediaPrintModeInfo != null)
            {
                accountingData.PrintResolution = new LantavoResolution((double)mediaPrintModeInfo.PrintModeVersion.ResolutionX, (double)mediaPrintModeInfo.PrintModeVersion.ResolutionY);
                accountingData.PrintSize = jobPanel.ScaledAbsoluteOutputRectangle.Size.ToPixelSize(accountingData.PrintResolution);

                // For 90-degree rotations width and height are swapped so the logged size is in
                // rotated orientation. A 180-degree rotation keeps them as they are.
                if (jobObject.EffectiveRotation == LantavoRotation.RotateCw90 || jobObject.EffectiveRotation == LantavoRotation.RotateCcw90)
                {
                    accountingData.PrintSize.Swap();
                }
            }

            MediaToAccountingItem(jobObject, accountingData);

            PrintSizeToAccountingData(jobObject, accountingData);

            // FinishedAt falls back from the object's own finish time, to its last print time, to
            // the job's last submission.
            if (jobObject.FinishedAt.HasValue)
            {
                accountingData.FinishedAt = jobObject.FinishedAt.Value;
            }
            else if (jobObject.CostTrackingData.LastPrintedAt.HasValue)
            {
                accountingData.FinishedAt = jobObject.CostTrackingData.LastPrintedAt.Value;
            }
            else
            {
                accountingData.FinishedAt = jobItem.LastSubmittedAt;
            }

            CoverageToAccountingItem(jobObject, accountingData);

            // Any rotation other than NoRotation, 180 degrees included, is logged as rotated.
            accountingData.Rotation = !(jobObject.EffectiveRotation == LantavoRotation.NoRotation);
            // With no folding object, Folding keeps its initial value and only an error is traced.
            if (jobArea.Finishing.Folding != null)
            {
                accountingData.Folding = jobArea.Finishing.Folding.DoFolding;
            }
            else
            {
                LantavoTracer.TraceError("Folding NULL with folding id {0}", jobArea.Finishing.FoldingId);
            }

            PrintModeToAccountingItem(jobArea, accountingData);
            // A creator type missing from _senderNames leaves Sender as the entry had it. This
            // lookup needs an exact key, while the preset checks below test single flags.
            string senderName = string.Empty;
            if (_senderNames.TryGetValue(jobItem.JobCreatorType, out senderName))
            {
                accountingData.Sender = senderName;
            }

            ILantavoListEntry presetEntry = null;
            // Both checks run, so a creator type with both the HotFolder and EmailService flags
            // takes the email preset. Only active entries are searched, and a missing preset gives
            // an empty PresetName.
            if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.HotFolder))
            {
                // Hotfolder
                presetEntry = _hotFolderPresetProvider.ActiveListEntries.FirstOrDefault(x => x.Id == jobItem.PresetId);
            }

            if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.EmailService))
            {
                // emailPrint
                presetEntry = _emailPrintPresetProvider.ActiveListEntries.FirstOrDefault(x => x.Id == jobItem.PresetId);
            }
            accountingData.PresetName = (presetEntry == null) ? string.Empty : presetEntry.DisplayName;

            return accountingData;
        }

        /// <summary>
        /// Treating sizes as millimetres, Area is the used roll width times the output height (or
        /// its width for 90-degree rotations), divided by 1,000,000 to give square metres. RollSize
        /// is the roll width in inches. For a 914.4 mm roll and a 1000 mm output height, Area is
        /// 0.9144 and RollSize is 36.
        /// </summary>
        private void PrintSizeToAccountingData(LantavoJobObject jobObject, LantavoPrintAccountingDataEntry accountingData)
        {
            LantavoJobPanel jobPanel = jobObject.JobPanel;
            LantavoJobArea jobArea = jobPanel.JobArea;

            double usedRollWidth = GetUsedRollWidth(jobObject);
            LantavoMillimeterSize outputSize = jobPanel.ScaledAbsoluteOutputRectangle.Size;
            bool swap = jobObject.EffectiveRotation == LantavoRotation.RotateCw90 || jobObject.EffectiveRotation == LantavoRotation.RotateCcw90;
            accountingData.Area = usedRollWidth * (swap ? outputSize.Width : outputSize.Height) / 1000000.0;
            accountingData.RollSize = usedRollWidth / 25.4;

            // PageSize is set only when scaling by standard size and the page size id is found;
            // otherwise it stays as initialised.
            if (jobArea.ScalingSetting.ScaleBy == LantavoScaleBy.StandardSize)
            {
                LantavoPageSizeHelper lantavoSizeHelper = _pageSizeManager.PageSizeHelperList.FirstOrDefault(x => x.Id == jobArea.ScalingSetting.PageSizeId);

                if (lantavoSizeHelper != null)
                {
                    accountingData.PageSize = lantavoSizeHelper.DisplayName;
                }
            }
        }

        /// <summary>
        /// FileName prefers the file's DisplayName and falls back to OriginalFileName. A trailing
        /// .tmp extension in any letter case is dropped, so "plan.pdf.TMP" becomes "plan.pdf".
        /// Original size and resolution come only from raster page details; other detail types get
        /// empty size and resolution objects.
        /// </summary>
        private static void OriginalFileToAccountingData(LantavoJobPage jobPage, LantavoPrintAccountingDataEntry accountingData)
        {
            LantavoJobFile jobFile = jobPage.JobFile;
            var pageDetail = jobFile.FileDetail.GetPageDetailByIndex(jobPage.PageIndex) as LantavoRasterPageDetail;

            if (!string.IsNullOrEmpty(jobFile.DisplayName))
            {
                accountingData.FileName = jobFile.DisplayName;
            }
            else
            {
                accountingData.FileName = jobFile.OriginalFileName;
            }

            if (Path.GetExtension(accountingData.FileName).ToUpperInvariant() == ".TMP")
            {
                accountingData.FileName = Path.GetFileNameWithoutExtension(accountingData.FileName);
            }

            if (pageDetail != null)
            {
                accountingData.OriginalResolution = pageDetail.Resolution;
                accountingData.OriginalSize = pageDetail.SizePixel;
            }
            else
            {
                accountingData.OriginalSize = new LantavoPixelSize();
                accountingData.OriginalResolution = new LantavoResolution();
            }
        }

        /// <summary>
        /// Starts from the roll width recorded in the cost tracking data. That width is replaced by
        /// the X size of the feeder media used only when both the attached printer and that media
        /// size id are found. Either miss is traced as an error, and the recorded width is kept.
        /// </summary>
        private double GetUsedRollWidth(LantavoJobObject jobObject)
        {
            double usedRollWidth = jobObject.CostTrackingData.RollWidth;

            LantavoInstalledPrinter printer = _targetManager.InstalledPrinters.FirstOrDefault(x => x.Id == jobObject.AttachedTargetId);
            if (printer != null)
            {
                LantavoMediaSize feederMedia = printer.PrinterStateInfo.MediaSizes.MediaSizes.FirstOrDefault(x => x.Id == jobObject.UsedFeederMediaSizeId);
                if (feederMedia != null)
                {
                    usedRollWidth = feederMedia.X;
                }
                else
                {
                    LantavoTracer.TraceError("Printer {0} has no media size with id {1}", printer.DisplayName, jobObject.UsedFeederMediaSizeId);
                }
            }
            else
            {
                LantavoTracer.TraceError("TargetManager has no printer with id {0}", jobObject.AttachedTargetId);
            }

            return usedRollWidth;
        }

        /// <summary>
        /// SingleOrDefault throws if two print mode tags share the id. An unknown id logs Custom
        /// for both the graphics and the quality mode.
        /// </summary>
        private void PrintModeToAccountingItem(LantavoJobArea jobArea, LantavoPrintAccountingDataEntry accountingData)
        {
            LantavoPrintModeTag printMode = _tagManager.PrintModeTags.SingleOrDefault(x => x.Id == jobArea.PrintModeIdentifier.TagId);
            if (printMode != null)
            {
                accountingData.GraphicsMode = printMode.GraphicsMode;
                accountingData.QualityMode = printMode.QualityMode;
            }
            else
            {
                accountingData.GraphicsMode = "Custom";
                accountingData.QualityMode = "Custom";
            }

            // A non-colour mode is upgraded to Color when the area's stamp preset has text content
            // and its font colour's IsAllTheSame is false.
            LantavoColorMode effectiveColorMode = jobArea.CalculateEffectiveColorMode();
            if (effectiveColorMode != LantavoColorMode.Color)
            {
                LantavoStampPreset stampPreset = _stampProvider.Presets.FirstOrDefault(x => x.Id == jobArea.StampId);
                if (stampPreset != null && !string.IsNullOrEmpty(stampPreset.Setting.TextContent) &&
                    !stampPreset.Setting.TextFontColor.IsAllTheSame)
                {
                    effectiveColorMode = LantavoColorMode.Color;
                }
            }

            // Monochrome and single-colour output take the colorant of the first job object in the
            // area, and First throws if the area has none. Any other mode leaves IsColor and
            // MonochromeColorant untouched.
            if (effectiveColorMode == LantavoColorMode.Monochrome || effectiveColorMode == LantavoColorMode.SingleColor)
            {
                accountingData.IsColor = false;
                accountingData.MonochromeColorant = jobArea.AllJobObjects().First().UsedMonochromeColorant;
            }
            else if (effectiveColorMode == LantavoColorMode.Color)
            {
                accountingData.IsColor = true;
                accountingData.MonochromeColorant = LantavoColorantColor.Colorless;
            }
            else
            {
                LantavoTracer.TraceThisCannotHappen("Unexpected color mode {0}, using job default IsColor={1}", effectiveColorMode, accountingData.IsColor);
            }
        }

        /// <summary>
        /// Converts each plane's coverage fraction to a percentage and sums the four known planes
        /// into CoverageTotal. For example, 0.125 black and 0.25 cyan give 12.5, 25 and a total of
        /// 37.5. Planes of other colorants are ignored. Only the total is reset first, so a colour
        /// absent from PlaneCoverages keeps its earlier value.
        /// </summary>
        private static void CoverageToAccountingItem(LantavoJobObject jobObject, LantavoPrintAccountingDataEntry accountingData)
        {
            accountingData.CoverageTotal = 0.0;

            foreach (LantavoPlaneCoverage lantavoPlaneCoverage in jobObject.CostTrackingData.PlaneCoverages)
            {
                switch (lantavoPlaneCoverage.PlaneColor)
                {
                    case LantavoColorantColor.Monochrome:
                        accountingData.CoverageBlack = lantavoPlaneCoverage.Coverage * 100.0;
                        accountingData.CoverageTotal += accountingData.CoverageBlack;
                        break;

                    case LantavoColorantColor.Cyan:
                        accountingData.CoverageCyan = lantavoPlaneCoverage.Coverage * 100.0;
                        accountingData.CoverageTotal += accountingData.CoverageCyan;
                        break;

                    case LantavoColorantColor.Magenta:
                        accountingData.CoverageMagenta = lantavoPlaneCoverage.Coverage * 100.0;
                        accountingData.CoverageTotal += accountingData.CoverageMagenta;
                        break;

                    case LantavoColorantColor.Yellow:
                        accountingData.CoverageYellow = lantavoPlaneCoverage.Coverage * 100.0;
                        accountingData.CoverageTotal += accountingData.CoverageYellow;
                        break;
                }
            }
        }

        /// <summary>
        /// Finds the media by the area's used target and media identifier. If either lookup fails,
        /// MediaName, MediaType and SubMediaType keep their initial values. MediaType is chosen by
        /// system tag id in this order: any of 1, 2 or 3 gives 0, else 5 gives 1, else 6 gives 2,
        /// else 9 gives 3, else 0. Because of that order, tags {5, 2} give 0.
        /// </summary>
        private void MediaToAccountingItem(LantavoJobObject jobObject, LantavoPrintAccountingDataEntry accountingData)
        {
            LantavoJobArea jobArea = jobObject.JobPanel.JobArea;

            IEnumerable<LantavoMediaInfoSubset> medias = _mediaManager.GetMediaInfoSubsetsByTargetId(jobArea.UsedTargetId);
            if (medias != null)
            {
                LantavoMediaInfoSubset mediaInfo = medias.FirstOrDefault(x => x.Identifier.IsSameMedia(jobArea.MediaIdentifier));
                if (mediaInfo != null)
                {
                    accountingData.MediaName = mediaInfo.DisplayName;

                    if (mediaInfo.SystemTagIds.Any(x => x == 1 || x == 3 || x == 2))
                    {
                        accountingData.MediaType = 0;
                    }
                    else if (mediaInfo.SystemTagIds.Any(x => x == 5))
                    {
                        accountingData.MediaType = 1;
                    }
                    else if (mediaInfo.SystemTagIds.Any(x => x == 6))
                    {
                        accountingData.MediaType = 2;
                    }
                    else if (mediaInfo.SystemTagIds.Any(x => x == 9))
                    {
                        accountingData.MediaType = 3;
                    }
                    else
                    {
                        accountingData.MediaType = 0;
                    }

                    // Once the media is found, SubMediaType is 0 whatever its tags are.
                    accountingData.SubMediaType = 0;
                }
            }
        }

        /// <summary>
        /// Writes Months.dat once, one month name per line, in the enumeration order of MonthNames.
        /// An existing file is never rewritten, so later changes to the names do not reach it.
        /// </summary>
        private void CreateStaticLogDirFiles()
        {
            string monthsFile = Path.Combine(WorkingDirectory, "Months.dat");
            if (!File.Exists(monthsFile))
            {
                using (var monthFileWriter = new StreamWriter(monthsFile, false))
                {
                    foreach (KeyValuePair<int, string> month in MonthNames)
                    {
                        monthFileWriter.WriteLine(month.Value);
                    }

                    monthFileWriter.Flush();
                }
            }
        }

        /// <summary>
        /// Appends to the current month's log. The name combines a Color or Mono prefix from the
        /// host printer's colour support (Mono with no host printer), MonthNames for the local
        /// month, and the year modulo 100. The year has no padding, so a year ending in 07 yields
        /// 7. The file is opened and closed on every call, so a new month simply starts a new file.
        /// </summary>
        [LantavoTraceEntryExit]
        private void WriteToPrintAccountingFile(LantavoPrintAccountingDataEntry data)
        {
            string fileNamePrefix = string.Empty;
            if (_targetManager.HostPrinter != null && _targetManager.HostPrinter.PrinterDescription.SupportsColor)
            {
                fileNamePrefix = "Color";
            }
            else
            {
                fileNamePrefix = "Mono";
            }

            DateTime now = DateTime.Now;

            string filePath = Path.Combine(WorkingDirectory, string.Format(CultureInfo.InvariantCulture, "{0}Log-{1}{2}.Log", fileNamePrefix, MonthNames[now.Month], now.Year % 100));
            using (var writeLogFile = new StreamWriter(filePath, true))
            {
                if (data != null)
                {
                    writeLogFile.WriteLine(PrintAccountingLine(data));
                }

                writeLogFile.Flush();
            }
        }

        /// <summary>
        /// Appends one meter row to the month's Meter log, named like the accounting log. A null
        /// counter writes nothing and traces nothing. An empty row from PrintCounterLine leaves the
        /// file created but unchanged.
        /// </summary>
        [LantavoTraceEntryExit]
        private void WriteToCounterFile(LantavoOpenApiCounters counter)
        {
            if (_initialized)
            {
                if (counter != null)
                {
                    DateTime now = DateTime.Now;

                    string filePath = Path.Combine(WorkingDirectory, string.Format(CultureInfo.InvariantCulture, "Meter{0}{1}.Log", MonthNames[now.Month], now.Year % 100));
                    using (var writeLogFile = new StreamWriter(filePath, true))
                    {
                        string line = PrintCounterLine(counter);
                        if (!string.IsNullOrEmpty(line))
                        {
                            writeLogFile.WriteLine(line);
                            writeLogFile.Flush();
                        }
                    }
                }
            }
            else
            {
                LantavoTracer.TraceWarning("LantavoAccountingLogManager is not yet initialized.");
            }
        }

        /// <summary>
        /// Rewrites IPSUnattend.dat as key=value lines, in this order: PScript from the PostScript
        /// license; total and units for each supported counter; serial number and model; dealer,
        /// customer, supplies and service. It writes when the counter is null or differs from
        /// _lastCounter by ValueEquals, so hourly ticks with unchanged counters leave the file
        /// alone. _lastCounter is set only after a complete write, so a failure part way keeps the
        /// old snapshot.
        /// </summary>
        [LantavoTraceEntryExit]
        private void WriteUnattendFile(LantavoOpenApiCounters counter)
        {
            if (_initialized)
            {
                if (counter == null || !counter.ValueEquals(_lastCounter))
                {
                    string filePath = Path.Combine(StatInfoDirectory, "IPSUnattend.dat");
                    // Opened without append, so the file is truncated and fully rewritten each
                    // time.
                    using (var writeLogFile = new StreamWriter(filePath, false))
                    {
                        string pscriptValue = (_licenseManager.IsFeatureLicensed(LantavoFeatureFlags.EmulationPostScript)) ? "true" : "false";
                        writeLogFile.WriteLine(string.Format(CultureInfo.InvariantCulture, "PScript={0}", pscriptValue));
                        if (counter != null)
                        {
                            AddUnattendCounterInfo(writeLogFile, counter, LantavoOpenApiCapableCounter.MonoA3);
                            AddUnattendCounterInfo(writeLogFile, counter, LantavoOpenApiCapableCounter.ColorA4);
                            AddUnattendCounterInfo(writeLogFile, counter, LantavoOpenApiCapableCounter.MonoA4);
                            AddUnattendCounterInfo(writeLogFile, counter, LantavoOpenApiCapableCounter.ColorA3);
                            AddUnattendCounterInfo(writeLogFile, counter, LantavoOpenApiCapableCounter.MonoLarge);
                            AddUnattendCounterInfo(writeLogFile, counter, LantavoOpenApiCapableCounter.ColorLarge);
                            AddUnattendCounterInfo(writeLogFile, counter, LantavoOpenApiCapableCounter.Other);
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("No counter found. Cannot write counters to IPSUnattend.dat.");
                        }

                        LantavoInstalledPrinter hostPrinter = _targetManager.HostPrinter;
                        if (hostPrinter != null)
                        {
                            writeLogFile.WriteLine(string.Format(CultureInfo.InvariantCulture, "SerialNumber={0}", hostPrinter.PrinterStateInfo.ProductInfo.SerialNumber));
                            writeLogFile.WriteLine(string.Format(CultureInfo.InvariantCulture, "Model={0}", hostPrinter.PrinterDescription.DisplayName));
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("No host printer found. Cannot write printer serial number and model to IPSUnattend.dat.");
                        }

                        LantavoSystemSetting systemSetting = _currentSetting.SystemSetting;
                        if (systemSetting != null)
                        {
                            writeLogFile.WriteLine(string.Format(CultureInfo.InvariantCulture, "DealerName={0}", systemSetting.DealerInfoSetting.Name));
                            writeLogFile.WriteLine(string.Format(CultureInfo.InvariantCulture, "CustomerName={0}", systemSetting.DealerInfoSetting.CustomerName));
                            writeLogFile.WriteLine(string.Format(CultureInfo.InvariantCulture, "Supplies={0}", systemSetting.DealerInfoSetting.SuppliesNumber));
                            writeLogFile.WriteLine(string.Format(CultureInfo.InvariantCulture, "Service={0}", systemSetting.DealerInfoSetting.ServiceNumber));
                        }
                        else
                        {
                            LantavoTracer.TraceError("No system setting found. Cannot write dealer name, customer name, supplies and service to IPSUnattend.dat.");
                        }

                        writeLogFile.Flush();
                        _lastCounter = counter;
                    }
                }
            }
            else
            {
                LantavoTracer.TraceWarning("LantavoAccountingLogManager is not yet initialized.");
            }
        }

        /// <summary>
        /// Writes the Counter&lt;letter&gt;Total and Counter&lt;letter&gt;Units lines only when the
        /// counter is flagged as supported and CounterByName returns it. The letter comes from
        /// CounterName.
        /// </summary>
        private static void AddUnattendCounterInfo(TextWriter writer, LantavoOpenApiCounters counters, LantavoOpenApiCapableCounter requestedCounter)
        {
            if (counters.SupportedCounters.HasFlag(requestedCounter))
            {
                char counterLetter = LantavoOpenApiCounters.CounterName(requestedCounter);
                LantavoOpenApiCounter counterInfo = counters.CounterByName(requestedCounter);
                if (counterInfo != null)
                {
                    writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "Counter{0}Total={1}", counterLetter, counterInfo.Value));
                    writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "Counter{0}Units={1}", counterLetter, counterInfo.UnitInfo.AccountingLogString));
                }
            }
        }

        /// <summary>
        /// Reads a fresh DeepClone of the host printer's counters. With enforce, _lastCounter is
        /// cleared first, so the comparison is not made against the previous snapshot. License and
        /// dealer changes use this, because they change the file's content without changing
        /// counters.
        /// </summary>
        private void WriteUnattendFile(bool enforce)
        {
            LantavoOpenApiCounters openApiCounter = GetCurrentCounters();

            if (enforce)
            {
                _lastCounter = null;
            }

            WriteUnattendFile(openApiCounter);
        }

        /// <summary>
        /// Only Win32Exception is caught. If the start fails, the server runs without the helper
        /// and _childProcess stays null. Other exceptions escape into Initialize.
        /// </summary>
        [LantavoTraceEntryExit]
        private void StartFileTransferListener()
        {
            try
            {
                // The helper is started on the parent folder of the accounting log directory, and
                // that same path is passed to both -d and -k. The executable is the one next to the
                // server, where Windows looks first (Mono only searches the path).
                var startInfo = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, IPS_SERVE_FILE_NAME), string.Format(CultureInfo.InvariantCulture, "-v -m -d \"{0}\" -k \"{0}\"", Path.GetDirectoryName(_currentSetting.AccountingLogDirectory)))
                {
                    UseShellExecute = false
                };

                _childProcess = Process.Start(startInfo);

                // Runs the helper at below-normal priority. EnableRaisingEvents turns on the
                // process's Exited event.
                _childProcess.PriorityClass = ProcessPriorityClass.BelowNormal;
                _childProcess.EnableRaisingEvents = true;
            }
            catch (Win32Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Returns a DeepClone of the host printer's open-API counters. It returns null when there
        /// is no host printer or no open-API state.
        /// </summary>
        private LantavoOpenApiCounters GetCurrentCounters()
        {
            LantavoOpenApiCounters openApiCounter = null;
            LantavoInstalledPrinter hostPrinter = _targetManager.HostPrinter;
            if (hostPrinter != null)
            {
                LantavoPrinterStatePrinterSpecificOpenApi openApiPrinterState = hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi;

                if (openApiPrinterState != null)
                {
                    openApiCounter = openApiPrinterState.Counter.DeepClone();
                }
            }

            return openApiCounter;
        }

        /// <summary>
        /// Maps a mailbox id to its preset's group, or None when no preset has that id.
        /// </summary>
        protected override MidaNorGroup GetMailboxGroup(int mailboxId)
        {
            var mailboxGroup = MidaNorGroup.None;
            MidaNorInfo mailboxInfo = _mailboxManager.Presets.FirstOrDefault(x => x.Id == mailboxId);
            if (mailboxInfo != null)
            {
                mailboxGroup = mailboxInfo.Group;
            }

            return mailboxGroup;
        }

        /// <summary>
        /// Runs hourly on a thread-pool thread. It appends the current counters to the meter log
        /// and rewrites the unattend file if they changed. Exceptions are traced here, because one
        /// escaping a timer callback would end the process.
        /// </summary>
        private void MeterLogTimerCallback(object state)
        {
            try
            {
                LantavoOpenApiCounters counters = GetCurrentCounters();
               
                WriteToCounterFile(counters);

                WriteUnattendFile(counters);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
        }

        /// <summary>
        /// Writes accounting only for Remove actions while JobAccounting is licensed; all other
        /// actions are ignored. For each removed job it fetches the full job item and walks its
        /// objects in LastPrintedAt order. It writes one line per print task: directly for a
        /// single-object task, or merged through NestedJobObjectsToPrintAccountingData for a task
        /// with several objects.
        /// </summary>
        private void JobManager_PendingJobsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (_licenseManager.IsFeatureLicensed(LantavoFeatureFlags.JobAccounting))
                {
                    // Only write jobs if job accounting is enabled
                    if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
                    {
                        foreach (object oldItem in e.OldItems)
                        {
                            // If an old item is not a LantavoJobItemSubset, the "as" cast gives null
                            // and the next line throws. The outer catch then traces it, and the
                            // remaining items in this event are skipped.
                            var jobItemSubset = oldItem as LantavoJobItemSubset;
                            LantavoJobItem jobItem = _jobManager.GetJobItem(jobItemSubset.Id);

                            var taskIdsUsed = new List<long>();

                            // totalTasks and currentTask are passed only to merged tasks.
                            // Single-object lines compute their own page numbers in
                            // JobObjectToPrintAccountingData, though currentTask still advances
                            // for them.
                            int totalTasks = (from x in jobItem.AllJobObjects() where x.Status.HasFlag(LantavoProcessingStatuses.ConvertedToPrintData) && !x.Status.HasFlag(LantavoProcessingStatuses.SkipAccounting) select x.PrintTaskId).Distinct().Count();
                            int currentTask = 1;

                            // Objects with a null LastPrintedAt come first. Only objects whose
                            // status equals ConvertedToPrintData exactly are written, so an object
                            // carrying SkipAccounting or any other extra flag is left out.
                            foreach (LantavoJobObject jobObject in from jobObjects in jobItem.AllJobObjects() orderby jobObjects.CostTrackingData.LastPrintedAt ascending select jobObjects)
                            {
                                if (jobObject.Status == LantavoProcessingStatuses.ConvertedToPrintData)
                                {
                                    // Collects every object of the job that shares this print
                                    // task, whatever its status.
                                    IEnumerable<LantavoJobObject> nestedJobObjects = from x in jobItem.AllJobObjects() where x.PrintTaskId == jobObject.PrintTaskId select x;

                                    if (nestedJobObjects.Count() == 1)
                                    {
                                        LantavoPrintAccountingDataEntry accountingData = JobObjectToPrintAccountingData(jobObject);
                                        WriteToPrintAccountingFile(accountingData);
                                        ++currentTask;
                                    }
                                    else if (!taskIdsUsed.Contains(jobObject.PrintTaskId))
                                    {
                                        LantavoPrintAccountingDataEntry accountingData = NestedJobObjectsToPrintAccountingData(nestedJobObjects, currentTask, totalTasks);

                                        WriteToPrintAccountingFile(accountingData);

                                        taskIdsUsed.Add(jobObject.PrintTaskId);
                                        ++currentTask;
                                    }
                                }
                            }

                            LantavoTracer.TraceInfo("Wrote {0} ({1}), Id={2} \"{3}\" to accounting log.", jobItemSubset.DisplayName, jobItemSubset.DisplayNumber, jobItemSubset.Id, jobItemSubset.JobTitle);

                            // Copy and scan jobs also go through DoScanAccounting after their
                            // print lines are written.
                            if (jobItem.JobType.HasAny(LantavoJobTypes.Copy | LantavoJobTypes.Scan))
                            {
                                DoScanAccounting(jobItem);
                            }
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
        /// An Online change on the host printer refreshes the unattend file, without forcing, and
        /// also the unit system. A General change on any target refreshes only the unit system.
        /// When a change carries both flags, the unit system is simply set twice to the same value.
        /// </summary>
        private void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs eventArgs)
        {
            try
            {
                if (_targetManager.HostPrinter != null && eventArgs.TargetId == _targetManager.HostPrinter.Id && eventArgs.ChangeType.HasFlag(LantavoTargetChangeTypes.Online))
                {
                    WriteUnattendFile(false);
                    CurrentUnitSystem = _targetManager?.HostPrinter?.IsMetric ?? true ? LantavoUnitSystem.Metric : LantavoUnitSystem.Imperial;
                }

                if (eventArgs.ChangeType.HasFlag(LantavoTargetChangeTypes.General))
                {
                    CurrentUnitSystem = _targetManager?.HostPrinter?.IsMetric ?? true ? LantavoUnitSystem.Metric : LantavoUnitSystem.Imperial;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
        }

        /// <summary>
        /// The PScript line depends on the PostScript license, so a license change forces a rewrite
        /// even when counters are unchanged.
        /// </summary>
        private void LicenseManager_LicenseChanged(object sender, LantavoLicenseChangedEventArgs eventArgs)
        {
            try
            {
                WriteUnattendFile(true);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
        }

        /// <summary>
        /// Any dealer setting property change forces a rewrite, because the dealer, customer,
        /// supplies and service lines come from that object.
        /// </summary>
        private void DealerInfoSetting_PropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            try
            {
                WriteUnattendFile(true);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
        }

        /// <summary>
        /// Kills the helper process and disposes the timer once; later calls do nothing. Kill
        /// throws InvalidOperationException when the process has already exited and Win32Exception
        /// when it cannot be ended, and both are ignored.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_childProcess != null)
                    {
                        try
                        {
                            _childProcess.Kill();
                        }
                        catch (InvalidOperationException)
                        {
                            // nothing to do, the process is already killed
                        }
                        catch (Win32Exception)
                        {
                            // nothing to do
                        }
                    }

                    if (_meterLogTimer != null)
                    {
                        _meterLogTimer.Dispose();
                        _meterLogTimer = null;
                    }
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Runs the disposing path and tells the GC not to call a finalizer for this object.
        /// </summary>
        [LantavoTraceEntryExit]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the inherited DoScanAccounting.
        /// </summary>
        void ILantavoAccountingLogManager.DoScanAccounting(LantavoJobItem jobItem)
        {
            DoScanAccounting(jobItem);
        }
    }
}
