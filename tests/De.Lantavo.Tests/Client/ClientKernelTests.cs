using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;
using De.DorraRo.PresetImportExport;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.RichClient;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.GraphicsEngine;
using Ninject;
using Xunit;

namespace De.Lantavo.Tests.Client
{
    /// <summary>
    /// The WPF client's kernel, built as the program's start builds it: the view models its views take from the locator
    /// are joined to the client library's controllers.
    /// </summary>
    /// <remarks>With the running server's tests, apart from all other tests (others set the locator's kernel too). A client that
    /// logged on logs off at the end, as the program's exit does, so that it holds no session of the next server, and its kernel is
    /// disposed, as the exit disposes it: the closed channel starts the program's automatic reconnect, which that dispose stops.</remarks>
    [Collection(RunningServerCollection.Name)]
    public class ClientKernelTests : IClassFixture<ClientServerFixture>
    {
        private readonly ClientServerFixture _fixture;

        public ClientKernelTests(ClientServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void TheViewModelsOfTheClientsJobsWorkOnTheKernelsControllers()
        {
            // The client's folders, as the program's start reads them.
            LantavoClientSetting.DetermineBasicData(new AppSettingsReader(), new LantavoClientSettingStaticData(LantavoClientTypes.RichClient, Environment.SpecialFolder.LocalApplicationData,
                "LantavoClientTests", "client.dat", false, null, null));
            var setting = LantavoClientSetting.CreateFromDefault<LantavoImageProClientSetting>(new LantavoImageProClientSetting().GetExternalInitializationData());
            using (var kernel = new StandardKernel(new LantavoClientNinjectModule(false), new LantavoRichClientNinjectModule(setting)))
            {
                LantavoViewModelLocator.Kernel = kernel;
                try
                {
                    var connection = kernel.Get<ILantavoConnectionController>();
                    var jobItems = kernel.Get<ILantavoJobItemsController>();
                    var jobQueues = kernel.Get<ILantavoJobQueuesController>();

                    // Connect: the connection selector offers the setting's connections and logs on through the connection controller.
                    var server = LantavoViewModelLocator.ServerConnectionViewModelStatic;
                    Assert.Same(connection, server.ConnectionController);
                    Assert.Contains(setting.ActiveConnectionSetting, server.ConnectionSettings);
                    Assert.Same(setting.ActiveConnectionSetting, server.SelectedConnectionSetting);
                    Assert.True(server.LogOnCommand.CanExecute(null));
                    Assert.False(server.LogOffCommand.CanExecute(null));

                    // Print and rename: the tabs' jobs are jobs of the job items controller; the print job comes with the log-on.
                    var print = LantavoViewModelLocator.ClientJobCreatorViewModelStatic;
                    Assert.Same(jobItems, print.JobItemsController);
                    Assert.Null(print.CurrentJobItem);
                    Assert.False(print.AddFilesCommand.CanExecute(null));
                    var rename = LantavoViewModelLocator.ClientFilesRenameCreatorViewModelStatic;
                    Assert.Same(jobItems, rename.JobItemsController);
                    Assert.NotEqual(print.JobKey, rename.JobKey);

                    // Templates: the editor follows the controller's templates; a user without the template features sees none.
                    var templates = LantavoViewModelLocator.TemplateAdministrationViewModelStatic;
                    jobItems.JobTemplateSubsets.Add(new LantavoJobTemplateSubset { Id = Guid.NewGuid(), DisplayName = "Poster", UserSid = "-1" });
                    Assert.Empty(templates.SelectableItems);
                    Assert.False(templates.EraseSelectedItemsCommand.CanExecute(null));

                    // Presets: the controllers whose presets the main ribbon imports and exports (its font presets read WPF's
                    // system fonts, which Mono lacks, so the ribbon's view model itself is not built here).
                    Assert.NotNull(kernel.Get<ILantavoPageSizeController>());
                    Assert.NotNull(kernel.Get<ILantavoListEntryController<LantavoPsPreset>>());
                    Assert.Same(kernel.Get<ILantavoStampPresetProvider>(), kernel.Get<ILantavoListEntryController<LantavoStampPreset>>());

                    // Job monitor and history: they show the queues of the job queues controller, read again on the server's
                    // change notice (logged off, the queue reads empty).
                    var monitor = LantavoViewModelLocator.ClientJobMonitorViewModelStatic;
                    Assert.Same(jobQueues.PendingJobs, monitor.Jobs);
                    Assert.Same(jobQueues.FinishedJobs, LantavoViewModelLocator.ClientJobHistoryViewModelStatic.Jobs);
                    jobQueues.PendingJobs.Add(new LantavoJobItemSubset { Id = 7 });
                    kernel.Get<ILantavoChangesManager>().ServiceInformChanges(LantavoChanges.PendingJobs);
                    Assert.True(SpinWait.SpinUntil(() => monitor.Jobs.Count == 0, TimeSpan.FromSeconds(10)));
                }
                finally
                {
                    LantavoViewModelLocator.Kernel = null;
                }
            }
        }

        [Fact]
        public void AfterTheProgramsExitTheClientStaysLoggedOff()
        {
            LantavoClientSetting.DetermineBasicData(new AppSettingsReader(), new LantavoClientSettingStaticData(LantavoClientTypes.RichClient, Environment.SpecialFolder.LocalApplicationData,
                "LantavoClientTests", "exit.dat", false, null, null));
            var setting = LantavoClientSetting.CreateFromDefault<LantavoImageProClientSetting>(new LantavoImageProClientSetting().GetExternalInitializationData());
            var kernel = new StandardKernel(new LantavoClientNinjectModule(false), new LantavoRichClientNinjectModule(setting));
            LantavoViewModelLocator.Kernel = kernel;
            try
            {
                // As the program's start builds them: the preview provider with its graphics engine, then the connection.
                kernel.Get<ILantavoPreviewProvider>();
                var connection = kernel.Get<ILantavoConnectionController>();
                var context = kernel.Get<ILantavoCommunicationContext>();
                Assert.NotNull(LantavoViewModelLocator.ClientJobCreatorViewModelStatic);
                connection.BeginLogOn();
                Assert.True(SpinWait.SpinUntil(() => connection.IsLoggedOn, TimeSpan.FromSeconds(60)));
                // The engine the log-on downloads runs, as in a user's client; it takes seconds to stop.
                Assert.True(SpinWait.SpinUntil(() => kernel.Get<ILantavoGraphicsEngineController>().GraphicsEngineProvider != null, TimeSpan.FromSeconds(90)));
                var loggedOnAgain = false;
                connection.PropertyChanged += (s, e) => loggedOnAgain |= e.PropertyName == nameof(connection.IsLoggedOn) && connection.IsLoggedOn;

                // The program's exit: the log-off closes the channel, which starts the automatic reconnect; the kernel's dispose
                // reaches the connection only after the graphics engine's (seconds), and the client had logged on again by then.
                var app = new App();
                typeof(App).GetField("_kernel", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(app, kernel);
                typeof(App).GetMethod("Application_Exit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app, new object[] { app, null });
                Thread.Sleep(TimeSpan.FromSeconds(2));
                Assert.False(loggedOnAgain);
                Assert.False(connection.IsLoggedOn);
                Assert.Null(context.CommunicationChannel);
            }
            finally
            {
                LantavoViewModelLocator.Kernel = null;
                BelriVoFactory.GraphicsEngineFolder = null;
            }
            File.Delete(LantavoClientSetting.SettingFilePath);
        }

        [Fact]
        public void TheSettingGroupsPanesAndPreferencesWorkOnTheJobOfTheLoggedOnClient()
        {
            var file = Path.Combine(Path.GetTempPath(), "lantavo-kernel-" + Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = new Bitmap(600, 300, PixelFormat.Format24bppRgb))
            {
                bitmap.Save(file, ImageFormat.Png);
            }

            // The printer of the server's default templates, installed by another client; the rich client's setting, as the
            // program loads it, with its connection to the running server.
            var setting = InstallPrinterAndLoadSetting("kernel.dat");
            using (var kernel = new StandardKernel(new LantavoClientNinjectModule(false), new LantavoRichClientNinjectModule(setting)))
            {
                LantavoViewModelLocator.Kernel = kernel;
                try
                {
                    // As the program starts: the window's views take their view models, then the log-on starts the print tab's job.
                    kernel.Get<ILantavoPreviewProvider>();
                    var print = LantavoViewModelLocator.ClientJobCreatorViewModelStatic;
                    var serverStatus = LantavoViewModelLocator.ServerStatusViewModelStatic;
                    var scannerStatus = LantavoViewModelLocator.ScannerStatusViewModelStatic;
                    var rollPreview = LantavoViewModelLocator.RollPreviewViewModelStatic;
                    var information = LantavoViewModelLocator.ClientJobInformationViewModelStatic;
                    var nesting = LantavoViewModelLocator.NestingSettingViewModelStatic;
                    var accounting = LantavoViewModelLocator.RibbonGroupAccountingViewModelStatic;
                    var fileSetting = LantavoViewModelLocator.RibbonGroupFileSettingViewModelStatic;
                    var cutMode = LantavoViewModelLocator.RibbonGroupCutModeViewModelStatic;
                    var scalingPlacement = LantavoViewModelLocator.ScalingPlacementViewModelStatic;
                    var panel = LantavoViewModelLocator.PanelSettingViewModelStatic;
                    var technicalLabel = LantavoViewModelLocator.TechnicalLabelSettingViewModelStatic;
                    var mediaSize = LantavoViewModelLocator.RibbonGroupMediaSizeViewModelStatic;
                    var manipulateScan = LantavoViewModelLocator.RibbonGroupManipulateScanViewModelStatic;
                    var originalSetting = LantavoViewModelLocator.RibbonGroupOriginalSettingViewModelStatic;
                    var preferences = LantavoViewModelLocator.ClientConnectionSettingControlViewModelStatic;
                    var scannerAdministration = LantavoViewModelLocator.ScannerAdministrationViewModelStatic;
                    kernel.Get<ILantavoConnectionController>().LogOn();
                    var jobItems = kernel.Get<ILantavoJobItemsController>();
                    Assert.True(SpinWait.SpinUntil(() => print.CurrentJobItem != null, TimeSpan.FromSeconds(90)), "The print tab has no job.");
                    var job = print.CurrentJobItem;

                    // A copy job with one page, selected (the cut mode group works on copy and scan jobs); its file is detected by the
                    // client's graphics engine, which the log-on downloads and starts.
                    Assert.True(SpinWait.SpinUntil(() => kernel.Get<ILantavoGraphicsEngineController>().GraphicsEngineProvider != null, TimeSpan.FromSeconds(90)));
                    var copyKey = Guid.NewGuid();
                    var copy = jobItems.ConstructNewJobItemAsync(copyKey, LantavoJobTypes.Copy);
                    Assert.True(copy.Wait(TimeSpan.FromSeconds(90)) && copy.Result != null);
                    Assert.True(jobItems.TriggerAddFilesToJobItemAsync(copyKey, LantavoJobTypes.Copy, jobItems.CreateFileInfosFromFilePaths(new[] { file })).Wait(TimeSpan.FromSeconds(60)));
                    var copyJob = jobItems.GetJobItemOrNullByKey(copyKey);
                    Assert.True(SpinWait.SpinUntil(() => copyJob.JobPages.Count == 1 && copyJob.PreparationStatus == LantavoPreparationStatuses.AllReady, TimeSpan.FromSeconds(60)));
                    var page = copyJob.JobPages.Single();
                    var area = page.JobAreas.Single();
                    LantavoSelectedItemsHolder.Current.SelectedItems.ReplaceAllRange(new ILantavoJobCreationListItem[] { page });

                    // Status panes: the server's status, the scanner's, the roll preview of the host printer, the print tab's job.
                    Assert.True(serverStatus.ConnectionController.IsLoggedOn);
                    Assert.True(SpinWait.SpinUntil(() => serverStatus.ServerStatusText?.StartsWith("Connected: ") == true, TimeSpan.FromSeconds(30)), serverStatus.ServerStatusText);
                    Assert.NotEqual(ConnectionStatus.Connected, scannerStatus.ScannerConnectionStatus);
                    Assert.Same(LantavoViewModelLocator.HostPrinterViewModelStatic, rollPreview.HostPrinterViewModel);
                    Assert.Same(job, information.CurrentJobItem);

                    // Ribbon groups: nesting, accounting and file settings follow the print tab's job; the others the selected page.
                    nesting.DoNest = true;
                    Assert.Equal(LantavoNestMode.NestLikeDocuments, job.PrintSetting.NestingMode);
                    Assert.Same(job, accounting.CurrentJobItem);
                    Assert.Same(print.WorkingFileTemplate?.ScanSetting, fileSetting.ScanSetting);
                    cutMode.SetScalingFactorCommand.Execute(2.0);
                    Assert.Equal(LantavoScaleBy.Scale, area.ScalingSetting.ScaleBy);
                    Assert.Equal(2.0, area.ScalingSetting.Factor);
                    scalingPlacement.SelectedItemsHolder.UnitaryPlacementSetting.DoCropOnPrinterMargins = true;
                    Assert.True(area.PlacementSetting.DoCropOnPrinterMargins);
                    Assert.Same(area, panel.SelectedItemsHolder.SelectedAreas.Single());
                    Assert.Same(area, technicalLabel.SelectedItemsHolder.SelectedAreas.Single());
                    Assert.Same(area, mediaSize.SelectedItemsHolder.SelectedAreas.Single());
                    Assert.False(manipulateScan.ColorModeColorAllowed);
                    Assert.Same(page.JobFile.ScanSetting, originalSetting.ScanSetting);
                    Assert.True(SpinWait.SpinUntil(() => originalSetting.SelectablePageSizesWrapper.Items.Count > 0, TimeSpan.FromSeconds(30)));

                    // Preferences: the client setting and the scanner administration.
                    Assert.Same(setting, preferences.ClientSettingController.ClientSetting);
                    Assert.NotEmpty(scannerAdministration.AvailableScanners);
                    kernel.Get<ILantavoConnectionController>().LogOff();
                }
                finally
                {
                    LantavoSelectedItemsHolder.Current.SelectedItems.Clear();
                    LantavoViewModelLocator.Kernel = null;
                }
            }

            File.Delete(file);
        }

        [Fact]
        public void ThePrintTabSubmitsTwoFilesIntoTheServersQueueAndTheRenameTabLoadsTheirFolder()
        {
            var setting = InstallPrinterAndLoadSetting("print.dat");
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lantavo-print-" + Guid.NewGuid().ToString("N"))).FullName;
            var files = new[] { CreatePng(folder, "wide.png", 600, 300), CreatePng(folder, "tall.png", 300, 600) };
            using (var kernel = new StandardKernel(new LantavoClientNinjectModule(false), new LantavoRichClientNinjectModule(setting)))
            {
                LantavoViewModelLocator.Kernel = kernel;
                try
                {
                    kernel.Get<ILantavoPreviewProvider>();
                    var print = LantavoViewModelLocator.ClientJobCreatorViewModelStatic;
                    var submit = LantavoViewModelLocator.RibbonGroupSubmitViewModelStatic;
                    var fileSetting = LantavoViewModelLocator.RibbonGroupFileSettingViewModelStatic;
                    var monitor = LantavoViewModelLocator.ClientJobMonitorViewModelStatic;
                    var rename = LantavoViewModelLocator.ClientFilesRenameCreatorViewModelStatic;
                    kernel.Get<ILantavoConnectionController>().LogOn();
                    Assert.True(SpinWait.SpinUntil(() => print.CurrentJobItem != null, TimeSpan.FromSeconds(90)), "The print tab has no job.");
                    var job = print.CurrentJobItem;

                    // The files the print tab's add command takes from its file picker; the tab's own print button, once the
                    // submit group's is enabled, submits the job. The job goes into the server's queue, not the local scan queue,
                    // and the job monitor lists it by its name.
                    Assert.True(print.JobItemsController.TriggerAddFilesToJobItemAsync(print.JobKey, print.JobType, print.JobItemsController.CreateFileInfosFromFilePaths(files)).Wait(TimeSpan.FromSeconds(60)));
                    Assert.True(SpinWait.SpinUntil(() => job.JobFiles.Count == 2 && submit.SubmitJobCommand.CanExecute(null), TimeSpan.FromSeconds(60)), "The print job is not submittable.");
                    print.SubmitJobCommand.Execute(null);
                    Func<LantavoJobItem, int, bool> queued = (queuedJob, fileCount) => kernel.Get<ILantavoCommunicationContext>().Execute(service => service.ServiceGetJobsInQueue(LantavoJobQueue.Queue),
                        "service.ServiceGetJobsInQueue(Queue)").Any(x => x.Id == queuedJob.Id && x.JobFileSubsets.Count == fileCount);
                    Assert.True(SpinWait.SpinUntil(() => queued(job, 2), TimeSpan.FromSeconds(30)), "The print job is not in the server's queue.");
                    Assert.True(SpinWait.SpinUntil(() => monitor.Jobs.Any(x => x.DisplayName == job.JobFiles.OrderBy(f => f.FileIndex).First().OriginalFileNameOnly), TimeSpan.FromSeconds(30)), "The monitor does not list the job.");

                    // The submitted job was removed, and the print tab starts its next job, which the ribbon's groups then hold:
                    // the submit group's print button stays disabled while the job is empty.
                    Assert.True(SpinWait.SpinUntil(() => print.CurrentJobItem != null && print.CurrentJobItem != job && print.AddFilesCommand.CanExecute(null), TimeSpan.FromSeconds(60)), "The print tab has no next job.");
                    var next = print.CurrentJobItem;
                    Assert.Same(next, submit.CurrentJobItem);
                    Assert.Same(next, fileSetting.CurrentJobItem);
                    Assert.False(submit.SubmitJobCommand.CanExecute(null));

                    // The next job, submitted the submit group's way (its validation window is WPF's, which Mono lacks), is queued
                    // with its file; exactly one next job follows, which the groups hold again.
                    var jobsAfterNext = new List<LantavoJobItem>();
                    print.PropertyChanged += (sender, e) => { if (e.PropertyName == "CurrentJobItem" && print.CurrentJobItem != null) jobsAfterNext.Add(print.CurrentJobItem); };
                    Assert.True(print.JobItemsController.TriggerAddFilesToJobItemAsync(print.JobKey, print.JobType, print.JobItemsController.CreateFileInfosFromFilePaths(files.Take(1))).Wait(TimeSpan.FromSeconds(60)));
                    Assert.True(SpinWait.SpinUntil(() => next.JobFiles.Count == 1 && submit.SubmitJobCommand.CanExecute(null), TimeSpan.FromSeconds(60)), "The next print job is not submittable.");
                    Assert.True(submit.JobItemsController.SubmitJobItem(submit.JobKey, LantavoSubmissionMode.PrintPreferActive, Guid.Empty));
                    Assert.True(queued(next, 1), "The next print job is not in the server's queue.");
                    Assert.True(SpinWait.SpinUntil(() => jobsAfterNext.Any(), TimeSpan.FromSeconds(60)), "The submission started no next job.");
                    Thread.Sleep(TimeSpan.FromSeconds(5));
                    Assert.Single(jobsAfterNext);
                    Assert.Same(jobsAfterNext.Single(), submit.CurrentJobItem);
                    Assert.Same(jobsAfterNext.Single(), fileSetting.CurrentJobItem);

                    // Rename: the folder the directory group's open button picks (its dialog is WinForms') is loaded into the
                    // rename tab's job, which the tab gets from the server's file renaming template; each file, selected in the
                    // tab's list, is renamed on disk by editing its name there.
                    rename.CurrentDirectory = folder;
                    Assert.True(SpinWait.SpinUntil(() => rename.CurrentJobItem?.JobFiles.Count == 2 && rename.CurrentJobItem.PreparationStatus == LantavoPreparationStatuses.AllReady
                                                         && rename.AddDirectoryCommand.CanExecute(null), TimeSpan.FromSeconds(60)), "The rename tab has not loaded the folder.");
                    Assert.Equal(new[] { "tall.png", "wide.png" }, rename.CurrentJobItem.JobFiles.Select(x => x.OriginalFileNameOnly).OrderBy(x => x));
                    foreach (var jobFile in rename.CurrentJobItem.JobFiles.ToList())
                    {
                        rename.SelectedItems.Clear();
                        rename.SelectedItems.Add(jobFile);
                        Assert.True(SpinWait.SpinUntil(() => rename.CurrentJobFile == jobFile, TimeSpan.FromSeconds(10)), "The rename tab has not selected the file.");
                        jobFile.OriginalFileName = Path.Combine(folder, "renamed-" + jobFile.OriginalFileNameOnly);
                    }
                    Assert.Equal(new[] { "renamed-tall.png", "renamed-wide.png" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(x => x));
                    kernel.Get<ILantavoConnectionController>().LogOff();
                }
                finally
                {
                    LantavoViewModelLocator.Kernel = null;
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void TheScanTabScansWithAPreviewAndTheCopyTabSubmitsItsScannedPage()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lantavo-scan-" + Guid.NewGuid().ToString("N"))).FullName;
            var setting = ScanControllerTests.WriteScannerInto(InstallPrinterAndLoadSetting("scan.dat"), folder);
            using (var kernel = new StandardKernel(new LantavoClientNinjectModule(false), new LantavoRichClientNinjectModule(setting)))
            {
                LantavoViewModelLocator.Kernel = kernel;
                try
                {
                    kernel.Get<ILantavoPreviewProvider>();
                    var ui = LantavoViewModelLocator.ImageProUiViewModelStatic;
                    var scan = LantavoViewModelLocator.ScanViewModelStatic;
                    var copy = LantavoViewModelLocator.CopyViewModelStatic;
                    var fileSetting = LantavoViewModelLocator.RibbonGroupFileSettingViewModelStatic;
                    kernel.Get<ILantavoConnectionController>().LogOn();
                    Assert.True(SpinWait.SpinUntil(() => kernel.Get<ILantavoGraphicsEngineController>().GraphicsEngineProvider != null, TimeSpan.FromSeconds(90)));

                    // The log-on gives the anonymous session the server allows: an authentication without a user.
                    var userAccounting = kernel.Get<LantavoUserAccountingController>();
                    Assert.True(SpinWait.SpinUntil(() => userAccounting.Authentication != null, TimeSpan.FromSeconds(60)), "The client has no anonymous session.");
                    Assert.Null(userAccounting.Authentication.User);

                    // The scan tab, chosen in the main window's tabs (auto start off, so that only its scan button scans): the
                    // scan runs through the local scan core with its preview shown meanwhile, the scanned page goes into the
                    // tab's job, which goes to the local scan queue and is stored in the file type the file settings group picks,
                    // in the folder of the shipped template (<TempFiles>, the temp folder).
                    scan.IsAutoStartActive = false;
                    copy.IsAutoStartActive = false;
                    ui.IsPrintTabVisible = false;
                    ui.IsScanTabVisible = true;
                    var previewWhileScanning = false;
                    scan.PropertyChanged += (sender, e) => previewWhileScanning |= e.PropertyName == "ImageSource" && scan.ScanInProgress;
                    Assert.True(SpinWait.SpinUntil(() => scan.DoScanCommand.CanExecute(null), TimeSpan.FromSeconds(90)), "The scan tab cannot scan.");
                    var scanJob = scan.CurrentJobItem;
                    var scans = Path.GetTempPath();
                    Array.ForEach(Directory.GetFiles(scans, "scan000.*"), File.Delete);
                    scan.DoScanCommand.Execute(null);
                    Assert.True(SpinWait.SpinUntil(() => scanJob.JobFiles.Count == 1 && !scan.ScanJobInProgress, TimeSpan.FromSeconds(90)), "The scan tab's job has no scanned page.");
                    Assert.True(previewWhileScanning);
                    Assert.True(SpinWait.SpinUntil(() => Directory.GetFiles(scans, "scan000.*").Any(), TimeSpan.FromSeconds(60)), "The scan is not stored.");

                    // The copy tab: a scanned page in two sets, submitted by the copy group's button into the server's queue.
                    ui.IsScanTabVisible = false;
                    ui.IsCopyTabVisible = true;
                    Assert.True(SpinWait.SpinUntil(() => copy.DoScanCommand.CanExecute(null), TimeSpan.FromSeconds(90)), "The copy tab cannot scan.");
                    var copyJob = copy.CurrentJobItem;
                    copyJob.SetCount = 2;
                    copy.DoScanCommand.Execute(null);
                    Assert.True(SpinWait.SpinUntil(() => copy.SubmitJobItemCommand.CanExecute(null), TimeSpan.FromSeconds(90)), "The copy job is not submittable.");
                    copy.SubmitJobItemCommand.Execute(null);
                    var context = kernel.Get<ILantavoCommunicationContext>();
                    LantavoJobItemSubset queued = null;
                    Assert.True(SpinWait.SpinUntil(() => (queued = context.Execute(service => service.ServiceGetJobsInQueue(LantavoJobQueue.Queue), "service.ServiceGetJobsInQueue(Queue)")
                        .FirstOrDefault(x => x.Id == copyJob.Id)) != null, TimeSpan.FromSeconds(60)), "The copy job is not in the server's queue.");
                    Assert.Equal("-", queued.JobOwner);
                    kernel.Get<ILantavoConnectionController>().LogOff();

                    // After the anonymous session's log-off, the server takes a new client.
                    using (var other = _fixture.CreateClient())
                    {
                        other.Connection.LogOn();
                        Assert.True(other.Connection.IsLoggedOn);
                    }
                }
                finally
                {
                    LantavoViewModelLocator.Kernel = null;
                    Directory.Delete(folder, true);
                    Array.ForEach(Directory.GetFiles(Path.GetTempPath(), "scan000.*"), File.Delete);
                }
            }
        }

        [Fact]
        public void ImportedPresetsGiveTheServerTheirStampsAndTheStampsImages()
        {
            var setting = InstallPrinterAndLoadSetting("presets.dat");
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lantavo-presets-" + Guid.NewGuid().ToString("N"))).FullName;
            using (var kernel = new StandardKernel(new LantavoClientNinjectModule(false), new LantavoRichClientNinjectModule(setting)))
            {
                try
                {
                    // The import without the font controller, which reads WPF's system fonts (Mono lacks them), right after the
                    // log-on, while the client downloads its graphics engine (the preview provider, as the program starts it).
                    kernel.Rebind<ILantavoListEntryController<LantavoFontEntry>>().ToMethod(c => null);
                    kernel.Get<ILantavoPreviewProvider>();
                    kernel.Get<ILantavoConnectionController>().LogOn();
                    var provider = kernel.Get<ILantavoImportExportPresetsProvider>();

                    // A presets file with two stamps and their images, as the export writes it; the main ribbon's import reads it.
                    var stamps = new LantavoEnabledListEntriesContainer(typeof(LantavoStampPreset));
                    var images = new LantavoListEntriesContainer(typeof(LantavoImageEntry)) { Resources = new List<LantavoBinaryEntryContainer>() };
                    foreach (var name in new[] { "top", "bottom" })
                    {
                        stamps.Add(new[] { new LantavoStampPreset { DisplayName = name + " stamp", TagType = LantavoTagType.Default, Setting = { ImagePath = name + ".png" } } });
                        images.Resources.Add(new LantavoBinaryEntryContainer(name + ".png", "STAMP_PRESET_RESOURCE_IMAGE", File.ReadAllBytes(CreatePng(folder, name + ".png", 40, 20))));
                    }
                    var presets = new LantavoEnabledListOfEnabledListEntriesContainer();
                    presets.Add(stamps);
                    var resources = new LantavoListOfListEntriesContainer();
                    resources.Add(images);
                    var file = Path.Combine(folder, "presets.xml");
                    provider.ApplyExportPresets(file, presets, resources);
                    Assert.True(provider.ImportPresets(file, setting.StampImagePath));

                    var context = kernel.Get<ILantavoCommunicationContext>();
                    Assert.True(SpinWait.SpinUntil(() => context.Execute(service => service.ServiceGetImagePresets(), "service.ServiceGetImagePresets()").Count() == 2, TimeSpan.FromSeconds(60)),
                        "The server has not stored the stamps' images.");
                    Assert.Equal(new[] { "bottom stamp", "top stamp" }, context.Execute(service => service.ServiceGetStampPresets(), "service.ServiceGetStampPresets()")
                        .Select(x => x.DisplayName).Where(x => x.EndsWith(" stamp")).OrderBy(x => x));
                    Assert.True(SpinWait.SpinUntil(() => kernel.Get<ILantavoGraphicsEngineController>().GraphicsEngineProvider != null, TimeSpan.FromSeconds(90)), "The client has no graphics engine.");
                    kernel.Get<ILantavoConnectionController>().LogOff();
                }
                finally
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void ThePrintServicesHandlerTurnsTwoFilesIntoOneJobInTheServersQueue()
        {
            var setting = InstallPrinterAndLoadSetting("handler.dat", true);
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lantavo-handler-" + Guid.NewGuid().ToString("N"))).FullName;
            var files = new[] { CreatePng(folder, "first.png", 600, 300), CreatePng(folder, "second.png", 300, 600) };
            using (var kernel = new StandardKernel(new LantavoClientNinjectModule(false), new LantavoRichClientNinjectModule(setting)))
            {
                try
                {
                    // A client with its host printer and its downloaded graphics engine, which detects the files after they are added.
                    kernel.Get<ILantavoConnectionController>().LogOn();
                    Assert.True(SpinWait.SpinUntil(() => kernel.Get<ILantavoGraphicsEngineController>().GraphicsEngineProvider != null
                                                         && kernel.Get<ILantavoTargetController>().HostPrinter != null, TimeSpan.FromSeconds(90)));
                    SignInUser(kernel, "Print service", "pr1nt");

                    var handler = new LantavoMultiFileJobHandlerForHostPrinter(kernel.Get<ILantavoTargetController>(), kernel.Get<ILantavoJobItemsController>(),
                        kernel.Get<ILantavoAuthenticationProvider>(), kernel.Get<ILantavoMediaInfoController>()) { JobName = "Two files", PrintModeTags = new List<int>() };
                    var handled = handler.HandleFilesAsync(files, LantavoJobTypes.Print);
                    Assert.True(handled.Wait(TimeSpan.FromSeconds(120)) && handled.Result, "The handler has not submitted the job.");
                    var queue = kernel.Get<ILantavoCommunicationContext>().Execute(service => service.ServiceGetJobsInQueue(LantavoJobQueue.Queue), "service.ServiceGetJobsInQueue(Queue)");
                    Assert.Contains(queue, x => x.DisplayName == "Two files" && x.JobFileSubsets.Count == 2);
                    kernel.Get<ILantavoConnectionController>().LogOff();
                }
                finally
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// Has another client install the printer of the server's default templates (as host printer, if asked), and loads the rich client's setting
        /// (from <paramref name="fileName"/>) as the program does, with the program's connection setting pointed at the running server.
        /// </summary>
        private LantavoImageProClientSetting InstallPrinterAndLoadSetting(string fileName, bool hostPrinter = false)
        {
            using (var installer = _fixture.CreateClient())
            {
                installer.Connection.LogOn();
                var printer = installer.Context.Execute(service => service.ServiceGetAvailablePrinterInfos(), "service.ServiceGetAvailablePrinterInfos()").Single().ToInstalledPrinter();
                printer.IsHostPrinter = hostPrinter;
                installer.Context.Execute(service => service.ServiceAddInstalledPrinter(printer), "service.ServiceAddInstalledPrinter(printer)");
            }
            var staticData = new LantavoClientSettingStaticData(LantavoClientTypes.RichClient, Environment.SpecialFolder.LocalApplicationData, "LantavoClientTests", fileName,
                false, null, connection =>
                {
                    new LantavoImageProClientSetting().GetExternalInitializationData().AdjustConnectionSetting(connection);
                    connection.ClientConnectionType = LantavoClientConnectionType.NetTcp;
                    connection.ServerHost = "localhost";
                    connection.ServerPort = 9888;
                });
            LantavoClientSetting.DetermineBasicData(new AppSettingsReader(), staticData);
            return LantavoClientSetting.CreateFromDefault<LantavoImageProClientSetting>(staticData);
        }

        /// <summary>
        /// Saves a user through the client's user accounting and signs it in.
        /// </summary>
        private static void SignInUser(IKernel kernel, string name, string password)
        {
            var userAccounting = kernel.Get<LantavoUserAccountingController>();
            Assert.True(SpinWait.SpinUntil(() => userAccounting.IsInitialized, TimeSpan.FromSeconds(60)));
            JobItemsControllerTests.SaveUser(userAccounting, name, password);
            Assert.NotNull(userAccounting.AuthenticateUser(new LantavoCredential { Identifier = name, Password = password }));
        }

        private static string CreatePng(string folder, string name, int width, int height)
        {
            var file = Path.Combine(folder, name);
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                bitmap.Save(file, ImageFormat.Png);
            }
            return file;
        }
    }
}
