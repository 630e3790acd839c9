using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Persistence;
using De.Lantavo.Printer;
using De.Lantavo.Server;
using De.Lantavo.Server.Logic;
using De.Lantavo.Tests.Engine;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// Print jobs for a folder printer hosted by a print service, whose reported state has a roll of the job's medium
    /// loaded: the engine job manager turns a submitted job into a print set for the print service, which prints it with
    /// the graphics engine and reports the objects printed; the job queue follows the printer state that is reported; a
    /// job for a printer installed from the model, before its state is reported, gets its printing time.
    /// </summary>
    [Collection(AccountingDatabaseCollection.Name)]
    public class EngineJobManagerTests
    {
        [Fact]
        public void SubmittedJobIsPrintedToAFolderPrinterWithLoadedMediaAndGoesToTheHistory()
        {
            using (var devices = new DeviceServerContext())
            using (var jobs = new JobServerContext(devices.TargetManager, devices.MediaManager))
            using (var engine = new EngineJobFixture())
            {
                long printerId = AddPrinter(devices, engine.Folder, LantavoPrinterErrors.None);

                // The print service takes every print set offered for its printer.
                var printSets = new ConcurrentQueue<LantavoPrintSet>();
                jobs.CallbackAnswer = call =>
                {
                    if (call.MethodName == nameof(ILantavoServiceCallback.OnServiceSubmitPrintSet))
                        printSets.Enqueue(((LantavoPrintSetReceivedEventArgs)call.InArgs[0]).PrintSet);
                    return call.MethodName.EndsWith("SubmitPrintSet", StringComparison.Ordinal) ? (object)(bool?)true : null;
                };
                var engineJobManager = new LantavoEngineJobManager(devices.MediaManager, jobs.JobManager, devices.TargetManager, jobs.CallbackManager, jobs.StampPresetManager,
                    new LantavoLicenseManager(jobs.SettingManager), jobs.UserAccountingManager, jobs.SettingManager,
                    MailboxServerContext.Answer<ILantavoAccountingLogManager>(call => call.MethodName == "get_SenderNames" ? new Dictionary<LantavoClientTypes, string>() : null),
                    jobs.HpglPresetManager, jobs.PsPresetManager, jobs.PrintQualityPresetManager, new LantavoColorProfileManager(jobs.SessionManager, jobs.SettingManager));
                engineJobManager.Initialize();

                string file = engine.CreatePng("plan.tif", 200, 100, 100);
                var jobItem = SubmitJob(jobs, printerId, file);

                // The print service prints each print object of the set it got (dithered, then sent to the printer) and reports it done.
                LantavoPrintSet printSet = null;
                Assert.True(SpinWait.SpinUntil(() => printSets.TryDequeue(out printSet), TimeSpan.FromSeconds(60)), "No print set reached the print service.");
                Assert.Equal(printerId, printSet.PrinterId);
                foreach (var printTask in printSet.PrintTasks)
                {
                    LantavoExecutingCommandEventArgs result;
                    foreach (var printObject in printTask.PrintObjects)
                    {
                        printObject.CoreDetail = new LantavoPrintObjectCoreDetail { LocalFileName = file, PgfFileName = Path.Combine(engine.Folder, printObject.Id + ".pgf") };
                        Assert.True(engine.Run(new LantavoGffCommandParameterDither(LantavoGffCommandPriority.Normal, printObject, printObject.CoreDetail.PgfFileName, new LantavoIccContainer(), "dither", null), out result), result.Result?.ToString());
                    }

                    Assert.True(engine.Run(new LantavoGffCommandParameterPrint(LantavoGffCommandPriority.Normal, devices.TargetManager.GetTarget(printerId) as LantavoInstalledPrinter, printTask, false, string.Empty, "print", null, null), out result),
                        result.Result?.ToString());
                    foreach (var printObject in printTask.PrintObjects)
                    {
                        jobs.JobManager.UpdateJobObjectStatus(printObject.Id, LantavoProcessingStatuses.Finished, DateTime.Now);
                    }
                }

                Assert.Single(Directory.GetFiles(Path.Combine(engine.Folder, "printed")));
                Assert.DoesNotContain(jobs.JobManager.RetrievePendingJobs(), x => x.Id == jobItem.Id);
                Assert.Contains(jobs.JobManager.ClonedAllFinishedJobs, x => x.Id == jobItem.Id);

                // The job is in the job database too: it is read back once it has left the storage cache.
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    LantavoJobStorage.RemoveJobItemsFromCache(new[] { jobItem.Id }, false);
                    return jobs.JobManager.GetJobItem(jobItem.Id) != null;
                }, TimeSpan.FromSeconds(30)), "The submitted job was not stored in the job database.");
                engineJobManager.Dispose();
            }
        }

        [Fact]
        public void JobWaitsWhileItsPrinterReportsAnErrorAndIsReleasedWhenTheErrorIsGone()
        {
            using (var devices = new DeviceServerContext())
            using (var jobs = new JobServerContext(devices.TargetManager, devices.MediaManager))
            {
                long printerId = AddPrinter(devices, jobs.DataDirectory, LantavoPrinterErrors.None);
                var jobItem = SubmitJob(jobs, printerId, Path.Combine(jobs.DataDirectory, "plan.tif"));
                Func<LantavoWaitingReasons> waitingReasons = () => jobs.JobManager.RetrievePendingJobs().Single(x => x.Id == jobItem.Id).GetWaitingReasons();
                Assert.Equal(LantavoWaitingReasons.None, waitingReasons());

                devices.TargetManager.UpdatePrinterStateInfo(PrinterState(LantavoPrinterErrors.DEVICE_DRIVER_COMMUNICATION_ERROR_OR_INTERNAL_ERROR_B), printerId, LantavoClientTypes.PrinterHosting);

                Assert.Equal(LantavoWaitingReasons.PrinterHoldsJob, waitingReasons());
                Assert.Contains(devices.SessionCalls, x => x.MethodName == "AddChangeInfoToAllClients" && (LantavoChanges)x.InArgs[0] == LantavoChanges.Printer);

                devices.TargetManager.UpdatePrinterStateInfo(PrinterState(LantavoPrinterErrors.None), printerId, LantavoClientTypes.PrinterHosting);

                Assert.Equal(LantavoWaitingReasons.None, waitingReasons());
            }
        }

        [Fact]
        public void JobWithNoFeederTypeThatFitsOnlyACutSheetIsPrintableOnAHostPrinterInManualSelection()
        {
            var jobFile = new LantavoJobFile { FileDetail = new LantavoFileDetail() };
            jobFile.FileDetail.PageDetails.Add(new LantavoPageDetail { Size = new LantavoMillimeterSize(500, 700) });
            var jobPage = new LantavoJobPage();
            var jobArea = new LantavoJobArea();
            var jobPanel = new LantavoJobPanel();
            var jobObject = new LantavoJobObject();
            jobFile.JobPages.Add(jobPage);
            jobPage.JobAreas.Add(jobArea);
            jobArea.JobPanels.Add(jobPanel);
            jobPanel.JobObjects.Add(jobObject);
            var roll = new LantavoMediaSize { Id = 1, X = 420, Y = 50000, CutType = LantavoMediaCutType.Continuous };
            var sheet = new LantavoMediaSize { Id = 2, X = 594, Y = 841, CutType = LantavoMediaCutType.Cut };
            var printer = new LantavoInstalledPrinter { IsHostPrinter = true, Placement = new LantavoPlacement() };
            printer.PrinterStateInfo = new LantavoPrinterStateInfo { MediaSizes = new LantavoMediaSizeList { MediaSizes = new ObservableCollection<LantavoMediaSize> { roll, sheet } } };
            var setting = new LantavoHostPrinterSetting { QueueingMode = LantavoJobQueueingMode.TransferToClusterAndBufferOnClient, MediaSizeMode = LantavoHostPrinterMediaSizeMode.ManualSelection };

            Assert.Equal(LantavoWaitingReasons.None, LantavoWaitingReasons.None.CheckIsPrintable(printer, jobObject, 0, setting));
        }

        [Fact]
        public void SubmittedJobForAPrinterInstalledFromTheModelGetsItsPrintingTime()
        {
            using (var devices = new DeviceServerContext())
            using (var jobs = new JobServerContext(devices.TargetManager, devices.MediaManager))
            {
                long printerId = devices.TargetManager.AddTarget(devices.TargetManager.AvailablePrinterInfos.Single().ToInstalledPrinter());
                var jobItem = SubmitJob(jobs, printerId, Path.Combine(jobs.DataDirectory, "plan.tif"));

                Assert.True(jobs.JobManager.RetrievePendingJobs().Single(x => x.Id == jobItem.Id).PrintingTime > TimeSpan.Zero);
            }
        }

        /// <summary>
        /// Installs the printer model as a printer, available, hosted by a print service and printing into the folder
        /// "printed" of the given folder, with the state its print service reports.
        /// </summary>
        private static long AddPrinter(DeviceServerContext devices, string folder, LantavoPrinterErrors errors)
        {
            var printer = devices.TargetManager.AvailablePrinterInfos.Single().ToInstalledPrinter();
            printer.IsAvailable = true;
            printer.PrintServiceId = Guid.NewGuid();
            printer.ActiveConnection = new LantavoConnectionFolder { FolderName = Path.Combine(folder, "printed") };
            printer.MaximumSize = new LantavoSizeTupleBidi { X = 1000, Y = 10000 };
            printer.PrinterDescription = new LantavoPrinterDescription { SupportsColor = true };
            long printerId = devices.TargetManager.AddTarget(printer);
            devices.TargetManager.UpdatePrinterStateInfo(PrinterState(errors), printerId, LantavoClientTypes.PrinterHosting);
            return printerId;
        }

        /// <summary>
        /// A printer state with the given errors and one roll feeder holding a 914 mm roll of the medium.
        /// </summary>
        internal static LantavoPrinterStateInfo PrinterState(LantavoPrinterErrors errors)
        {
            var roll = new LantavoMediaSize { Id = 4, DisplayName = "36 inch roll", X = 914, Y = 50000, CutType = LantavoMediaCutType.Continuous };
            var state = new LantavoPrinterStateInfo
            {
                MediaSizes = new LantavoMediaSizeList { MediaSizes = new ObservableCollection<LantavoMediaSize> { roll } },
                ExitTray = new ObservableCollection<LantavoExitTray>(),
                PrinterSpecific = new LantavoPrinterSpecific()
            };
            state.State.Errors = errors;
            state.Feeders = new ObservableCollection<LantavoFeeder>
            {
                new LantavoFeeder
                {
                    Index = 1,
                    Type = LantavoFeederType.RollFeeder,
                    MaximumSize = new LantavoSizeTupleBidi { X = roll.X, Y = roll.Y },
                    Installed = new LantavoInstallInfoBidi { Installed = true },
                    State = new LantavoFeederState(),
                    LoadedMedia = new LantavoLoadedMedia
                    {
                        MediaSize = new LantavoMediaSizeBidi { Id = roll.Id, X = roll.X, Y = roll.Y },
                        RemainingPaper = new LantavoRemainingPaperBidi { Unit = LantavoFeederUnit.Length, Value = 50000, Capacity = 50000 },
                        MediaIdBidi = new LantavoMediaIdBidi { MediaId = DeviceServerContext.MediumId.ToString() },
                        MediaTypeBidi = new LantavoMediaTypeBidi { MediaTypeDisplayName = "Paper" }
                    }
                }
            };
            return state;
        }

        /// <summary>
        /// Submits a print job of a raster file of 50.8 x 25.4 mm for the printer, its medium and print mode asked for by their tags.
        /// </summary>
        private static LantavoJobItem SubmitJob(JobServerContext jobs, long printerId, string file)
        {
            var templateId = jobs.TemplateManager.CreateTemplate(jobs.TemplateManager.GetDefaultTemplate(LantavoJobTypes.JobScan).JobItem, 0, "Print", "-1", false);
            var customId = Guid.NewGuid();
            jobs.JobManager.ConstructNewJobItem(customId, new LantavoTemplateRequestOption { JobType = LantavoJobTypes.Print, RequestedTemplateType = LantavoTemplateType.Specific, TemplateId = templateId });
            var jobItem = (LantavoJobItem)jobs.WaitForCallback("ServiceCallbackHandleJobItemResult", x => (Guid)x[1] == customId)[2];
            var fileDetail = new LantavoFileDetail { HashCode = "plan", OriginalFileName = "plan.tif", FilePoolFileName = file, FileType = LantavoFileType.Tiff, ImageDataFormat = LantavoImageDataFormat.Tif };
            var page = new LantavoRasterPageDetail { PageIndex = 0, Resolution = new LantavoResolution(100), ColorMode = LantavoColorMode.Color, SizePixel = new LantavoPixelSize(200, 100) };
            page.Size.Update(50.8, 25.4);
            fileDetail.PageDetails.Add(page);
            jobs.JobManager.StoreFileDetail(fileDetail);
            var jobFile = jobs.JobManager.ConstructNewJobFile(jobs.JobManager.RetrieveFileDetailByFingerprint("plan"), "plan.tif", templateId);
            jobItem.JobFiles.Add(jobFile);
            foreach (var jobPage in jobFile.JobPages)
            {
                jobItem.JobPages.Add(jobPage);
            }

            foreach (var jobArea in jobItem.AllJobAreas())
            {
                jobArea.TargetId = printerId;
                jobArea.MediaIdentifier = new LantavoMediaIdentifier { TagType = LantavoTagType.SystemTag, TagId = DeviceServerContext.MediaTagId };
                jobArea.PrintModeIdentifier = new LantavoPrintModeIdentifier { PrintModeId = -1, TagType = LantavoTagType.SystemTag, TagId = DeviceServerContext.PrintModeTagId };
            }

            jobs.JobManager.StoreSubmittedJobItem(jobItem, LantavoSubmissionMode.Print, new LantavoSessionAuthenticationInfo(null));
            return jobItem;
        }
    }
}
