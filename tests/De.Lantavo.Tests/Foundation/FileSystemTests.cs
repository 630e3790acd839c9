namespace De.Lantavo.Tests.Foundation
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using De.DorraRo.FileSystem;
    using De.Lantavo.Exceptions;
    using Xunit;

    /// <summary>
    /// The file-system layer through its factory: create, write, read, list and delete in a temporary folder.
    /// </summary>
    public class FileSystemTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "LantavoFileSystemTests", Guid.NewGuid().ToString("N"));
        private readonly ILantavoFileSystemFactory _factory = new LantavoFileSystemFactory();

        public void Dispose()
        {
            if (Directory.Exists(_root))
            {
                Directory.Delete(_root, true);
            }
        }

        [Fact]
        public void FilesAreCreatedReadListedAndDeleted()
        {
            var directory = _factory.CreateDirectoryInfo(Path.Combine(_root, "pool"));
            Assert.False(directory.Exists);
            directory.Create();

            var file = _factory.CreateFileInfo(Path.Combine(directory.FullName, "job.prn"));
            var data = Encoding.ASCII.GetBytes("%!PS print data");
            using (var stream = file.Create())
            {
                stream.Write(data, 0, data.Length);
            }

            var read = new byte[data.Length];
            using (var stream = _factory.CreateFileInfo(file.FullPath).OpenRead())
            {
                Assert.Equal(data.Length, stream.Read(read, 0, read.Length));
            }
            Assert.Equal(data, read);

            var copy = file.CopyTo(Path.Combine(directory.FullName, "copy.prn"), false);
            _factory.CreateDirectoryInfo(Path.Combine(directory.FullName, "sub")).Create();
            var refreshed = _factory.CreateDirectoryInfo(directory.FullName);
            Assert.Equal(new[] { "copy.prn", "job.prn" }, refreshed.GetFiles().Select(f => f.Name).OrderBy(n => n));
            Assert.Equal("sub", refreshed.GetDirectories().Single().Name);
            Assert.Equal(data.Length, copy.Size);

            file.Delete();
            Assert.False(_factory.CreateFileInfo(file.FullPath).Exists);

            Assert.True(refreshed.DeleteContent(false));
            Assert.Equal(new[] { Path.Combine(directory.FullName, "sub") }, Directory.GetFileSystemEntries(directory.FullName));
            Assert.True(refreshed.DeleteContent(false, true));
            Assert.False(Directory.Exists(directory.FullName));
        }

        [Fact]
        public void ErrorsOfTheFileSystemBecomeLantavoExceptions()
        {
            Directory.CreateDirectory(_root);
            var file = _factory.CreateFileInfo(Path.Combine(_root, "file.txt"));
            file.Create().Dispose();

            Assert.Throws<LantavoPathException>(() => file.CopyTo(Path.Combine(_root, "missing", "file.txt"), true));
        }
    }
}
