namespace De.DorraRo.FileSystem
{
    /// <summary>
    /// A directory of the file system (see <see cref="LantavoDirectoryInfo"/>).
    /// </summary>
    public interface ILantavoDirectoryInfo
    {
        bool Exists { get; }

        string FullName { get; }

        string Name { get; }

        ILantavoDirectoryInfo Parent { get; }

        ILantavoDirectoryInfo Root { get; }

        ILantavoDirectoryInfo[] GetDirectories();

        ILantavoFileInfo[] GetFiles();

        void Create();

        /// <summary>
        /// Deletes the files and subdirectories; returns false if something could not be deleted.
        /// </summary>
        bool DeleteContent(bool useSecureFileShredding);

        /// <summary>
        /// Deletes the files and subdirectories, and with deleteFolder the directory itself.
        /// </summary>
        bool DeleteContent(bool useSecureFileShredding, bool deleteFolder);

        void Delete(bool recursive);

        void Delete();
    }
}
