namespace De.DorraRo.FileSystem
{
    /// <summary>
    /// The kind of a known folder (see <see cref="LantavoKnownFolderId"/>).
    /// </summary>
    public enum LantavoFolderType
    {
    }
}
