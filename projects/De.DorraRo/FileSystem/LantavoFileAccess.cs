namespace De.DorraRo.FileSystem
{
    /// <summary>
    /// The access to an opened file (like System.IO.FileAccess). The members have the names of the framework's members they are converted to.
    /// </summary>
    public enum LantavoFileAccess
    {
        Read,
    }
}
