namespace De.Lantavo.GraphicsEngine.ManagedCore {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Size detection result of a DWF page.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LantavoSizeDetectPageInfoReturnDwf {
        public LantavoSizeDetectPageInfoReturnBase Base;
    }
}
