namespace De.Lantavo.GraphicsEngine.ManagedCore {
    using System.Runtime.InteropServices;

    /// <summary>
    /// What the engine's size detection returns for every page.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LantavoSizeDetectPageInfoReturnBase {
        public int StructureType;
        public int PageIndex;
        public LantavoSizeDetectRectangle Size;
        public LantavoSizeDetectRectangle InkedArea;
        public int ColorMode;
        public int NumberOfCopies;
        public double Coverage;
        public int LegendPosition;
        public string PageTitle;
        public LantavoSizeDetectColorSpaceInfo[] ColorSpaceInfo;
    }
}
