using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Server;
using De.Lantavo.Server.Logic;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// Previews of job files made by the server's preview manager through the graphics engine and offered to the client.
    /// </summary>
    [Collection(AccountingDatabaseCollection.Name)]
    public class JobPreviewTests
    {
        [Fact]
        public void PreviewOfAPooledFileIsMadeAndOfferedToTheClient()
        {
            using (var context = new JobServerContext())
            using (var graphicsCore = new LantavoGraphicsCoreCommandManager())
            {
                graphicsCore.Initialize(1, false, context.DataDirectory, context.DataDirectory, false, 0, false);
                context.ServerSetting.PreviewDirectory = Path.Combine(context.DataDirectory, "Preview");
                Directory.CreateDirectory(context.ServerSetting.PreviewDirectory);

                // A pooled file of 400 x 200 pixels at 100 dpi: left half red, right half blue.
                var poolFile = Path.Combine(context.ServerSetting.FilePoolDirectory, "drawing.png");
                using (var bitmap = new Bitmap(400, 200, PixelFormat.Format24bppRgb))
                {
                    bitmap.SetResolution(100, 100);
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.FillRectangle(Brushes.Red, 0, 0, 200, 200);
                        graphics.FillRectangle(Brushes.Blue, 200, 0, 200, 200);
                    }
                    bitmap.Save(poolFile, ImageFormat.Png);
                }
                var fileDetail = new LantavoFileDetail { HashCode = "drawing", OriginalFileName = "drawing.png", FilePoolFileName = poolFile, FileType = LantavoFileType.PixelBasedFile, ImageDataFormat = LantavoImageDataFormat.Png };
                fileDetail.PageDetails.Add(new LantavoRasterPageDetail { PageIndex = 0, Size = new LantavoMillimeterSize(101.6, 50.8), Resolution = new LantavoResolution(100) });
                context.JobManager.StoreFileDetail(fileDetail);

                var fileDetailManager = new LantavoFileDetailManager(graphicsCore, context.JobManager, context.CallbackManager, context.SettingManager);
                var fileTransferManager = new LantavoFileTransferManager(context.CallbackManager, context.JobManager, context.SettingManager, new LantavoFileSystemFactory());
                var previewManager = new LantavoPreviewManager(graphicsCore, fileDetailManager, fileTransferManager, context.JobManager, context.SettingManager, context.StampPresetManager);
                previewManager.Initialize();

                var customId = Guid.NewGuid();
                Assert.True(previewManager.RequestCustomPreviewTransfer(context.Session.ClientId, customId, "drawing", 0, new LantavoPixelSize(100, 50)));
                Assert.False(previewManager.RequestCustomPreviewTransfer(context.Session.ClientId, customId, "unknown", 0, new LantavoPixelSize(100, 50)));

                // The client is offered the preview file.
                var offer = context.WaitForCallback("ServiceCallbackInitiateFileInteraction", x => (Guid?)x[1] == customId);
                Assert.Equal(LantavoInteractionCategory.GffPreviewDownloadFromServer, (LantavoInteractionCategory)offer[2]);
                using (var preview = new Bitmap(Path.Combine(context.ServerSetting.PreviewDirectory, "drawing_0_100x50.png")))
                {
                    Assert.Equal(100, preview.Width);
                    Assert.Equal(50, preview.Height);
                    Assert.Equal(Color.Red.ToArgb(), preview.GetPixel(10, 25).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), preview.GetPixel(90, 25).ToArgb());
                }

                previewManager.Dispose();
                fileDetailManager.Dispose();
                fileTransferManager.Dispose();
            }
        }
    }
}
