namespace De.DorraRo
{
    /// <summary>
    /// The platform a process runs on.
    /// </summary>
    public enum LantavoPlatform
    {
        /// <summary>32-bit process.</summary>
        Win32,

        /// <summary>64-bit process.</summary>
        Win64,
    }
}
