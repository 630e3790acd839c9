namespace De.Lantavo.GraphicsEngine.ManagedCore {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Size detection result of a page the engine could not read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LantavoSizeDetectPageInfoReturnError {
        public LantavoSizeDetectPageInfoReturnBase Base;
        public int ExceptionNumber;
        public string ExceptionMessage;
    }
}
