using System;
using System.IO;

namespace De.DorraRo.FileSystem
{
    /// <summary>
    /// A file of the file system (see <see cref="LantavoFileInfo"/>).
    /// </summary>
    public interface ILantavoFileInfo : ILantavoFileInfoBasic
    {
        bool Exists { get; }

        string Extension { get; }

        bool IsReadOnly { get; set; }

        string Name { get; }

        DirectoryInfo Directory { get; }

        new DateTime? Timestamp { get; set; }

        string DirectoryName { get; }

        FileAttributes Attributes { get; set; }

        void Delete();

        void Refresh();

        ILantavoFileStreamWrapper Open(LantavoFileMode mode, LantavoFileAccess access, LantavoFileShare share);

        ILantavoFileInfo CopyTo(string destinationFileName, bool overwrite);

        ILantavoFileStreamWrapper Create();

        void MoveTo(string destinationFileName);

        ILantavoFileStreamWrapper OpenRead();

        ILantavoFileStreamWrapper OpenWrite();
    }
}
