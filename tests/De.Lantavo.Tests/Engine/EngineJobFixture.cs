using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using De.Lantavo.GraphicsEngine;
using Xunit;

namespace De.Lantavo.Tests.Engine
{
    /// <summary>
    /// One graphics engine helper process for the engine job tests, started through the command manager; test files
    /// in a folder of their own.
    /// </summary>
    public sealed class EngineJobFixture : IDisposable
    {
        private readonly ConcurrentDictionary<object, LantavoExecutingCommandEventArgs> _finished = new ConcurrentDictionary<object, LantavoExecutingCommandEventArgs>();
        private readonly ConcurrentDictionary<object, bool> _succeeded = new ConcurrentDictionary<object, bool>();

        public EngineJobFixture()
        {
            this.Folder = Path.Combine(Path.GetTempPath(), "LantavoEngineTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Folder);
            this.Manager = new LantavoGraphicsCoreCommandManager();
            this.Manager.ExecutingCommandFinished += (s, e) => this.Done(e, true);
            this.Manager.ExecutingCommandError += (s, e) => this.Done(e, false);
            this.Manager.Initialize(1, false, this.Folder, this.Folder, false, 0, false);
        }

        public LantavoGraphicsCoreCommandManager Manager { get; }

        public string Folder { get; }

        /// <summary>
        /// A PNG (a TIFF for a name ending ".tif") of the given pixel size and resolution: left half red, right half blue.
        /// </summary>
        public string CreatePng(string name, int width, int height, float dpi)
        {
            string path = Path.Combine(this.Folder, name);
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                bitmap.SetResolution(dpi, dpi);
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.FillRectangle(Brushes.Red, 0, 0, width / 2, height);
                    graphics.FillRectangle(Brushes.Blue, width / 2, 0, width - width / 2, height);
                }
                bitmap.Save(path, name.EndsWith(".tif", StringComparison.Ordinal) ? ImageFormat.Tiff : ImageFormat.Png);
            }
            return path;
        }

        /// <summary>
        /// Queues the command and waits until the engine has run it; true when it succeeded.
        /// </summary>
        public bool Run(LantavoGffCommandParameter parameter, out LantavoExecutingCommandEventArgs result)
        {
            this.Manager.AddCommandFromParameter(parameter);
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (!this._finished.TryGetValue(parameter.Tag, out result))
            {
                Assert.True(DateTime.UtcNow < deadline, "The engine did not finish " + parameter.Tag);
                System.Threading.Thread.Sleep(50);
            }
            return this._succeeded[parameter.Tag];
        }

        private void Done(LantavoExecutingCommandEventArgs e, bool success)
        {
            this._succeeded[e.CommandParameter.Tag] = success;
            this._finished[e.CommandParameter.Tag] = e;
        }

        public void Dispose()
        {
            this.Manager.Dispose();
            try
            {
                Directory.Delete(this.Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
