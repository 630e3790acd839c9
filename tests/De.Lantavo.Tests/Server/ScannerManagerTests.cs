using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using De.DalnoVel;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using De.Lantavo.Server;
using De.Lantavo.Server.Logic;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The scanners offered are those of the static scanner folder that the host printer supports.
    /// </summary>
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
    }
}
