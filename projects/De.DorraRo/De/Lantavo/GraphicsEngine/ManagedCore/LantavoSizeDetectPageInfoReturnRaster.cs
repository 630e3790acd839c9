namespace De.Lantavo.GraphicsEngine.ManagedCore {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Size detection result of a raster page.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LantavoSizeDetectPageInfoReturnRaster {
        public LantavoSizeDetectPageInfoReturnBase Base;
        public long SizePixelX;
        public long SizePixelY;
        public long InkedSizePixelX;
        public long InkedSizePixelY;
        public long InkedOffsetPixelX;
        public long InkedOffsetPixelY;
        public int BitsPerSample;
        public double AspectRatio;
        public double ResolutionX;
        public double ResolutionY;
    }
}
