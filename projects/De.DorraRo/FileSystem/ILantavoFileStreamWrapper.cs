using System;

namespace De.DorraRo.FileSystem
{
    /// <summary>
    /// A stream of an opened file (see <see cref="LantavoFileStreamWrapper"/>).
    /// </summary>
    public interface ILantavoFileStreamWrapper : IDisposable
    {
        long Position { get; set; }

        int Read(byte[] array, int offset, int count);

        byte ReadByte();

        void Write(byte[] array, int offset, int count);

        void SetLength(long length);
    }
}
