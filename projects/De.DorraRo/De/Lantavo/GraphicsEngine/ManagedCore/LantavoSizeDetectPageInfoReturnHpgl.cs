namespace De.Lantavo.GraphicsEngine.ManagedCore {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Size detection result of an HP-GL/2 page.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LantavoSizeDetectPageInfoReturnHpgl {
        public LantavoSizeDetectPageInfoReturnBase Base;
        public bool ContainsRaster;
        public bool ContainsVector;
        public double TargetResolution;
        public bool IsMergeControlSeen;
        public bool IsNoNegativeMotion;
    }
}
