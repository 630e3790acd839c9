namespace De.DorraRo.FileSystem
{
    /// <summary>
    /// The CSIDL of a known folder (see <see cref="LantavoKnownFolderId"/>).
    /// </summary>
    public enum LantavoCSIDL
    {
    }
}
