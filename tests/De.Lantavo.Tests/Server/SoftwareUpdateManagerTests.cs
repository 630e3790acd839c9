using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Server;
using De.Lantavo.Tests.Client;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// An update package goes to the update client for verification, its status back to the client that sent it,
    /// and a refused install deletes the package; a confirmed install on the running server reaches the update client
    /// though a client went away without logging off.
    /// </summary>
    [Collection(RunningServerCollection.Name)]
    public class SoftwareUpdateManagerTests : IClassFixture<ClientServerFixture>
    {
        private readonly ClientServerFixture _fixture;

        public SoftwareUpdateManagerTests(ClientServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void PackageIsVerifiedByTheUpdateClientAndDeletedWhenTheInstallIsRefused()
        {
            var updateClientId = Guid.NewGuid();
            var senderId = Guid.NewGuid();
            var calls = new ConcurrentQueue<Tuple<Guid, string>>();
            var callback = MailboxServerContext.Answer<ILantavoServiceCallback>(call =>
            {
                calls.Enqueue(Tuple.Create(Guid.Empty, call.MethodName));
                return null;
            });
            var callbackManager = MailboxServerContext.Answer<ILantavoCallbackManager>(call =>
            {
                if (call.MethodName == nameof(ILantavoCallbackManager.GetClientIds))
                    return (LantavoClientTypes)call.InArgs[0] == LantavoClientTypes.UpdateClient ? new[] { updateClientId } : new Guid[0];
                if (call.MethodName == "Execute")
                {
                    ((Action<ILantavoServiceCallback>)call.InArgs[1])(callback);
                    calls.Enqueue(Tuple.Create((Guid)call.InArgs[0], "Execute"));
                }
                return null;
            });
            var serverSetting = new LantavoServerSetting();
            var settingManager = MailboxServerContext.Answer<ILantavoSettingManager>(call => call.MethodName == "get_ServerSetting" ? serverSetting : null);
            var manager = (ILantavoSoftwareUpdateManager)Activator.CreateInstance(
                typeof(ILantavoSoftwareUpdateManager).Assembly.GetType("De.Lantavo.Server.LantavoSoftwareUpdateManager"),
                callbackManager, MailboxServerContext.Answer<ILantavoSessionManager>(call => null), settingManager);
            manager.Initialize();
            var package = Path.GetTempFileName();
            var id = Guid.NewGuid();

            manager.ReceivedUpdateForVerification(id, senderId, package);

            Assert.True(SpinWait.SpinUntil(() => calls.Any(x => x.Item1 == updateClientId), 60000));
            Assert.Contains(calls, x => x.Item2 == nameof(ILantavoServiceCallback.ServiceCallbackVerifyUpdate));
            manager.UpdateVerified(id, new LantavoUpdatePackageStatus(true, null, null, null));
            Assert.Contains(calls, x => x.Item1 == senderId);
            Assert.Contains(calls, x => x.Item2 == nameof(ILantavoServiceCallback.ServiceCallbackNotifyUpdatePackageStatus));

            manager.ConfirmUpdateInstall(id, false);

            Assert.False(File.Exists(package));
        }

        [Fact]
        public void ConfirmedInstallInformsTheClientsAndTriggersTheUpdateClientThoughAClientWentAway()
        {
            using (var gone = _fixture.CreateClient())
            {
                gone.Connection.LogOn();
            }

            var id = Guid.NewGuid();
            ServiceCallbackRecorder.WithClient((updateClient, recorder) =>
            {
                ServiceCallbackRecorder.WithClient((service, _) => service.ServiceConfirmUpdateInstall(id, true));

                Assert.NotNull(recorder.WaitFor(nameof(ILantavoServiceCallback.ServiceCallbackInformAboutServerShutdown), x => (LantavoShutdownReason)x[0] == LantavoShutdownReason.ProductUpdate));
                Assert.NotNull(recorder.WaitFor(nameof(ILantavoServiceCallback.ServiceCallbackTriggerUpdate), x => (Guid)x[0] == id));
            }, LantavoClientTypes.UpdateClient);
        }
    }
}
