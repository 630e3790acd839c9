using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.RichClient;
using De.Lantavo.GraphicsEngine;
using Ninject;
using Xunit;

namespace De.Lantavo.Tests.Client
{
    /// <summary>
    /// The client library connects to the running server over net.tcp and logs on.
    /// </summary>
    [Collection(RunningServerCollection.Name)]
    public class ClientConnectionTests : IClassFixture<ClientServerFixture>
    {
        private readonly ClientServerFixture _fixture;

        public ClientConnectionTests(ClientServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void LogsOnOverNetTcpAndTheServerClaimsTheClientVersion()
        {
            using (var client = _fixture.CreateClient())
            {
                Assert.Equal(LantavoClientConnectionType.NetTcp, client.Setting.ActiveConnectionSetting.ClientConnectionType);

                var claims = client.Connection.LogOn()?.ToList();

                Assert.True(client.Connection.IsLoggedOn);
                var versionClaim = claims.Single(x => x.ClaimType == LantavoClaim.VersionClaimType);
                Assert.Equal(client.Connection.ProgramVersion.ToString(), (string)versionClaim.Resource);
                Assert.Equal("net.tcp", client.Context.CommunicationChannel.RemoteAddress.Uri.Scheme);

                // Under Mono the channel's close waited out its timeout (60 s) and left the channel unclosed.
                var watch = Stopwatch.StartNew();
                client.Connection.LogOff();
                Assert.False(client.Connection.IsLoggedOn);
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "The log-off took " + watch.Elapsed);
                Assert.Equal(CommunicationState.Closed, client.Context.CommunicationChannel.State);
            }
        }

        [Fact]
        public void AClientGoneWithoutALogOffLogsOnAgainWithItsSetting()
        {
            using (var client = _fixture.CreateClient())
            {
                client.Connection.LogOn();
                Assert.True(client.Connection.IsLoggedOn);

                // The client goes without a log-off, as a killed client does: its channel is dropped. Under Mono the server
                // kept that session and refused every later log-on under the client's id ("already logged in").
                client.Connection.Dispose();
                client.Context.Dispose();
                var context = new LantavoCommunicationContext(client.Providers, null);
                using (var connection = new LantavoConnectionController<ClientServerFixture.TestClientSetting>(context, client.SettingController, null, new LantavoChangesManager(context)))
                {
                    Assert.True(SpinWait.SpinUntil(() => connection.LogOn() != null && connection.IsLoggedOn, TimeSpan.FromSeconds(30)), "The client's new log-on was refused.");
                    connection.LogOff();
                    context.Dispose();
                }
            }
        }

        [Fact]
        public void ANewClientLogsOnWhileElevenClientsHoldTheirSessions()
        {
            // Mono's dispatcher took no eleventh session by default: the new client waited until another closed.
            var clients = Enumerable.Range(0, 12).Select(x => _fixture.CreateClient()).ToList();
            try
            {
                foreach (var client in clients)
                {
                    Assert.True(Task.Run(() => client.Connection.LogOn()).Wait(TimeSpan.FromSeconds(90)), "The server took no new client.");
                    Assert.True(SpinWait.SpinUntil(() => client.Connection.IsLoggedOn, TimeSpan.FromSeconds(60)));
                }
            }
            finally
            {
                clients.ForEach(x => x.Dispose());
            }
        }

        [Fact]
        public void TheClientsDefaultSettingLogsOnOverNetTcp()
        {
            // A new client setting, as the program's start creates it: its default connection is online/offline automatic.
            var setting = LantavoClientSetting.CreateFromDefault<LantavoImageProClientSetting>(new LantavoImageProClientSetting().GetExternalInitializationData());
            Assert.Equal(LantavoClientConnectionType.OnlineOfflineAuto, setting.ActiveConnectionSetting.ClientConnectionType);
            using (var kernel = new StandardKernel(new LantavoClientNinjectModule(false), new LantavoRichClientNinjectModule(setting)))
            {
                var connection = kernel.Get<ILantavoConnectionController>();

                connection.BeginLogOn();

                Assert.True(SpinWait.SpinUntil(() => connection.IsLoggedOn, TimeSpan.FromSeconds(60)));
                Assert.Equal("net.tcp", kernel.Get<ILantavoCommunicationContext>().CommunicationChannel.RemoteAddress.Uri.Scheme);
            }
        }

        [Fact]
        public void AtLogOnTheGraphicsEngineIsErasedAndDownloadedInTheClientsDataFolder()
        {
            LantavoClientSetting.DetermineBasicData(new AppSettingsReader(), new LantavoClientSettingStaticData(LantavoClientTypes.RichClient, Environment.SpecialFolder.LocalApplicationData,
                "LantavoClientTests", "client.dat", false, null, null));
            var setting = LantavoClientSetting.CreateFromDefault<LantavoImageProClientSetting>(new LantavoImageProClientSetting().GetExternalInitializationData());
            var engineFolder = Path.Combine(LantavoClientSetting.DataDirectoryPath, "GraphicsEngine");
            var oldEngineFile = Path.Combine(engineFolder, "OldEngine.dll");
            Directory.CreateDirectory(engineFolder);
            File.WriteAllText(oldEngineFile, "old engine");
            using (var kernel = new StandardKernel(new LantavoClientNinjectModule(false), new LantavoRichClientNinjectModule(setting)))
            {
                kernel.Get<ILantavoGraphicsEngineController>();
                // Checked before the log-on, which erases the engine folder: the test's own binaries lie in the program's folder.
                Assert.Equal(engineFolder, BelriVoFactory.GraphicsEngineFolder);
                try
                {
                    kernel.Get<ILantavoConnectionController>().BeginLogOn();

                    // The old engine is erased and the server's requested: its package is unpacked into the engine folder, which
                    // the engine starts from.
                    Assert.True(SpinWait.SpinUntil(() => !File.Exists(oldEngineFile), TimeSpan.FromSeconds(60)));
                    Assert.True(SpinWait.SpinUntil(() => kernel.Get<ILantavoGraphicsEngineController>().GraphicsEngineProvider != null, TimeSpan.FromSeconds(90)));
                    Assert.True(File.Exists(Path.Combine(engineFolder, "GraphicsEngineFiles.xml")));
                    Assert.Equal(engineFolder, BelriVoFactory.GraphicsEngineFolder);
                }
                finally
                {
                    kernel.Get<ILantavoGraphicsEngineProvider>().StopGraphicsEngine();
                    BelriVoFactory.GraphicsEngineFolder = null;
                }
            }
        }
    }
}
