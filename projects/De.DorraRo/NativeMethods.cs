namespace De.DorraRo
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// P/Invoke methods of gdi32.dll used by the shared library.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Frees a GDI object (e.g. the HBITMAP of Bitmap.GetHbitmap).
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeleteObject(IntPtr hObject);
    }
}
