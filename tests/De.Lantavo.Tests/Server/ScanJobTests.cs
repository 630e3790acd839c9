using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.IO;
using System.Threading;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.RichClient;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Server;
using De.Lantavo.Server.Logic;
using De.Lantavo.Scanner;
using De.Lantavo.ScanService;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// Scan jobs through the graphics engine from their callers: the local scan core scans, the server's scan job
    /// manager post-processes scanned job files into their mailbox.
    /// </summary>
    [Collection(AccountingDatabaseCollection.Name)]
    public class ScanJobTests
    {
        [Fact]
        public void LocalScanCoreScansTheRequestedSizeIntoItsFile()
        {
            var folder = Path.Combine(Path.GetTempPath(), "lantavo-scan-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (var graphicsCore = new LantavoGraphicsCoreCommandManager())
            using (var scanCore = new LantavoScanCoreLocal(graphicsCore, new GraphicsEngineController()))
            {
                graphicsCore.Initialize(1, false, folder, folder, false, 0, false);
                var scanner = new LantavoScannerInfo { ScannerIndex = 1, MaximumSize = new LantavoSizeTuple { X = 914, Y = 10000 }, Resolution = new LantavoScannerResolution() };
                scanner.Resolution.Resolutions.Add(new LantavoScannerResolutionTuple(100, 100));
                scanner.Resolution.Resolutions.Add(new LantavoScannerResolutionTuple(200, 200));
                Assert.True(scanCore.SetActiveScanner(scanner));
                Assert.True(SpinWait.SpinUntil(() => scanCore.RetrieveScannerStatus()?.HardwareStatus == LantavoScannerHardwareStatus.Ready, TimeSpan.FromSeconds(60)));

                // A fixed size of 2 x 1 inch, enlarged twice to 100 dpi: the scanner scans with 200 dpi.
                Assert.True(scanCore.SetScanRequest(new LantavoScanRequest
                {
                    OutputResolution = 100, ScalingFactor = 2, ColorMode = LantavoColorMode.Color, ScanSize = new LantavoMillimeterSize(50.8, 25.4),
                    Margins = new LantavoMillimeterBorder(0)
                }));
                Assert.True(SpinWait.SpinUntil(() => scanCore.RetrieveState() == LantavoScanState.Finished && scanCore.RetrieveScanResult().ScanSuccessful, TimeSpan.FromSeconds(60)),
                    scanCore.RetrieveState().ToString());

                var info = scanCore.RetrievePreviewInfo();
                Assert.Equal(400u, info.SamplesPerRow);
                Assert.Equal(200u, info.RowsPerImage);
                Assert.Equal(200, info.DpiX);
                var result = scanCore.RetrieveScanResult();
                Assert.True(File.Exists(result.FullFileName));
                Assert.True(result.FileSize > 0);
                File.Delete(result.FullFileName);
            }
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }

        [Fact]
        public void ScanJobManagerWritesTheScannedFileIntoItsMailbox()
        {
            using (var context = new JobServerContext())
            using (var mailboxContext = new MailboxServerContext())
            using (var mailboxManager = new MidaNorManager(mailboxContext.SessionManager, mailboxContext.SettingManager, mailboxContext.FileTransferManager, mailboxContext.CallbackManager))
            using (var graphicsCore = new LantavoGraphicsCoreCommandManager())
            {
                graphicsCore.Initialize(1, false, context.DataDirectory, context.DataDirectory, false, 0, false);
                mailboxManager.Initialize();
                var mailbox = mailboxManager.Presets.Single(x => x.DisplayName == "Scans");
                context.ServerSetting.JobManagerPollingInterval = 500;
                var templateId = context.TemplateManager.CreateTemplate(context.TemplateManager.GetDefaultTemplate(LantavoJobTypes.JobScan).JobItem, 0, "Scan", "-1", false);

                // The scanned file in the pool: 200 x 100 pixels at 100 dpi, left half red, right half blue.
                var poolFile = Path.Combine(context.ServerSetting.FilePoolDirectory, "scan.png");
                using (var bitmap = new Bitmap(200, 100, PixelFormat.Format24bppRgb))
                {
                    bitmap.SetResolution(100, 100);
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.FillRectangle(Brushes.Red, 0, 0, 100, 100);
                        graphics.FillRectangle(Brushes.Blue, 100, 0, 100, 100);
                    }
                    bitmap.Save(poolFile, ImageFormat.Png);
                }
                var fileDetail = new LantavoFileDetail { HashCode = "scan", OriginalFileName = "scan.png", FilePoolFileName = poolFile, FileType = LantavoFileType.PixelBasedFile, ImageDataFormat = LantavoImageDataFormat.Png };
                fileDetail.PageDetails.Add(new LantavoRasterPageDetail { PageIndex = 0, Size = new LantavoMillimeterSize(50.8, 25.4), Resolution = new LantavoResolution(100) });
                context.JobManager.StoreFileDetail(fileDetail);

                // A copy whose scan is also filed (made from the scan template, as this server has no printer for a copy
                // template): its file waits for the processing into the mailbox.
                var customId = Guid.NewGuid();
                context.JobManager.ConstructNewJobItem(customId, new LantavoTemplateRequestOption { JobType = LantavoJobTypes.JobScan, RequestedTemplateType = LantavoTemplateType.Specific, TemplateId = templateId });
                var jobItem = (LantavoJobItem)context.WaitForCallback("ServiceCallbackHandleJobItemResult", x => (Guid)x[1] == customId)[2];
                var jobFile = context.JobManager.ConstructNewJobFile(context.JobManager.RetrieveFileDetailByFingerprint("scan"), "scan.png", templateId);
                jobItem.JobType = LantavoJobTypes.JobCopy;
                jobItem.JobFiles.Add(jobFile);
                foreach (var jobPage in jobFile.JobPages)
                {
                    jobItem.JobPages.Add(jobPage);
                }
                jobFile.ScanSetting.FileMailboxId = mailbox.Id;
                jobFile.ScanSetting.FileDestinationFolder = string.Empty;
                jobFile.ScanSetting.FileName = "drawing";
                jobFile.ScanSetting.ColorMode = LantavoColorMode.Color;
                jobFile.ScanSetting.OutputResolution = 100;
                jobFile.ScanSetting.ScanStatus = LantavoProcessingStatuses.Waiting;

                using (var scanJobManager = new LantavoScanJobManager(graphicsCore, context.JobManager, context.StampPresetManager, mailboxManager, new LantavoLicenseManager(context.SettingManager),
                    context.SettingManager, context.TargetManager, MailboxServerContext.Answer<ILantavoUserAccountingProvider>(call => null)))
                {
                    scanJobManager.Initialize();
                    context.JobManager.StoreSubmittedJobItem(jobItem, LantavoSubmissionMode.PrintPreferActive, new LantavoSessionAuthenticationInfo(null));

                    // The queue shows the file done once its output is in the mailbox; the stored job says so too.
                    Assert.True(SpinWait.SpinUntil(() => context.JobManager.RetrievePendingJobs().FirstOrDefault(x => x.Id == jobItem.Id)?.JobFileSubsets.Single().ScanStatus == LantavoProcessingStatuses.ScanDone,
                        TimeSpan.FromSeconds(60)));
                    Assert.Equal(LantavoProcessingStatuses.ScanDone, context.JobManager.GetJobItem(jobItem.Id).JobFiles.Single().ScanSetting.ScanStatus);
                }

                var output = Directory.GetFiles(mailboxContext.ServerSetting.MailboxDirectory, "drawing.tif", SearchOption.AllDirectories).Single();
                using (var scan = new Bitmap(output))
                {
                    Assert.Equal(200, scan.Width);
                    Assert.Equal(Color.Red.ToArgb(), scan.GetPixel(50, 50).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), scan.GetPixel(150, 50).ToArgb());
                }
            }
        }

        /// <summary>
        /// The client's graphics engine controller as the scan core sees it: the engine runs already.
        /// </summary>
        private sealed class GraphicsEngineController : ILantavoGraphicsEngineController
        {
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

            public ILantavoGraphicsEngineProvider GraphicsEngineProvider => null;

            public bool IsInitialized => true;

            public void RequestGraphicsEngineDownload()
            {
            }

            public string GetServerGraphicsEngineVersion() => string.Empty;

            public bool StartGraphicsEngineProvider() => true;

            public Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic) => null;

            public bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath) => false;
        }
    }
}
