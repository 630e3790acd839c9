namespace De.DorraRo
{
    /// <summary>
    /// The platform a process runs on.
    /// </summary>
    public enum LantavoPlatform
    {
        /// <summary>Windows, 32-bit process.</summary>
        Win32,

        /// <summary>Windows, 64-bit process.</summary>
        Win64,

        /// <summary>Any other platform (e.g. Linux).</summary>
        Other,
    }
}
