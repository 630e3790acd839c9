using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.RichClient;
using De.Lantavo.Client.RichClient.ViewModels;
using De.Lantavo.GraphicsEngine;
using Ninject;
using Xunit;

namespace De.Lantavo.Tests.Client
{
    /// <summary>
    /// The scan tab of the WPF client, taken from the rich client's bindings: its scan controller drives the client's
    /// local scan core with the active scanner of the scanner controller; the rows the scan core sends meanwhile are the
    /// preview the scan view model shows.
    /// </summary>
    [Collection(nameof(Engine.ClientGraphicsEngineProviderTests))]
    public class ScanControllerTests
    {
        [Fact]
        public void TheScanViewModelsControllerScansWithTheActiveScannerThroughTheLocalScanCore()
        {
            var staticData = new LantavoClientSettingStaticData(LantavoClientTypes.RichClient, Environment.SpecialFolder.LocalApplicationData, "LantavoClientTests", "scan.dat", false, null, null);
            var folder = Path.Combine(Path.GetTempPath(), "LantavoClientScan", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            LantavoClientSetting.DetermineBasicData(new AppSettingsReader(), staticData);

            var clientSetting = WriteScannerInto(new LantavoImageProClientSetting(), folder);

            using (var kernel = new StandardKernel(new LantavoRichClientNinjectModule(clientSetting)))
            {
                // As the program's start does: the view models take the shared ones from the locator.
                LantavoViewModelLocator.Kernel = kernel;
                var provider = kernel.Get<ILantavoGraphicsEngineProvider>();
                try
                {
                    provider.Initialize();
                    var viewModel = kernel.Get<LantavoScanViewModel>();

                    // The scanner's state reaches the view model through its scan controller.
                    // (The controller reports the hardware status before the connection status.)
                    Assert.True(SpinWait.SpinUntil(() => viewModel.ScannerHardwareStatus == LantavoScannerHardwareStatus.Ready
                        && viewModel.ScannerConnectionStatus == ConnectionStatus.Connected, TimeSpan.FromMinutes(1)), viewModel.ScannerHardwareStatus + " " + viewModel.ScannerConnectionStatus);
                    Assert.Equal("Scanner", viewModel.ScannerInformation.DisplayName);

                    // The scan the view model starts for its template's scan setting: 2 x 1 inch at 100 dpi.
                    var scanSetting = new LantavoScanSetting { OutputResolution = 100, ColorMode = LantavoColorMode.Color, ScanSize = new LantavoMillimeterSize(50.8, 25.4) };
                    var scanController = kernel.Get<ILantavoScanController>();
                    var previewWhileScanning = false;
                    var previewManager = (System.ComponentModel.INotifyPropertyChanged)kernel.Get(typeof(LantavoDotNetScanManager).GetInterfaces().Single(x => x.Name.StartsWith("ILantavoScanPreviewManager")));
                    previewManager.PropertyChanged += (sender, e) =>
                        previewWhileScanning |= e.PropertyName == "ImageSource" && scanController.ScanInProgress;
                    var scanResult = scanController.StartScanAsync(scanSetting, false, LantavoDocumentFormatType.None, LantavoScanSpeed.Normal, 1.0);
                    Assert.True(scanResult.Wait(TimeSpan.FromMinutes(1)), "The scan did not finish.");

                    Assert.True(scanResult.Result.ScanSuccessful);
                    Assert.True(File.Exists(scanResult.Result.FullFileName));
                    Assert.Equal(new FileInfo(scanResult.Result.FullFileName).Length, scanResult.Result.FileSize);
                    Assert.False(viewModel.ScanInProgress);
                    Assert.True(previewWhileScanning);
                    Assert.True(SpinWait.SpinUntil(() => typeof(LantavoScanViewModel).GetProperty("ImageSource").GetValue(viewModel) != null, TimeSpan.FromSeconds(10)));
                    File.Delete(scanResult.Result.FullFileName);
                }
                finally
                {
                    provider.StopGraphicsEngine();
                    BelriVoFactory.GraphicsEngineFolder = null;
                    LantavoViewModelLocator.Kernel = null;
                }
            }
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Writes the scanner the client finds in its static scanner <paramref name="folder"/> and makes it the active one of <paramref name="setting"/>.
        /// </summary>
        internal static LantavoImageProClientSetting WriteScannerInto(LantavoImageProClientSetting setting, string folder)
        {
            var scanner = new LantavoScannerInfo { ScannerIndex = 1, MaximumSize = new LantavoSizeTuple { X = 914, Y = 10000 }, Resolution = new LantavoScannerResolution(),
                ScannerSpeedSlow = new LantavoAvailableProperty() };
            scanner.ScannerDescription.DisplayName = "Scanner";
            scanner.Resolution.Resolutions.Add(new LantavoScannerResolutionTuple(200, 200));
            using (var stream = File.Create(Path.Combine(folder, "scanner.xml")))
            {
                new XmlSerializer(typeof(LantavoScannerInfo)).Serialize(stream, scanner);
            }
            setting.StaticScannerDirectory = folder;
            setting.ActiveScannerId = 1;
            return setting;
        }
    }
}
