using System.IO;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using Xunit;

namespace De.Lantavo.Tests.Engine
{
    /// <summary>
    /// Millimetre and pixel conversions and the tokens of the graphics engine setup strings.
    /// </summary>
    public class EngineGeometryTests
    {
        [Fact]
        public void MillimetresBecomePixelsAtTheResolutionAndBack()
        {
            Assert.Equal(2480L, 210d.FromMillimeterToPixel(300));
            Assert.Equal(3508L, 297d.FromMillimeterToPixel(300));
            Assert.Equal(300d, 210d.FromMillimeterToDpi(2480), 0);
            Assert.Equal(0d, 0d.FromMillimeterToDpi(2480));

            var pixels = new LantavoMillimeterRectangle(25.4, 50.8, 210, 297).ToPixelRectangle(new LantavoResolution(100, 200));
            Assert.Equal(100L, pixels.Position.Left);
            Assert.Equal(400L, pixels.Position.Top);
            Assert.Equal(827L, pixels.Size.Width);
            Assert.Equal(2339L, pixels.Size.Height);

            var back = pixels.ToMillimeterRectangle(new LantavoResolution(100, 200));
            Assert.Equal(25.4, back.Position.Left, 6);
            Assert.Equal(297.053, back.Size.Height, 3);
            Assert.Equal(600L, new LantavoMillimeterSize(25.4, 12.7).ToPixelSize(new LantavoResolution(600)).Width);
        }

        [Fact]
        public void BordersAreTakenOffAndTurnedCounterclockwise()
        {
            var rectangle = new LantavoMillimeterRectangle(0, 0, 100, 50);
            rectangle.SubtractBorder(new LantavoMillimeterBorder(1, 2, 3, 4));
            Assert.Equal(2, rectangle.Position.Left);
            Assert.Equal(1, rectangle.Position.Top);
            Assert.Equal(94, rectangle.Size.Width);
            Assert.Equal(46, rectangle.Size.Height);

            rectangle.Scale(2, new LantavoMillimeterPosition(0, 0));
            Assert.Equal(4, rectangle.Position.Left);
            Assert.Equal(92, rectangle.Size.Height);

            var border = new LantavoMillimeterBorder(1, 2, 3, 4);
            border.RotateCounterclockwise(LantavoRotation.Rotate90);
            Assert.Equal(new[] { 4d, 1, 2, 3 }, new[] { border.Top, border.Left, border.Bottom, border.Right });
            border.RotateCounterclockwise(LantavoRotation.ToLand);
            Assert.Equal(4, border.Top);
            Assert.Equal(270, LantavoRotation.Left90.ToAngle());
        }

        [Fact]
        public void SetupTokensQuoteTextsAndWriteBooleansAsYesNo()
        {
            Assert.Equal("/mirror_y ", LantavoGraphicsEngineParameterCreator.CreateParameterString("mirror_y"));
            Assert.Equal("/x_dpi=300.5 ", LantavoGraphicsEngineParameterCreator.CreateParameterString("x_dpi", 300.5));
            Assert.Equal("/invert=Y ", LantavoGraphicsEngineParameterCreator.CreateParameterString("invert", true));
            Assert.Equal("/name=\"C:\\My Files\\a.tif\" ", LantavoGraphicsEngineParameterCreator.CreateParameterString("name", "C:\\My Files\\a.tif"));
            Assert.Equal("/config=(/bits=24 /planes=1) ", LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                "config",
                LantavoGraphicsEngineParameterCreator.CreateParameterString("bits", 24) + LantavoGraphicsEngineParameterCreator.CreateParameterString("planes", 1)));
            Assert.Equal("/a=1 /b=2 ", LantavoGraphicsEngineParameterCreator.NormalizeString(" /a=1\r\n\t/b=2 "));
            Assert.Equal("50%% grey", LantavoGraphicsEngineParameterCreator.MaskPercents("50% grey"));
        }

        [Fact]
        public void StampWithOnlyAnImageIsWrittenIntoTheStampingSetup()
        {
            string image = Path.GetTempFileName();
            try
            {
                var stamp = new LantavoStampSetting { TextContent = null, ImagePath = image, ImageWidth = 20, ImageHeight = 10 };

                string setup = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupStamping(stamp, new LantavoMillimeterRectangle(0, 0, 210, 297), 1,
                    LantavoRotation.None, LantavoColorMode.Color, null);

                Assert.Contains(LantavoGraphicsEngineParameterCreator.CreateParameterString("n_image", image), setup);
            }
            finally
            {
                File.Delete(image);
            }
        }
    }
}
