using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Printer;
using De.Lantavo.Server;
using De.Lantavo.Server.Logic;
using De.Lantavo.Tests.Engine;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// A submitted print job is turned by the engine job manager into a print set for the printer's print service,
    /// which prints it with the graphics engine to the printer's folder and reports the objects printed.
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
                // The printer, hosted by a print service, prints into a folder; its service reports a roll of the medium loaded.
                var printServiceId = Guid.NewGuid();
                var printer = devices.TargetManager.AvailablePrinterInfos.Single().ToInstalledPrinter();
                printer.IsAvailable = true;
                printer.PrintServiceId = printServiceId;
                printer.ActiveConnection = new LantavoConnectionFolder { FolderName = Path.Combine(engine.Folder, "printed") };
                printer.MaximumSize = new LantavoSizeTupleBidi { X = 1000, Y = 10000 };
                printer.PrinterDescription = new LantavoPrinterDescription { SupportsColor = true };
                long printerId = devices.TargetManager.AddTarget(printer);
                var roll = new LantavoMediaSize { Id = 4, DisplayName = "36 inch roll", X = 914, Y = 50000, CutType = LantavoMediaCutType.Continuous };
                var state = new LantavoPrinterStateInfo
                {
                    MediaSizes = new LantavoMediaSizeList { MediaSizes = new ObservableCollection<LantavoMediaSize> { roll } },
                    ExitTray = new ObservableCollection<LantavoExitTray>(),
                    PrinterSpecific = new LantavoPrinterSpecific()
                };
                state.Feeders = new ObservableCollection<LantavoFeeder>
                {
                    new LantavoFeeder
                    {
                        Index = 1,
                        Type = LantavoFeederType.RollFeeder,
                        Installed = new LantavoInstallInfoBidi { Installed = true },
                        State = new LantavoFeederState(),
                        MaximumSize = new LantavoSizeTupleBidi { X = 1000, Y = 10000 },
                        LoadedMedia = new LantavoLoadedMedia
                        {
                            MediaSize = new LantavoMediaSizeBidi { Id = roll.Id, X = roll.X, Y = roll.Y },
                            RemainingPaper = new LantavoRemainingPaperBidi { Unit = LantavoFeederUnit.Length, Value = 50000, Capacity = 50000 },
                            MediaIdBidi = new LantavoMediaIdBidi { MediaId = DeviceServerContext.MediumId.ToString() }
                        }
                    }
                };
                devices.TargetManager.UpdatePrinterStateInfo(state, printerId, LantavoClientTypes.PrinterHosting);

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
                    MailboxServerContext.Answer<ILantavoAccountingLogManager>(call => call.MethodName == "get_SenderNames" ? new System.Collections.Generic.Dictionary<LantavoClientTypes, string>() : null),
                    jobs.HpglPresetManager, jobs.PsPresetManager, jobs.PrintQualityPresetManager, new LantavoColorProfileManager(jobs.SessionManager, jobs.SettingManager));
                engineJobManager.Initialize();

                // A raster file of 50.8 x 25.4 mm is submitted for the printer.
                string file = engine.CreatePng("plan.tif", 200, 100, 100);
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

                // The area asks for the printer and for the medium and print mode by their tags.
                foreach (var jobArea in jobItem.AllJobAreas())
                {
                    jobArea.TargetId = printerId;
                    jobArea.MediaIdentifier = new LantavoMediaIdentifier { TagType = LantavoTagType.SystemTag, TagId = DeviceServerContext.MediaTagId };
                    jobArea.PrintModeIdentifier = new LantavoPrintModeIdentifier { PrintModeId = -1, TagType = LantavoTagType.SystemTag, TagId = DeviceServerContext.PrintModeTagId };
                }

                jobs.JobManager.StoreSubmittedJobItem(jobItem, LantavoSubmissionMode.Print, new LantavoSessionAuthenticationInfo(null));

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
                engineJobManager.Dispose();
            }
        }
    }
}
