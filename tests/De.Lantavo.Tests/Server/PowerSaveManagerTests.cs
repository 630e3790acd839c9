using System.Collections.Concurrent;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using De.Lantavo.Server;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The power save manager sends the sleep and wake functions to the host printer and follows the power state the
    /// printer reports, also of a host printer added while it runs.
    /// </summary>
    [Collection(DeviceServerCollection.Name)]
    public class PowerSaveManagerTests
    {
        [Fact]
        public void SleepAndWakeRequestsReachThePrinterAndItsReportedStateIsFollowed()
        {
            var hostPrinter = new LantavoInstalledPrinter { Id = 5, DisplayName = "Host", IsHostPrinter = true, IsAvailable = true };
            var functions = new ConcurrentQueue<LantavoOpenApiExecuteFunction>();
            var serverSetting = new LantavoServerSetting();
            var targetManager = MailboxServerContext.Answer<ILantavoTargetManager>(call =>
            {
                if (call.MethodName == "get_HostPrinter")
                    return hostPrinter;
                if (call.MethodName == nameof(ILantavoTargetManager.ExecuteHostPrinterAction))
                    functions.Enqueue((LantavoOpenApiExecuteFunction)call.InArgs[0]);
                return null;
            });
            var settingManager = MailboxServerContext.Answer<ILantavoSettingManager>(call => call.MethodName == "get_ServerSetting" ? serverSetting : null);
            var sessionManager = MailboxServerContext.Answer<ILantavoSessionManager>(call => call.MethodName == nameof(ILantavoSessionManager.GetClientsByType) ? new LantavoSessionInfo[0] : null);
            var manager = new LantavoPowerSaveManager(settingManager, MailboxServerContext.Answer<ILantavoCallbackManager>(call => null), targetManager,
                MailboxServerContext.Answer<ILantavoJobManager>(call => null), sessionManager);
            manager.Initialize();
            Assert.Equal(LantavoPrinterPowerState.Idle, manager.PrinterPowerState);

            manager.ChangePrinterPowerStateRequest(LantavoPrinterPowerState.Warm);

            Assert.Equal(new[] { LantavoOpenApiExecuteFunction.WarmSleep }, functions.ToArray());
            hostPrinter.PrinterStateInfo.State.Activities = LantavoPrinterActivities.PrintEngineAsleep;
            Assert.Equal(LantavoPrinterPowerState.Warm, manager.PrinterPowerState);

            // The client asks to wake the printer as "Normal".
            manager.ChangePrinterPowerStateRequest(LantavoPrinterPowerState.Normal);

            Assert.Equal(LantavoOpenApiExecuteFunction.CancelSleep, functions.Last());
            manager.Dispose();
        }

        [Fact]
        public void PowerStateFollowsAHostPrinterAddedWhileTheServerRuns()
        {
            using (var devices = new DeviceServerContext())
            {
                var sessionManager = MailboxServerContext.Answer<ILantavoSessionManager>(call => call.MethodName == nameof(ILantavoSessionManager.GetClientsByType) ? new LantavoSessionInfo[0] : null);
                var manager = new LantavoPowerSaveManager(devices.SettingManager, MailboxServerContext.Answer<ILantavoCallbackManager>(call => null), devices.TargetManager,
                    MailboxServerContext.Answer<ILantavoJobManager>(call => null), sessionManager);
                manager.Initialize();
                Assert.Equal(LantavoPrinterPowerState.Unknown, manager.PrinterPowerState);
                var printer = devices.TargetManager.AvailablePrinterInfos.Single().ToInstalledPrinter();
                printer.IsHostPrinter = true;

                devices.TargetManager.AddTarget(printer);

                Assert.Equal(LantavoPrinterPowerState.Idle, manager.PrinterPowerState);
                manager.Dispose();
            }
        }
    }
}
