namespace De.Lantavo.GraphicsEngine.ManagedCore {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Size detection result of a PostScript or PDF page.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LantavoSizeDetectPageInfoReturnPostscript {
        public LantavoSizeDetectPageInfoReturnBase Base;
        public LantavoSizeDetectRectangle DocumentSize;
        public string FontReplaced;
        public string ScanPassCache;
    }
}
