namespace De.DorraRo.FileSystem
{
    /// <summary>
    /// Creates the file and directory objects of the file system.
    /// </summary>
    public interface ILantavoFileSystemFactory
    {
        ILantavoDirectoryInfo CreateDirectoryInfo(string directoryPath);

        ILantavoFileInfo CreateFileInfo(string fileName);

        bool IsOnRemovableDevice(string filePath);
    }
}
