using System.Collections.Generic;
using System.Linq;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using Xunit;

namespace De.Lantavo.Tests.Engine
{
    /// <summary>
    /// Each graphics engine job from the command manager through the helper process and back.
    /// </summary>
    public class EngineJobTests : IClassFixture<EngineJobFixture>
    {
        private readonly EngineJobFixture _engine;

        public EngineJobTests(EngineJobFixture engine)
        {
            this._engine = engine;
        }

        [Fact]
        public void SizeDetectionReportsThePageSizeOfARasterFile()
        {
            string png = this._engine.CreatePng("size.png", 600, 300, 300);
            var pages = new List<LantavoPageDetail>();
            LantavoFileDetail finished = null;
            var parameter = new LantavoGffCommandParameterSizeDetect(LantavoGffCommandPriority.Normal, png, false, true, "size detect", null,
                (s, e) => finished = e.FileDetail, (s, e) => pages.Add(e.PageDetail));

            LantavoExecutingCommandEventArgs result;
            Assert.True(this._engine.Run(parameter, out result));

            var page = Assert.IsType<LantavoRasterPageDetail>(pages.Single());
            Assert.Equal(600, page.SizePixel.Width);
            Assert.Equal(300, page.SizePixel.Height);
            Assert.Equal(600 / page.Resolution.HorizontalDpi * 25.4, page.Size.Width, 1);
            Assert.Equal(300 / page.Resolution.VerticalDpi * 25.4, page.Size.Height, 1);
            Assert.Equal(LantavoColorMode.FullColor, page.ColorMode);
            Assert.Single(finished.PageDetails);
        }
    }
}
