using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.RichClient;
using De.Lantavo.Printer;
using Ninject;
using Xunit;

namespace De.Lantavo.Tests.Client
{
    /// <summary>
    /// The WPF client's kernel, built as the program's start builds it, logged on to the running server with a printer of
    /// the printer model installed: the ICC profile the server sends through its file interaction callback arrives, and a
    /// reset of the power save timer reaches the print service of the host printer.
    /// </summary>
    [Collection(RunningServerCollection.Name)]
    public class ClientKernelServerTests : IClassFixture<ClientServerFixture>
    {
        private readonly ClientServerFixture _fixture;

        public ClientKernelServerTests(ClientServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void TheIccProfileOfAPrintModeArrivesThroughTheFileInteractionCallback()
        {
            using (var kernel = CreateKernel())
            {
                var context = kernel.Get<ILantavoCommunicationContext>();
                kernel.Get<ILantavoConnectionController>().LogOn();
                var printerId = InstallPrinter(context, false);

                var icc = kernel.Get<ILantavoClientMediaIccManager>().GetIccProfile(printerId,
                    new LantavoMediaIdentifier { MediaGroupId = Server.DeviceServerContext.MediaGroupId, MediaId = Server.DeviceServerContext.MediumId, ColorantType = LantavoColorantTypes.Color },
                    new LantavoPrintModeIdentifier { PrintModeId = 1, PrintModeVersionId = 1 });

                Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StaticPrinter", "StandInPrinter", "Resources", "paper.icc")), File.ReadAllBytes(icc));
            }
        }

        [Fact]
        public void AResetOfThePowerSaveTimerAsksThePrintServiceToWakeTheHostPrinter()
        {
            var functions = new ConcurrentQueue<LantavoOpenApiExecuteFunction>();
            var printServiceCallback = new LantavoStandardServiceCallback();
            printServiceCallback.InitializeServiceCallbackHandlers(null, null, null, new HostPrinterFunctions(functions), null, null, null, null, null, null, null, null);
            var printService = new DuplexChannelFactory<ILantavoService>(new InstanceContext(printServiceCallback), new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://localhost:9888/LantavoServiceTcp/1.0.0.0"));
            try
            {
                using (var kernel = CreateKernel())
                {
                    var context = kernel.Get<ILantavoCommunicationContext>();
                    var powerSave = kernel.Get<LantavoPowerSaveController>();
                    kernel.Get<ILantavoConnectionController>().LogOn();
                    var printerId = InstallPrinter(context, true);
                    // The print service that hosts the host printer logs on and reports its print engine asleep.
                    var printServiceChannel = printService.CreateChannel();
                    printServiceChannel.ServiceLogOn(Guid.NewGuid(), LantavoClientTypes.PrinterHosting);
                    var state = Server.EngineJobManagerTests.PrinterState(LantavoPrinterErrors.None);
                    state.PrinterSpecific = context.Execute(service => service.ServiceGetAvailablePrinterInfos(), "service.ServiceGetAvailablePrinterInfos()").Single().PrinterStateInfo.PrinterSpecific;
                    state.State.Activities |= LantavoPrinterActivities.PrintEngineAsleep;
                    printServiceChannel.ServiceUpdatePrinterStateInfo(state, printerId);
                    Assert.True(SpinWait.SpinUntil(() => powerSave.PrinterPowerState == LantavoPrinterPowerState.PowerSaveMode, TimeSpan.FromSeconds(30)));

                    powerSave.PowerSaveTimerReset();

                    Assert.True(SpinWait.SpinUntil(() => functions.Contains(LantavoOpenApiExecuteFunction.CancelSleep), TimeSpan.FromSeconds(30)));
                }
            }
            finally
            {
                printService.Abort();
            }
        }

        [Fact]
        public void TheClientLogsOffWhenTheServerShutsDownForAConfirmedUpdateInstall()
        {
            using (var kernel = CreateKernel())
            {
                var connection = kernel.Get<ILantavoConnectionController>();
                var shutdownPending = false;
                connection.ServerShutdownPending += (sender, e) => shutdownPending = true;
                connection.LogOn();
                var id = Guid.NewGuid();
                Server.ServiceCallbackRecorder.WithClient((updateClient, recorder) =>
                {
                    Server.ServiceCallbackRecorder.WithClient((service, _) => service.ServiceConfirmUpdateInstall(id, true));

                    Assert.NotNull(recorder.WaitFor(nameof(ILantavoServiceCallback.ServiceCallbackTriggerUpdate), x => (Guid)x[0] == id));
                    // The notice is taken at once; the log-off ends when the channel is closed (under Mono after its close timeout).
                    Assert.True(SpinWait.SpinUntil(() => shutdownPending, TimeSpan.FromSeconds(10)));
                    Assert.True(SpinWait.SpinUntil(() => !connection.IsLoggedOn, TimeSpan.FromSeconds(90)));
                }, LantavoClientTypes.UpdateClient);
            }
        }

        /// <summary>
        /// The kernel as the client's start builds it (<c>App.Application_Startup</c>), with the client setting's connection
        /// going to the local server over net.tcp.
        /// </summary>
        private IKernel CreateKernel()
        {
            var staticData = new LantavoImageProClientSetting().GetExternalInitializationData();
            LantavoClientSetting.DetermineBasicData(new AppSettingsReader(), staticData);
            var setting = LantavoClientSetting.CreateFromDefault<LantavoImageProClientSetting>(staticData);
            var connection = (LantavoClientConnectionSetting)setting.ActiveConnectionSetting;
            connection.ClientConnectionType = LantavoClientConnectionType.NetTcp;
            connection.ServerHost = "localhost";
            var kernel = new StandardKernel(new LantavoClientNinjectModule(true), new LantavoRichClientNinjectModule(setting));
            kernel.Get<ILantavoPreviewProvider>();
            return kernel;
        }

        /// <summary>
        /// Installs a printer of the model in the server's static printer folder.
        /// </summary>
        private static long InstallPrinter(ILantavoCommunicationContext context, bool isHostPrinter)
        {
            var printer = context.Execute(service => service.ServiceGetAvailablePrinterInfos(), "service.ServiceGetAvailablePrinterInfos()").Single().ToInstalledPrinter();
            printer.IsHostPrinter = isHostPrinter;
            return context.Execute(service => service.ServiceAddInstalledPrinter(printer), "service.ServiceAddInstalledPrinter(printer)");
        }

        /// <summary>
        /// The print service's handler of the host printer functions the server sends.
        /// </summary>
        private sealed class HostPrinterFunctions : ILantavoServiceCallbackPrintServicePrinter
        {
            private readonly ConcurrentQueue<LantavoOpenApiExecuteFunction> _functions;

            public HostPrinterFunctions(ConcurrentQueue<LantavoOpenApiExecuteFunction> functions)
            {
                _functions = functions;
            }

            public void OnServiceExecuteHostPrinterFunction(LantavoHostPrinterFunctionEventArgs e)
            {
                _functions.Enqueue(e.RequestedFunction);
            }

            public void OnServiceAddPrinter(LantavoPrinterChangedEventArgs e)
            {
            }

            public void OnServiceDeletePrinter(LantavoPrinterDeletedEventArgs e)
            {
            }

            public void OnServiceUpdatePrinter(LantavoPrinterChangedEventArgs e)
            {
            }

            public void OnServiceExecuteHostPrinterResetCounter(LantavoHostPrinterResetCounterEventArgs e)
            {
            }
        }
    }
}
