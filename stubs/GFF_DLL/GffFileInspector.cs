// Stand-in for the native GFF graphics engine (GFF_DLL), written from the setup strings and calls of its managed wrapper.
namespace Gff
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Size detection: pages of raster (System.Drawing, and this engine's own PGF scans), PDF (/MediaBox) and PostScript (%%BoundingBox) files.
    /// </summary>
    internal static class GffFileInspector
    {
        private const double MillimeterPerPoint = 25.4 / 72.0;

        private static readonly Regex PdfPage = new Regex(@"/Type\s*/Page(?![a-zA-Z])");
        private static readonly Regex PdfMediaBox = new Regex(@"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s*\]");
        private static readonly Regex PsBoundingBox = new Regex(@"%%BoundingBox:\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)");
        private static readonly Regex PsPage = new Regex(@"^%%Page:", RegexOptions.Multiline);

        public static string Header(string fileName)
        {
            var bytes = new byte[8];
            using (var stream = File.OpenRead(fileName))
            {
                int read = stream.Read(bytes, 0, bytes.Length);
                return Encoding.ASCII.GetString(bytes, 0, read);
            }
        }

        public static List<GffPageInfo> Inspect(string fileName, bool extended, bool detectColor)
        {
            if (!File.Exists(fileName))
            {
                return new List<GffPageInfo> { Error(0, 2, "File not found: " + fileName) };
            }
            string header = Header(fileName);
            if (header.StartsWith("%PDF", StringComparison.Ordinal)) return Pdf(fileName);
            if (header.StartsWith("%!", StringComparison.Ordinal)) return PostScript(fileName);
            try
            {
                return Raster(fileName, extended, detectColor);
            }
            catch (Exception exc) when (exc is ArgumentException || exc is OutOfMemoryException || exc is System.Runtime.InteropServices.ExternalException || exc is InvalidDataException)
            {
                return new List<GffPageInfo> { Error(0, 1, "Unknown file format: " + Path.GetFileName(fileName)) };
            }
        }

        /// <summary>Page sizes in points (width, height) of a PDF, in page order.</summary>
        public static List<double[]> PdfPageSizes(string fileName)
        {
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(fileName));
            int pages = PdfPage.Matches(text).Count;
            var boxes = PdfMediaBox.Matches(text).Cast<Match>().Select(m => new[]
            {
                Math.Abs(Number(m.Groups[3].Value) - Number(m.Groups[1].Value)),
                Math.Abs(Number(m.Groups[4].Value) - Number(m.Groups[2].Value))
            }).ToList();
            if (boxes.Count == 0) throw new InvalidDataException("PDF without /MediaBox");
            // a /MediaBox on the /Pages node is inherited by pages without their own
            var result = new List<double[]>();
            for (int i = 0; i < Math.Max(1, pages); i++)
            {
                result.Add(boxes.Count > pages ? boxes[boxes.Count - pages + i] : boxes[Math.Min(i, boxes.Count - 1)]);
            }
            return result;
        }

        /// <summary>Page size in points and page count of a PostScript file.</summary>
        public static double[] PostScriptPageSize(string fileName, out int pages, out string text)
        {
            text = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(fileName));
            pages = Math.Max(1, PsPage.Matches(text).Count);
            var box = PsBoundingBox.Match(text);
            if (!box.Success) return new[] { 595.0, 842.0 };
            return new[] { Number(box.Groups[3].Value) - Number(box.Groups[1].Value), Number(box.Groups[4].Value) - Number(box.Groups[2].Value) };
        }

        private static List<GffPageInfo> Pdf(string fileName)
        {
            try
            {
                return PdfPageSizes(fileName).Select((size, index) => Vector(GffPageInfo.KindPdf, 7, index, size)).ToList();
            }
            catch (InvalidDataException exc)
            {
                return new List<GffPageInfo> { Error(0, 3, exc.Message) };
            }
        }

        private static List<GffPageInfo> PostScript(string fileName)
        {
            int pages;
            string text;
            var size = PostScriptPageSize(fileName, out pages, out text);
            return Enumerable.Range(0, pages).Select(index => Vector(GffPageInfo.KindPostscript, 8, index, size)).ToList();
        }

        private static GffPageInfo Vector(int kind, int format, int index, double[] sizePoints)
        {
            return new GffPageInfo
            {
                Kind = kind,
                FileFormat = format,
                PageIndex = index,
                WidthMm = sizePoints[0] * MillimeterPerPoint,
                HeightMm = sizePoints[1] * MillimeterPerPoint,
                InkedWidthMm = sizePoints[0] * MillimeterPerPoint,
                InkedHeightMm = sizePoints[1] * MillimeterPerPoint,
                ColorMode = 2
            };
        }

        private static List<GffPageInfo> Raster(string fileName, bool extended, bool detectColor)
        {
            var result = new List<GffPageInfo>();
            using (var image = GffImaging.IsPgf(fileName) ? GffImaging.ReadPgf(fileName) : Image.FromFile(fileName))
            {
                int frames = image.FrameDimensionsList.Contains(FrameDimension.Page.Guid) ? image.GetFrameCount(FrameDimension.Page) : 1;
                for (int index = 0; index < frames; index++)
                {
                    if (frames > 1) image.SelectActiveFrame(FrameDimension.Page, index);
                    double dpiX = image.HorizontalResolution, dpiY = image.VerticalResolution;
                    var page = new GffPageInfo
                    {
                        Kind = GffPageInfo.KindRaster,
                        FileFormat = RasterFormat(image.RawFormat),
                        PageIndex = index,
                        PixelWidth = image.Width,
                        PixelHeight = image.Height,
                        DpiX = dpiX,
                        DpiY = dpiY,
                        BitsPerSample = Math.Min(8, Image.GetPixelFormatSize(image.PixelFormat)),
                        WidthMm = image.Width * 25.4 / dpiX,
                        HeightMm = image.Height * 25.4 / dpiY,
                        ColorMode = -1,
                        InkedPixelWidth = image.Width,
                        InkedPixelHeight = image.Height
                    };
                    if (extended || detectColor)
                    {
                        using (var rgb = GffImaging.ToRgb(image))
                        {
                            Measure(rgb, page, extended, detectColor);
                        }
                    }
                    page.InkedLeftMm = page.InkedPixelLeft * 25.4 / dpiX;
                    page.InkedTopMm = page.InkedPixelTop * 25.4 / dpiY;
                    page.InkedWidthMm = page.InkedPixelWidth * 25.4 / dpiX;
                    page.InkedHeightMm = page.InkedPixelHeight * 25.4 / dpiY;
                    result.Add(page);
                }
            }
            return result;
        }

        /// <summary>Colour mode, inked area and coverage from the pixels.</summary>
        private static void Measure(Bitmap bitmap, GffPageInfo page, bool extended, bool detectColor)
        {
            int stride;
            var pixels = GffImaging.Pixels(bitmap, out stride);
            bool color = false, grey = false;
            long left = bitmap.Width, top = bitmap.Height, right = -1, bottom = -1, inked = 0;
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                {
                    int i = y * stride + x * 3;
                    byte b = pixels[i], g = pixels[i + 1], r = pixels[i + 2];
                    if (r != g || g != b) color = true;
                    else if (r != 0 && r != 255) grey = true;
                    if (r < 250 || g < 250 || b < 250)
                    {
                        inked++;
                        left = Math.Min(left, x); right = Math.Max(right, x);
                        top = Math.Min(top, y); bottom = Math.Max(bottom, y);
                    }
                }
            if (detectColor) page.ColorMode = color ? 2 : grey ? 1 : 0;
            if (extended)
            {
                page.Coverage = inked / (double)((long)bitmap.Width * bitmap.Height);
                if (right < 0) { left = top = 0; right = bottom = -1; }
                page.InkedPixelLeft = left;
                page.InkedPixelTop = top;
                page.InkedPixelWidth = right - left + 1;
                page.InkedPixelHeight = bottom - top + 1;
            }
        }

        private static int RasterFormat(ImageFormat format)
        {
            if (format.Equals(ImageFormat.Bmp)) return 1;
            if (format.Equals(ImageFormat.Jpeg)) return 2;
            if (format.Equals(ImageFormat.Tiff)) return 4;
            if (format.Equals(ImageFormat.Gif)) return 6;
            return 13;
        }

        private static GffPageInfo Error(int index, int number, string message)
        {
            return new GffPageInfo { Kind = GffPageInfo.KindError, PageIndex = index, ErrorNumber = number, ErrorMessage = message, ColorMode = -1 };
        }

        private static double Number(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
