using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Tests.Client;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// Files a client adds to a job of the running server, driven over the service: the tiles and the standard preview
    /// of a file reach the client, and the detail the client detects itself is taken.
    /// </summary>
    [Collection(RunningServerCollection.Name)]
    public class JobFileServiceTests : IClassFixture<ClientServerFixture>
    {
        private readonly ClientServerFixture _fixture;

        public JobFileServiceTests(ClientServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void TilesOfAnAddedFileAreMadeAndEachOfferedToTheClient()
        {
            // 400 x 200 pixels: left half red, right half blue.
            var file = Path.Combine(_fixture.DataDirectory, "halves.png");
            using (var bitmap = new Bitmap(400, 200, PixelFormat.Format24bppRgb))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.FillRectangle(Brushes.Red, 0, 0, 200, 200);
                    graphics.FillRectangle(Brushes.Blue, 200, 0, 200, 200);
                }
                bitmap.Save(file, ImageFormat.Png);
            }

            ServiceCallbackRecorder.WithClient((service, recorder) =>
            {
                var jobFile = recorder.AddFile(service, file);

                // Asked twice: the second time the tile files are there and are offered as they are.
                for (var round = 0; round < 2; round++)
                {
                    var customId = Guid.NewGuid();
                    var tiles = new[] { new LantavoGffPreviewTile(new LantavoPixelRectangle(0, 0, 200, 200), 1, "left.png", "png"), new LantavoGffPreviewTile(new LantavoPixelRectangle(200, 0, 200, 200), 1, "right.png", "png") };
                    Assert.True(service.ServiceRequestTilePreviewTransfer(customId, jobFile.HashCode, 0, tiles, new LantavoPixelSizeWithScaling { TargetSize = new LantavoPixelSize(400, 200) },
                        new LantavoTilePreviewFilterContainer()));

                    foreach (var tile in new[] { Tuple.Create("left.png", Color.Red), Tuple.Create("right.png", Color.Blue) })
                    {
                        var offer = recorder.WaitFor("ServiceCallbackInitiateFileInteraction", x => (Guid?)x[1] == customId && ((LantavoFileInfoBasic)x[3]).FullPath.EndsWith(tile.Item1));
                        Assert.Equal(LantavoInteractionCategory.GffPreviewDownloadFromServer, (LantavoInteractionCategory)offer[2]);
                        using (var bitmap = new Bitmap(((LantavoFileInfoBasic)offer[3]).FullPath))
                        {
                            Assert.Equal(tile.Item2.ToArgb(), bitmap.GetPixel(100, 100).ToArgb());
                        }
                    }
                }
            });
        }

        [Fact]
        public void StandardPreviewOfAnAddedPdfArrivesAsStream()
        {
            var file = Path.Combine(_fixture.DataDirectory, "plan.pdf");
            File.WriteAllText(file, "%PDF-1.4\n1 0 obj << /Type /Page /MediaBox [0 0 842 595] >> endobj\ntrailer << >>\n%%EOF\n");
            ServiceCallbackRecorder.WithClient((service, recorder) =>
            {
                var jobFile = recorder.AddFile(service, file);
                var customId = Guid.NewGuid();

                Assert.True(service.ServiceRequestStandardPreviewStream(customId, jobFile.HashCode, 0, LantavoStandardPreviewSize.Small));

                Assert.NotNull(recorder.WaitFor("ServiceCallbackInitiateFileInteraction", x => (Guid?)x[1] == customId));
                using (var preview = new Bitmap(new MemoryStream(service.ServiceGetPreviewStream(jobFile.HashCode, 0, LantavoStandardPreviewSize.Small))))
                {
                    Assert.True(preview.Width > preview.Height);
                }
            });
        }

        [Fact]
        public void DetailThatTheClientDetectsIsTakenAndItsJobFileSentBack()
        {
            var file = Path.Combine(_fixture.DataDirectory, "upload.png");
            using (var bitmap = new Bitmap(600, 300, PixelFormat.Format24bppRgb))
            {
                bitmap.Save(file, ImageFormat.Png);
            }

            ServiceCallbackRecorder.WithClient((service, recorder) =>
            {
                var jobFile = recorder.AddFile(service, file);
                var templateId = (Guid)recorder.WaitFor("ServiceCallbackHandleJobItemResult", x => true)[3];
                var interactionId = Guid.NewGuid();
                service.ServiceInitiateFileInteraction(interactionId, null, LantavoInteractionCategory.AddFileInExtendedFileSizeDetectionInClient,
                    LantavoFileInfoBasic.CreateFrom(new LantavoFileInfo(file, jobFile.HashCode)), new LantavoFileDetectionOption(templateId, false));

                // The server asks the client for the extended detection of the file at its path; the client reports what it found.
                var request = recorder.WaitFor("ServiceCallbackRequestFileDetailDetection", x => (Guid)x[0] == interactionId);
                Assert.Equal(file, ((LantavoFileInfoBasic)request[2]).FullPath);
                Assert.True((bool)request[3]);
                service.ServiceClientFileDetailInit(interactionId, null, jobFile.FileDetail);
                service.ServiceClientPageDetailDone(interactionId, null, jobFile.FileDetail.PageDetails.Single(), 0);
                service.ServiceClientFileDetailDone(interactionId, null, jobFile.FileDetail);

                var finished = (LantavoJobFile)recorder.WaitFor("ServiceCallbackHandleFileDetailFinished", x => (Guid)x[0] == interactionId)[2];
                Assert.Equal(jobFile.HashCode, finished.FileDetail.HashCode);
                Assert.Single(finished.JobPages);
            });
        }
    }
}
