namespace De.DorraRo.FileSystem
{
    /// <summary>
    /// The sharing of an opened file (like System.IO.FileShare). The members have the names of the framework's members they are converted to.
    /// </summary>
    public enum LantavoFileShare
    {
        Read,
    }
}
