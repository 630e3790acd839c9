namespace De.DorraRo.FileSystem
{
    /// <summary>
    /// Why a file is transferred.
    /// </summary>
    public enum LantavoFileTransferType
    {
        /// <summary>Not set.</summary>
        None,

        /// <summary>The file is transferred to detect its details (size, pages, ...).</summary>
        FileDetection,
    }
}
