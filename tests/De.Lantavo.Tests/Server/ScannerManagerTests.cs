using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using De.DalnoVel;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using De.Lantavo.Server;
using De.Lantavo.Server.Logic;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The scanners offered are those of the static scanner folder that the host printer supports, as its model or its
    /// print service tells.
    /// </summary>
    [Collection(DeviceServerCollection.Name)]
    public class ScannerManagerTests
    {
        [Fact]
        public void OnlyScannersTheHostPrinterSupportsAreOffered()
        {
            var directory = Path.Combine(Path.GetTempPath(), "lantavo-scanners-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                foreach (var index in new[] { 1, 2 })
                {
                    using (var stream = File.Create(Path.Combine(directory, "scanner" + index + ".xml")))
                    {
                        new XmlSerializer(typeof(LantavoScannerInfo)).Serialize(stream, new LantavoScannerInfo { ScannerIndex = index });
                    }
                }

                var hostPrinter = new LantavoInstalledPrinter { IsHostPrinter = true };
                hostPrinter.PrinterStateInfo.PrinterSpecific = new LantavoPrinterSpecific
                {
                    PrinterStatePrinterSpecificOpenApi = new LantavoPrinterStatePrinterSpecificOpenApi { SupportedScannerIds = new Collection<long> { 2 } }
                };
                var serverSetting = new LantavoServerSetting { StaticScannerDirectory = directory };
                var settingManager = MailboxServerContext.Answer<ILantavoSettingManager>(call => call.MethodName == "get_ServerSetting" ? serverSetting : null);
                var targetManager = MailboxServerContext.Answer<ILantavoTargetManager>(call => call.MethodName == "get_HostPrinter" ? hostPrinter : null);
                using (var manager = new LantavoScannerManager(settingManager, targetManager, new LantavoScannerListManager()))
                {
                    manager.Initialize();

                    Assert.Equal(new[] { 2 }, manager.AvailableScanners.Select(x => x.ScannerIndex).ToArray());
                }
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void ScannerListFollowsTheHostPrinterAndTheScannersItsPrintServiceReports()
        {
            using (var devices = new DeviceServerContext())
            {
                devices.ServerSetting.StaticScannerDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StaticScanner");
                using (var manager = new LantavoScannerManager(devices.SettingManager, devices.TargetManager, new LantavoScannerListManager()))
                {
                    manager.Initialize();
                    Assert.Empty(manager.AvailableScanners);
                    var printer = devices.TargetManager.AvailablePrinterInfos.Single().ToInstalledPrinter();
                    printer.IsHostPrinter = true;

                    var printerId = devices.TargetManager.AddTarget(printer);

                    Assert.Equal(new[] { 1 }, manager.AvailableScanners.Select(x => x.ScannerIndex).ToArray());

                    // Its print service reports that it supports no scanner.
                    var state = EngineJobManagerTests.PrinterState(LantavoPrinterErrors.None);
                    state.PrinterSpecific = printer.PrinterStateInfo.DeepClone().PrinterSpecific;
                    state.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.SupportedScannerIds.Clear();
                    devices.TargetManager.UpdatePrinterStateInfo(state, printerId, LantavoClientTypes.PrinterHosting);

                    Assert.Empty(manager.AvailableScanners);
                }
            }
        }
    }
}
