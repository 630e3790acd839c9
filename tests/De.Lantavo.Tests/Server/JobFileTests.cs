using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Server;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// Files added to a job: once a file is in the pool, the server's file detail manager detects its size through the
    /// graphics engine, stores the detail and sends the client the job file with its pages.
    /// </summary>
    [Collection(AccountingDatabaseCollection.Name)]
    public class JobFileTests
    {
        [Fact]
        public void SizeOfAnUploadedFileIsDetectedAndItsJobFileSentToTheClient()
        {
            using (var context = new JobServerContext())
            using (var graphicsCore = new LantavoGraphicsCoreCommandManager())
            {
                graphicsCore.Initialize(1, false, context.DataDirectory, context.DataDirectory, false, 0, false);
                var templateId = context.TemplateManager.CreateTemplate(context.TemplateManager.GetDefaultTemplate(LantavoJobTypes.JobScan).JobItem, 0, "Print", "-1", false);

                // The uploaded file in the pool: 600 x 300 pixels.
                var poolFile = Path.Combine(context.ServerSetting.FilePoolDirectory, "upload.png");
                using (var bitmap = new Bitmap(600, 300, PixelFormat.Format24bppRgb))
                {
                    bitmap.SetResolution(150, 150);
                    bitmap.Save(poolFile, ImageFormat.Png);
                }

                var fileDetailManager = new LantavoFileDetailManager(graphicsCore, context.JobManager, context.CallbackManager, context.SettingManager);
                var interactionId = Guid.NewGuid();
                var card = new LantavoFileInteractionCard(context.Session.ClientId, interactionId, Guid.NewGuid(), LantavoInteractionCategory.FileAdd, new LantavoFileInfo(poolFile, "upload"), false, templateId);
                fileDetailManager.DownloadComplete(card, poolFile, true);

                var finished = context.WaitForCallback("ServiceCallbackHandleFileDetailFinished", x => (Guid)x[0] == interactionId);
                var jobFile = (LantavoJobFile)finished[2];
                var page = (LantavoRasterPageDetail)jobFile.FileDetail.PageDetails.Single();
                Assert.Equal(600 / page.Resolution.HorizontalDpi * 25.4, page.Size.Width, 1);
                Assert.Equal(300 / page.Resolution.VerticalDpi * 25.4, page.Size.Height, 1);
                Assert.Single(jobFile.JobPages);

                // The detail is stored under the file's fingerprint.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => context.JobManager.RetrieveFileDetailByFingerprint("upload") != null, TimeSpan.FromSeconds(60)));
                Assert.Equal(page.Size.Width, context.JobManager.RetrieveFileDetailByFingerprint("upload").PageDetails.Single().Size.Width, 1);
                fileDetailManager.Dispose();
            }
        }
    }
}
