using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.GraphicsEngine.ManagedCore;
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

        [Fact]
        public void PreviewWritesAnImageOfThePreviewSize()
        {
            string png = this._engine.CreatePng("preview.png", 400, 200, 100);
            string output = Path.Combine(this._engine.Folder, "preview-out.png");
            var parameter = new LantavoGffCommandParameterPreview(LantavoGffCommandPriority.Normal, png, LantavoFileType.PixelBasedFile, LantavoImageDataFormat.Png, 0,
                new LantavoMillimeterRectangle(0, 0, 101.6, 50.8), "preview", 100, 50, output, new LantavoResolution(100), null);

            LantavoExecutingCommandEventArgs result;
            Assert.True(this._engine.Run(parameter, out result));

            using (var preview = new Bitmap(output))
            {
                Assert.Equal(100, preview.Width);
                Assert.Equal(50, preview.Height);
                Assert.Equal(Color.Red.ToArgb(), preview.GetPixel(10, 25).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), preview.GetPixel(90, 25).ToArgb());
            }
        }

        [Fact]
        public void PreviewTilesWriteOneFilePerTile()
        {
            string png = this._engine.CreatePng("tiles.png", 200, 100, 100);
            var tiles = new[]
            {
                new LantavoGffPreviewTile(new LantavoPixelRectangle(0, 0, 100, 100), 1, Path.Combine(this._engine.Folder, "tile-left"), "png"),
                new LantavoGffPreviewTile(new LantavoPixelRectangle(100, 0, 100, 100), 0.5, Path.Combine(this._engine.Folder, "tile-right"), "png"),
            };
            var parameter = new LantavoGffCommandParameterPreviewTiles(LantavoGffCommandPriority.Normal, png, LantavoFileType.PixelBasedFile, LantavoColorManagementColorSpace.RGB,
                LantavoImageDataFormat.Png, 0, new LantavoMillimeterRectangle(0, 0, 50.8, 25.4), "tiles", 200, 100, tiles, new LantavoResolution(100), null,
                new LantavoResolution(100), null, null, null, null, null, LantavoColorMode.FullColor, null, null, null, null, 1, 1);

            LantavoExecutingCommandEventArgs result;
            Assert.True(this._engine.Run(parameter, out result));

            using (var left = new Bitmap(Directory.GetFiles(this._engine.Folder, "tile-left*").Single()))
            using (var right = new Bitmap(Directory.GetFiles(this._engine.Folder, "tile-right*").Single()))
            {
                Assert.Equal(100, left.Width);
                Assert.Equal(Color.Red.ToArgb(), left.GetPixel(50, 50).ToArgb());
                Assert.Equal(50, right.Width);
                Assert.Equal(Color.Blue.ToArgb(), right.GetPixel(25, 25).ToArgb());
            }
        }

        [Fact]
        public void HistogramCountsTheColoursOfTheImage()
        {
            string png = this._engine.CreatePng("histogram.png", 100, 10, 100);
            var parameter = new LantavoGffCommandParameterHistogram(LantavoGffCommandPriority.Normal, png, LantavoFileType.PixelBasedFile, LantavoImageDataFormat.Png, 0,
                new LantavoMillimeterRectangle(0, 0, 25.4, 2.54), "histogram", new LantavoResolution(100), LantavoColorManagementColorSpace.RGB, null, null);

            LantavoExecutingCommandEventArgs result;
            Assert.True(this._engine.Run(parameter, out result));

            var histogram = Assert.IsType<LantavoHistogramRgb>(result.Result);
            Assert.Equal(500, histogram.RedChannel.HistogramData[255]);
            Assert.Equal(500, histogram.BlueChannel.HistogramData[255]);
            Assert.Equal(1000, histogram.GreenChannel.HistogramData[0]);
        }

        [Fact]
        public void DitheringWritesThePrintObjectAsPgfFile()
        {
            var printObject = this.PrintObject(this._engine.CreatePng("dither.tif", 200, 100, 100));
            string output = Path.Combine(this._engine.Folder, "dither.pgf");
            var parameter = new LantavoGffCommandParameterDither(LantavoGffCommandPriority.Normal, printObject, output, new LantavoIccContainer(), "dither", null);

            LantavoExecutingCommandEventArgs result;
            Assert.True(this._engine.Run(parameter, out result), result.Result?.ToString());

            Assert.True(new FileInfo(output).Length > 0);
        }

        [Fact]
        public void PrintWritesThePrintTaskToAFolderPrinter()
        {
            var printObject = this.PrintObject(this._engine.CreatePng("print.tif", 200, 100, 100));
            printObject.CoreDetail.PgfFileName = Path.Combine(this._engine.Folder, "print.pgf");
            LantavoExecutingCommandEventArgs result;
            Assert.True(this._engine.Run(new LantavoGffCommandParameterDither(LantavoGffCommandPriority.Normal, printObject, printObject.CoreDetail.PgfFileName, new LantavoIccContainer(), "print dither", null), out result));
            var costs = new List<LantavoCostTrackingData>();
            var parameter = new LantavoGffCommandParameterPrint(LantavoGffCommandPriority.Normal, this.Printer("print-target"), printObject.PrintTask, false, string.Empty, "print",
                (s, e) => costs.Add(e.CostTrackingData), null);

            Assert.True(this._engine.Run(parameter, out result), result.Result?.ToString());

            Assert.Single(Directory.GetFiles(Path.Combine(this._engine.Folder, "print-target")));
            Assert.InRange(costs.Single().Coverage, 1, 100);
            Assert.IsType<LantavoPrinterReturnInfo>(result.Result);
        }

        [Fact]
        public void PrintSetupOfAZoomedPrintObjectIsTheSameEachTime()
        {
            var printObject = this.PrintObject(Path.Combine(this._engine.Folder, "zoom.tif"));
            printObject.AdditionalScaleFactorX = 2;
            printObject.AdditionalScaleFactorY = 2;

            string first = LantavoGraphicsEngineSetupCreatorPrint.GetGraphicsEngineSetupPrint(printObject, "zoom.pgf");

            Assert.Equal(first, LantavoGraphicsEngineSetupCreatorPrint.GetGraphicsEngineSetupPrint(printObject, "zoom.pgf"));
            Assert.Equal(50.8, printObject.PanelRectangle.Size.Width);
        }

        [Fact]
        public void SeparatorSheetIsPrintedToAFolderPrinter()
        {
            var printObject = this.PrintObject(this._engine.CreatePng("separator.tif", 200, 100, 100));
            var parameter = new LantavoGffCommandParameterSeparatorSheet(LantavoGffCommandPriority.Normal, this.Printer("separator-target"), printObject.PrintTask, "Job 42" + System.Environment.NewLine + "engine test",
                50, string.Empty, "separator", null);

            LantavoExecutingCommandEventArgs result;
            Assert.True(this._engine.Run(parameter, out result), result.Result?.ToString());

            Assert.Single(Directory.GetFiles(Path.Combine(this._engine.Folder, "separator-target")));
        }

        [Fact]
        public void MultipagePostScriptSeparationReportsEachPage()
        {
            string pdf = Path.Combine(this._engine.Folder, "multipage.pdf");
            File.WriteAllText(pdf, "%PDF-1.4\n1 0 obj <</Type/Catalog/Pages 2 0 R>> endobj\n2 0 obj <</Type/Pages/Kids[3 0 R 4 0 R]/Count 2>> endobj\n" +
                "3 0 obj <</Type/Page/Parent 2 0 R/MediaBox[0 0 144 72]>> endobj\n4 0 obj <</Type/Page/Parent 2 0 R/MediaBox[0 0 72 144]>> endobj\ntrailer <</Root 1 0 R>>\n%%EOF\n");
            var printObject = this.PrintObject(pdf);
            printObject.FileType = LantavoFileType.Pdf;
            var pages = new List<string>();
            var parameter = new LantavoGffCommandParameterMultipagePsSeparation(LantavoGffCommandPriority.Normal, printObject, new LantavoIccContainer(), "multipage",
                (EventHandler<LantavoMultipagePsEventArgs>)((s, e) => pages.Add(e.PageFilePath)));

            LantavoExecutingCommandEventArgs result;
            Assert.True(this._engine.Run(parameter, out result), result.Result?.ToString());

            Assert.Equal(2, pages.Count);
            Assert.All(pages, page => Assert.True(File.Exists(page)));
        }

        [Fact]
        public void InterruptFromTheProgressHandlerStopsTheEngineCall()
        {
            var printObject = this.PrintObject(this._engine.CreatePng("interrupt.tif", 8000, 4000, 100));
            string output = Path.Combine(this._engine.Folder, "interrupt.pgf");
            var parameter = new LantavoGffCommandParameterDither(LantavoGffCommandPriority.Normal, printObject, output, new LantavoIccContainer(), "interrupt",
                (s, e) => e.DoInterrupt = true);

            LantavoExecutingCommandEventArgs result;
            Assert.False(this._engine.Run(parameter, out result));
        }

        [Fact]
        public void ScannerControlInitializesTheScannerAndReadsItsStatus()
        {
            var scanner = new LantavoScannerInfo { MaximumSize = new LantavoSizeTuple { X = 914, Y = 10000 } };
            LantavoExecutingCommandEventArgs result;
            Assert.True(this._engine.Run(new LantavoGffCommandParameterScanner(LantavoGffCommandPriority.ImmediateHighPriority, LantavoScannerCommand.InitScanner, scanner, "scanner init", null, string.Empty), out result),
                result.Result?.ToString());

            Assert.True(this._engine.Run(new LantavoGffCommandParameterScanner(LantavoGffCommandPriority.ImmediateHighPriority, LantavoScannerCommand.ReadScannerStatus, scanner, "scanner status", null, string.Empty), out result));

            Assert.Equal(LantavoScannerHardwareStatus.Ready, Assert.IsType<LantavoScannerStatus>(result.Result).HardwareStatus);
        }

        /// <summary>
        /// A printer whose output goes to a folder.
        /// </summary>
        private LantavoPrinterInfo Printer(string folder)
        {
            var printer = new LantavoPrinterInfo
            {
                ActiveConnection = new LantavoConnectionFolder { FolderName = Path.Combine(this._engine.Folder, folder) },
                GffSetup = string.Empty,
                GffSetupEx = string.Empty,
                Template = new LantavoPrinterInfoTemplate { ResourcePath = this._engine.Folder },
                MaximumSize = new LantavoSizeTupleBidi { X = 1000, Y = 10000 },
            };
            printer.PrinterStateInfo.Feeders = new System.Collections.ObjectModel.ObservableCollection<LantavoFeeder>();
            printer.PrinterStateInfo.ExitTray = new System.Collections.ObjectModel.ObservableCollection<LantavoExitTray>();
            printer.PrinterStateInfo.MediaSizes = new LantavoMediaSizeList();
            return printer;
        }

        /// <summary>
        /// A print object of the whole first page of a raster file, printed at its own resolution.
        /// </summary>
        private LantavoPrintObject PrintObject(string file)
        {
            var page = new LantavoRasterPageDetail { Resolution = new LantavoResolution(100), ColorMode = LantavoColorMode.Color };
            page.Size.Update(50.8, 25.4);
            var printObject = new LantavoPrintObject
            {
                CoreDetail = new LantavoPrintObjectCoreDetail { LocalFileName = file },
                FileType = LantavoFileType.Tiff,
                ImageDataFormat = LantavoImageDataFormat.Tif,
                PageDetail = page,
                MediaPrintModeVersionPath = new LantavoMediaPrintModeVersionPath
                {
                    PrintMode = new LantavoPrintMode(),
                    PrintModeVersion = new LantavoPrintModeVersion { ResolutionX = 100, ResolutionY = 100, RenderDpi = 100, Planes = 1 },
                },
                AreaRectangle = new LantavoMillimeterRectangle(0, 0, 50.8, 25.4),
                PanelRectangle = new LantavoMillimeterRectangle(0, 0, 50.8, 25.4),
                PrinterBorder = new LantavoMillimeterBorderPlain(),
                Scaling = 1,
                JobTitle = "engine test",
            };
            printObject.PrintQualitySetting.ColorMode = LantavoColorMode.Color;
            new LantavoPrintTask().PrintObjects.Add(printObject);
            return printObject;
        }
    }
}
