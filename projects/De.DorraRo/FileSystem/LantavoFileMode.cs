namespace De.DorraRo.FileSystem
{
    /// <summary>
    /// How a file is opened (like System.IO.FileMode). The members have the names of the framework's members they are converted to.
    /// </summary>
    public enum LantavoFileMode
    {
        OpenOrCreate,
    }
}
