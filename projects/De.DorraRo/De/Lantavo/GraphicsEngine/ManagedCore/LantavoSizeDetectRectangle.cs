namespace De.Lantavo.GraphicsEngine.ManagedCore {
    using System.Runtime.InteropServices;

    /// <summary>
    /// A rectangle in millimetres as the engine's size detection returns it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LantavoSizeDetectRectangle {
        public double Left;
        public double Top;
        public double Width;
        public double Height;
    }
}
