using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Server;
using De.Lantavo.Tests.Client;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The server starts the way its program starts it (host manager for the online server type, Create, Shutdown),
    /// with its settings file naming a temporary data folder, and a duplex client logs on and off through the service; it
    /// starts again with the host printer a client installed from its printer model.
    /// </summary>
    [Collection(RunningServerCollection.Name)]
    public class ServerStartTests
    {
        private const string Address = "net.tcp://localhost:9888/LantavoServiceTcp/1.0.0.0";

        private static readonly NetTcpBinding Binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue };

        [Fact]
        public void ClientLogsOnGetsTheVersionClaimAndLogsOff()
        {
            var dataDirectory = Path.Combine(Path.GetTempPath(), "lantavo-server-" + Guid.NewGuid().ToString("N"));
            var server = StartServer(dataDirectory);
            try
            {
                var printService = new DuplexChannelFactory<ILantavoService>(new InstanceContext(new LantavoStandardServiceCallback()), Binding, new EndpointAddress(Address));
                var client = new DuplexChannelFactory<ILantavoService>(new InstanceContext(new LantavoStandardServiceCallback()), Binding, new EndpointAddress(Address));
                try
                {
                    var printServiceChannel = printService.CreateChannel();
                    var clientChannel = client.CreateChannel();
                    var printServiceId = Guid.NewGuid();

                    var claims = printServiceChannel.ServiceLogOn(printServiceId, LantavoClientTypes.PrinterHosting).ToList();
                    var versionClaim = claims.Single(x => x.ClaimType == LantavoClaim.VersionClaimType);
                    Assert.Equal(typeof(LantavoServiceHostManager).Assembly.GetName().Version, new Version((string)versionClaim.Resource));
                    Assert.NotEmpty(printServiceChannel.ServiceGetStatus());

                    clientChannel.ServiceLogOn(Guid.NewGuid(), LantavoClientTypes.RichClient);
                    Assert.Contains(clientChannel.ServiceGetPrintServiceInfos(), x => x.ClientId == printServiceId);

                    // Log-off ends the print service's session: the server closes its side and the client lets its
                    // channel go; the server then drops the session.
                    printServiceChannel.ServiceLogOff();
                    ((ICommunicationObject)printServiceChannel).Abort();
                    var stopwatch = Stopwatch.StartNew();
                    while (clientChannel.ServiceGetPrintServiceInfos().Any(x => x.ClientId == printServiceId) && stopwatch.Elapsed < TimeSpan.FromSeconds(60))
                    {
                        Thread.Sleep(100);
                    }
                    Assert.DoesNotContain(clientChannel.ServiceGetPrintServiceInfos(), x => x.ClientId == printServiceId);

                    clientChannel.ServiceLogOff();
                }
                finally
                {
                    printService.Abort();
                    client.Abort();
                }
            }
            finally
            {
                // The server's domain stays loaded: under Mono a domain unloaded after it ran the server's shared
                // generic code breaks that code for the next domain that runs it (the offline server's).
                server.Shutdown();
                Directory.Delete(dataDirectory, true);
            }
        }

        [Fact]
        public void ServerStartsAgainWithTheHostPrinterInstalledFromItsPrinterModel()
        {
            var dataDirectory = Path.Combine(Path.GetTempPath(), "lantavo-server-" + Guid.NewGuid().ToString("N"));
            long printerId = 0;
            var server = StartServer(dataDirectory);
            try
            {
                ServiceCallbackRecorder.WithClient((service, recorder) =>
                {
                    var printer = service.ServiceGetAvailablePrinterInfos().Single().ToInstalledPrinter();
                    printer.IsHostPrinter = true;
                    printerId = service.ServiceAddInstalledPrinter(printer);
                });
            }
            finally
            {
                server.Shutdown();
            }

            server = StartServer(dataDirectory);
            try
            {
                ServiceCallbackRecorder.WithClient((service, recorder) => Assert.Contains(service.ServiceGetInstalledPrinters(), x => x.Id == printerId && x.IsHostPrinter));
            }
            finally
            {
                server.Shutdown();
                Directory.Delete(dataDirectory, true);
            }
        }

        [Fact]
        public void AClientNoticesItsServersEndAndLogsOnAgainWhenTheServerStartsAgain()
        {
            var dataDirectory = Path.Combine(Path.GetTempPath(), "lantavo-server-" + Guid.NewGuid().ToString("N"));
            var server = StartServer(dataDirectory);
            var client = new ClientServerFixture.ClientLibrary(dataDirectory);
            try
            {
                client.Connection.LogOn();
                Assert.True(client.Connection.IsLoggedOn);

                // Under Mono the client's channel stayed open after its server had gone: no disconnected status, no reconnect.
                server.Shutdown();
                Assert.True(SpinWait.SpinUntil(() => !client.Connection.IsLoggedOn, TimeSpan.FromSeconds(5)), "The client did not notice its server's end.");
                Assert.Equal("ServerStatus_Disconnected_Format", client.Connection.ServerStatusTextTuple.Item1);

                // The automatic reconnect (this client has no offline server to switch to) logs on to the server started again.
                server = StartServer(dataDirectory);
                Assert.True(SpinWait.SpinUntil(() => client.Connection.IsLoggedOn, TimeSpan.FromSeconds(30)), "The client did not log on again.");
                Assert.NotEmpty(client.Context.ExecuteNoCatch(service => service.ServiceGetStatus()));
                client.Connection.LogOff();
            }
            finally
            {
                client.Dispose();
                server.Shutdown();
                Directory.Delete(dataDirectory, true);
            }
        }

        /// <summary>
        /// Starts the server in an application domain of its own, with its settings file naming the data folder "Data"
        /// of <paramref name="dataDirectory"/>.
        /// </summary>
        private static ClientServerFixture.ServerRunner StartServer(string dataDirectory)
        {
            RunningServerCollection.WaitForFreePort();
            Directory.CreateDirectory(dataDirectory);
            var configurationFile = Path.Combine(dataDirectory, "server.config");
            File.WriteAllText(configurationFile,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"ServerDataDirectory\" value=\"" + Path.Combine(dataDirectory, "Data") + "\" />" +
                "<add key=\"UseTransportSecurity\" value=\"False\" />" +
                "</appSettings></configuration>");
            var serverDomain = AppDomain.CreateDomain("LantavoServer", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configurationFile });
            var server = (ClientServerFixture.ServerRunner)serverDomain.CreateInstanceAndUnwrap(typeof(ClientServerFixture.ServerRunner).Assembly.FullName, typeof(ClientServerFixture.ServerRunner).FullName);
            server.Start();
            return server;
        }
    }
}
