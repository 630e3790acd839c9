using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Server;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// An update package goes to the update client for verification, its status back to the client that sent it,
    /// and a refused install deletes the package.
    /// </summary>
    public class SoftwareUpdateManagerTests
    {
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
    }
}
