using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.RichClient;
using De.Lantavo.GraphicsEngine;
using Ninject;
using Xunit;

namespace De.Lantavo.Tests.Engine
{
    /// <summary>
    /// The client's local graphics engine, taken from the rich client's bindings: a picked file is detected and previewed
    /// through the helper process.
    /// </summary>
    [Collection(nameof(ClientGraphicsEngineProviderTests))]
    public class ClientGraphicsEngineProviderTests
    {
        [Fact]
        public void APickedFileIsDetectedAndPreviewedByTheLocalGraphicsEngine()
        {
            var staticData = new LantavoClientSettingStaticData(LantavoClientTypes.RichClient, Environment.SpecialFolder.LocalApplicationData, "LantavoClientTests", "engine.dat", false, null, null);
            var folder = Path.Combine(Path.GetTempPath(), "LantavoClientEngine", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The client's folders, as the program's start reads them; the setting itself is a new one (its creation from
            // defaults asks for a ClickOnce deployment, which Mono does not have).
            LantavoClientSetting.DetermineBasicData(new AppSettingsReader(), staticData);
            using (var kernel = new StandardKernel(new LantavoRichClientNinjectModule(new LantavoImageProClientSetting())))
            {
                var provider = kernel.Get<ILantavoGraphicsEngineProvider>();
                try
                {
                    provider.Initialize();
                    Assert.True(provider.Initialized);

                    string png = Path.Combine(folder, "picked.png");
                    using (var bitmap = new Bitmap(400, 200, PixelFormat.Format24bppRgb))
                    {
                        bitmap.SetResolution(100, 100);
                        using (var graphics = Graphics.FromImage(bitmap))
                        {
                            graphics.FillRectangle(Brushes.Red, 0, 0, 200, 200);
                            graphics.FillRectangle(Brushes.Blue, 200, 0, 200, 200);
                        }
                        bitmap.Save(png, ImageFormat.Png);
                    }
                    var fileInfo = kernel.Get<ILantavoFileSystemFactory>().CreateFileInfo(png);
                    Assert.True(provider.CanDoDetectionInClient(fileInfo));

                    LantavoFileDetail fileDetail = null;
                    var detected = new ManualResetEventSlim();
                    var interactionId = Guid.NewGuid();
                    provider.FileDetailsDone += (s, e) =>
                    {
                        if (e.InteractionId == interactionId)
                        {
                            fileDetail = e.FileDetail;
                            detected.Set();
                        }
                    };
                    provider.CalculateFileDetails(interactionId, null, fileInfo, false, true);
                    Assert.True(detected.Wait(TimeSpan.FromMinutes(1)), "The file was not detected.");

                    var page = Assert.IsType<LantavoRasterPageDetail>(Assert.Single(fileDetail.PageDetails));
                    Assert.Equal(400, page.SizePixel.Width);
                    Assert.Equal(400 / page.Resolution.HorizontalDpi * 25.4, page.Size.Width, 1);
                    Assert.Equal(200 / page.Resolution.VerticalDpi * 25.4, page.Size.Height, 1);
                    Assert.Equal(png, fileDetail.OriginalFileName);

                    string previewPath = Path.Combine(folder, "preview.png");
                    bool? previewed = null;
                    var done = new ManualResetEventSlim();
                    provider.CreatePreview(Guid.NewGuid(), fileDetail, 0, previewPath, LantavoStandardPreviewSize.Small, success =>
                    {
                        previewed = success;
                        done.Set();
                    });
                    Assert.True(done.Wait(TimeSpan.FromMinutes(1)), "The preview was not made.");

                    Assert.True(previewed);
                    using (var preview = new Bitmap(previewPath))
                    {
                        Assert.Equal(128, preview.Width);
                        Assert.Equal(Color.Red.ToArgb(), preview.GetPixel(10, preview.Height / 2).ToArgb());
                        Assert.Equal(Color.Blue.ToArgb(), preview.GetPixel(118, preview.Height / 2).ToArgb());
                    }
                }
                finally
                {
                    provider.StopGraphicsEngine();
                    BelriVoFactory.GraphicsEngineFolder = null;
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
