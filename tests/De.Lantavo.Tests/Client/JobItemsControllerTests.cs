using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.RichClient;
using De.Lantavo.Printer;
using De.Lantavo.Tests.Server;
using Xunit;

namespace De.Lantavo.Tests.Client
{
    /// <summary>
    /// The client library's user accounting and job items controllers against the running server: a user saved through
    /// the library logs on; a print job is constructed from the server's template, a file is uploaded into it and
    /// detected, and the job submitted for the user waits in the server's queue.
    /// </summary>
    [Collection(RunningServerCollection.Name)]
    public class JobItemsControllerTests : IClassFixture<ClientServerFixture>
    {
        private readonly ClientServerFixture _fixture;

        public JobItemsControllerTests(ClientServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void UserSavedThroughTheLibraryLogsOnWithItsPasswordOnly()
        {
            using (var client = _fixture.CreateClient())
            {
                client.Connection.LogOn();
                var settingController = new LantavoSettingController(client.Context, client.Changes, client.Connection);
                var masterSecret = new LantavoMasterSecretClientController(client.Context, client.Changes, client.Connection, client.Providers);
                var userAccounting = new LantavoUserAccountingController(client.Context, client.Changes, client.Connection, settingController, masterSecret, client.Providers);
                Assert.True(SpinWait.SpinUntil(() => masterSecret.IsInitialized && userAccounting.IsInitialized, TimeSpan.FromSeconds(60)));

                SaveUser(userAccounting, "Plan reader", "r3ad");

                Assert.Null(userAccounting.AuthenticateUser(new LantavoCredential { Identifier = "Plan reader", Password = "wrong" }));
                var authentication = userAccounting.AuthenticateUser(new LantavoCredential { Identifier = "Plan reader", Password = "r3ad" });
                Assert.Equal("Plan reader", authentication.User.DisplayName);
                Assert.NotEqual(Guid.Empty, authentication.AuthenticationToken);
                Assert.Same(authentication, userAccounting.Authentication);
            }
        }

        [Fact]
        public void ConstructedJobWithAnUploadedFileIsSubmittedIntoTheServersQueue()
        {
            var file = Path.Combine(Path.GetTempPath(), "lantavo-jobitems-" + Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = new Bitmap(600, 300, PixelFormat.Format24bppRgb))
            {
                bitmap.Save(file, ImageFormat.Png);
            }

            // Another client installs the host printer from the server's printer model (its change is not told to the client below).
            long printerId;
            LantavoInstalledPrinter printer;
            using (var installer = _fixture.CreateClient())
            {
                installer.Connection.LogOn();
                printer = installer.Context.Execute(service => service.ServiceGetAvailablePrinterInfos(), "service.ServiceGetAvailablePrinterInfos()").Single().ToInstalledPrinter();
                printer.IsHostPrinter = true;
                printerId = installer.Context.Execute(service => service.ServiceAddInstalledPrinter(printer), "service.ServiceAddInstalledPrinter(printer)");
            }

            // Its print service logs on, hosts it and reports its state: a roll of its medium loaded, its scanner supported.
            var printService = new ServiceCallbackRecorder();
            var printServiceChannel = new DuplexChannelFactory<ILantavoService>(new InstanceContext(printService.CreateServiceCallback()),
                new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue }, new EndpointAddress("net.tcp://localhost:9888/LantavoServiceTcp/1.0.0.0")).CreateChannel();
            printServiceChannel.ServiceLogOn(Guid.NewGuid(), LantavoClientTypes.PrinterHosting);
            Assert.NotNull(printService.WaitFor(nameof(ILantavoServiceCallbackPrintServicePrinter.OnServiceAddPrinter), x => true));
            var state = EngineJobManagerTests.PrinterState(LantavoPrinterErrors.None);
            state.PrinterSpecific = printer.PrinterStateInfo.PrinterSpecific;
            printServiceChannel.ServiceUpdatePrinterStateInfo(state, printerId);
            Assert.Contains(printServiceChannel.ServiceGetAvailableScanners(), x => x.ScannerIndex == 1);

            using (var client = _fixture.CreateClient())
            {
                client.Connection.LogOn();

                // The controllers as the client's bindings join them.
                var fileSystemFactory = new LantavoFileSystemFactory();
                var settingController = new LantavoSettingController(client.Context, client.Changes, client.Connection);
                var targetController = new LantavoTargetController(client.Context, client.Changes, client.Connection, client.Providers);
                var masterSecret = new LantavoMasterSecretClientController(client.Context, client.Changes, client.Connection, client.Providers);
                var userAccounting = new LantavoUserAccountingController(client.Context, client.Changes, client.Connection, settingController, masterSecret, client.Providers);
                var scanAccounting = new LantavoScanAccountingManager(userAccounting, new LantavoClientSettingController<LantavoImageProClientSetting>(new LantavoImageProClientSetting(), null));
                var controller = new LantavoJobItemsController(client.Context, client.Changes, client.Connection, settingController, targetController,
                    new LantavoFileTransferController(client.Context, fileSystemFactory), userAccounting,
                    new LantavoMediaInfoController(client.Context, client.Changes, client.Connection, targetController), fileSystemFactory,
                    null, null, scanAccounting, false, LantavoAccountingStorageKey.JobType, client.Providers);
                Assert.True(SpinWait.SpinUntil(() => settingController.IsInitialized && masterSecret.IsInitialized && userAccounting.IsInitialized && controller.IsInitialized,
                                               TimeSpan.FromSeconds(60)));

                // The server answers the request with a job built from its default print template.
                var jobKey = Guid.NewGuid();
                var constructed = controller.ConstructNewJobItemAsync(jobKey, LantavoJobTypes.Print);
                Assert.True(constructed.Wait(TimeSpan.FromSeconds(90)));
                Assert.NotNull(constructed.Result);
                Assert.Same(constructed.Result, controller.GetJobItemOrNullByKey(jobKey));

                // The file is uploaded; the server detects its size and sends back the job file with its page.
                var added = controller.TriggerAddFilesToJobItemAsync(jobKey, LantavoJobTypes.Print, controller.CreateFileInfosFromFilePaths(new[] { file }));
                Assert.True(added.Wait(TimeSpan.FromSeconds(60)));
                var jobItem = controller.GetJobItemOrNullByKey(jobKey);
                Assert.True(SpinWait.SpinUntil(() => jobItem.JobFiles.Count == 1 && jobItem.JobPages.Count == 1 && jobItem.PreparationStatus == LantavoPreparationStatuses.AllReady,
                                               TimeSpan.FromSeconds(60)));
                Assert.Equal(600 / 96.0 * 25.4, jobItem.JobPages.Single().PageDetail.Size.Width, 1);

                // The job is submitted for a user that logged on.
                SaveUser(userAccounting, "Printer user", "pr1nt");
                var authentication = userAccounting.AuthenticateUser(new LantavoCredential { Identifier = "Printer user", Password = "pr1nt" });
                Assert.True(controller.SubmitJobItem(jobKey, LantavoSubmissionMode.Print, authentication.AuthenticationToken));
                Assert.Null(controller.GetJobItemOrNullByKey(jobKey));
                var queue = client.Context.Execute(service => service.ServiceGetJobsInQueue(LantavoJobQueue.Queue), "service.ServiceGetJobsInQueue(Queue)").ToList();
                Assert.Contains(queue, x => x.Id == jobItem.Id && x.JobFileSubsets.Count == 1);
            }

            ((ICommunicationObject)printServiceChannel).Abort();

            File.Delete(file);
        }

        private static void SaveUser(LantavoUserAccountingController userAccounting, string name, string password)
        {
            var administrator = userAccounting.AvailableRoles.Single(x => x.DisplayName == "Administrator");
            userAccounting.SaveOrDeleteUsers(new[] { new LantavoUser { DisplayName = name, Password = password, Roles = { administrator } } }, null, false);
        }
    }
}
