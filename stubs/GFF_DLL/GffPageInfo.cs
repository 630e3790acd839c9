// Stand-in for the native GFF graphics engine (GFF_DLL), written from the setup strings and calls of its managed wrapper.
namespace Gff
{
    /// <summary>
    /// What the size detection found for one page of a file.
    /// </summary>
    public sealed class GffPageInfo
    {
        public const int KindError = -1;
        public const int KindRaster = 1;
        public const int KindPostscript = 3;
        public const int KindPdf = 4;

        public int Kind { get; set; }
        public int PageIndex { get; set; }
        public int FileFormat { get; set; }
        public double WidthMm { get; set; }
        public double HeightMm { get; set; }
        public double InkedLeftMm { get; set; }
        public double InkedTopMm { get; set; }
        public double InkedWidthMm { get; set; }
        public double InkedHeightMm { get; set; }

        /// <summary>0 black and white, 1 grey scale, 2 colour, -1 not detected.</summary>
        public int ColorMode { get; set; }
        public long PixelWidth { get; set; }
        public long PixelHeight { get; set; }
        public long InkedPixelLeft { get; set; }
        public long InkedPixelTop { get; set; }
        public long InkedPixelWidth { get; set; }
        public long InkedPixelHeight { get; set; }
        public double DpiX { get; set; }
        public double DpiY { get; set; }
        public int BitsPerSample { get; set; }

        /// <summary>Share of inked pixels, 0..1 (raster pages with extended detection).</summary>
        public double Coverage { get; set; }
        public int ErrorNumber { get; set; }
        public string ErrorMessage { get; set; }
    }
}
