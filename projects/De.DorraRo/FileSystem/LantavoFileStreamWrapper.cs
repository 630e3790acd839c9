namespace De.DorraRo.FileSystem
{
  using System;
  using System.IO;
  using System.Linq.Expressions;

  /// <summary>
  /// Wraps a <see cref="FileStream"/> and allowes to emulate the state of a <see cref="FileStream"/>
  /// which was disposed.
  /// </summary>
  public class LantavoFileStreamWrapper : ILantavoFileStreamWrapper, IDisposable
  {
    /// <summary>
    /// The wrapped <see cref="FileStream"/> object.
    /// </summary>
    private FileStream _fileStream;

    /// <summary>
    /// True if the object has already been disposed.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoFileStreamWrapper"/> class.
    /// </summary>
    /// <param name="fileStream">The <see cref="FileStream"/> object to wrap.</param>
    public LantavoFileStreamWrapper(FileStream fileStream)
    {
      if (null == fileStream)
      {
        throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => fileStream));
      }

      // The wrapper owns the stream from here on: Dispose closes it.
      _fileStream = fileStream;
    }

    #region [#]##############################[#][ methods by ILantavoFileStreamWrapper]#########[#]

    /// <summary>
    /// Reads <paramref name="count"/> number of bytes into the <paramref name="array"/>
    /// at a specific <paramref name="offset"/>.
    /// </summary>
    /// <param name="array">The byte array to fill.</param>
    /// <param name="offset">The offset in the array at which to begin storing the data.</param>
    /// <param name="count">The number of bytes to read.</param>
    /// <returns>The number of bytes actually read.</returns>
    /// <exception cref="ObjectDisposedException">The underlying stream has been disposed.</exception>
    public int Read(byte[] array, int offset, int count)
    {
      // Read, ReadByte, Write and SetLength check _disposed first. After Dispose they throw
      // ObjectDisposedException naming this wrapper type instead of touching the released stream.
      if (_disposed)
      {
        throw new ObjectDisposedException(GetType().FullName);
      }

      return _fileStream.Read(array, offset, count);
    }

    /// <summary>
    /// Reads a single byte from the stream.
    /// </summary>
    /// <returns>The byte read from the stream.</returns>
    /// <exception cref="ObjectDisposedException">The underlying stream has been disposed.</exception>
    /// <exception cref="System.IO.EndOfStreamException">The end of the stream is read.</exception>
    public byte ReadByte()
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(GetType().FullName);
      }

      // FileStream.ReadByte returns -1 at the end of the stream. This method returns a byte, so
      // the end is signalled with EndOfStreamException instead.
      int result = _fileStream.ReadByte();

      if (-1 != result)
      {
        return (byte)result;
      }

      throw new EndOfStreamException();
    }

    /// <summary>
    /// Gets or sets the position of the wrapped stream.
    /// </summary>
    public long Position
    {
      get { return _fileStream.Position; }
      set { _fileStream.Position = value; }
    }

    /// <summary>
    /// Writes a block of <paramref name="count"/> bytes from the specified byte <paramref name="array"/> to the underlying file stream,
    /// starting at the specified <paramref name="offset"/>.
    /// </summary>
    /// <param name="array">
    /// An array of bytes. This method copies count bytes starting at the specified offset from buffer to the current stream.
    /// </param>
    /// <param name="offset">
    /// The starting position of writing.
    /// </param>
    /// <param name="count">
    /// The number of bytes to be written to the current stream.
    /// </param>
    /// <exception cref="ObjectDisposedException">The underlying stream has been disposed.</exception>
    public void Write(byte[] array, int offset, int count)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(GetType().FullName);
      }

      _fileStream.Write(array, offset, count);
    }

    /// <summary>
    /// <para>Sets the length of the current stream to the specified value,</para>
    /// <para>so cutting the file is possible.</para>
    /// </summary>
    /// <param name="length">The value to set the length of the current stream.</param>
    /// <exception cref="ObjectDisposedException">The underlying stream has been disposed.</exception>
    /// <exception cref="IOException"> An I/O error occurred.</exception>
    /// <exception cref="NotSupportedException">
    /// The current stream doesn't supports both writing and seeking (in this case the length
    /// wouldn't be changed).
    /// </exception>
    public void SetLength(long length)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(GetType().FullName);
      }

      _fileStream.SetLength(length);
    }

#region [#]########################[#][ methods hide parent type]###############[#]

    /// <summary>
    /// Releases the wrapped stream when <paramref name="disposing"/> is <c>true</c>.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      // Calls after the first do nothing, so Dispose may be called more than once.
      if (!_disposed)
      {
        // If disposing equals true, dispose all managed
        // and unmanaged resources.
        if (disposing)
        {
          if (_fileStream != null)
          {
            _fileStream.Dispose();
            // The field is cleared so the stream is released for collection and can never be
            // disposed twice.
            _fileStream = null;
          }
        }

        // Note that this is not thread safe.
        // Another thread could start disposing the object
        // after the managed resources are disposed,
        // but before the disposed flag is set to true.
        // If thread safety is necessary, it must be
        // implemented by the client.
        _disposed = true;
      }
    }

#endregion [#]#############[#][ methods hide parent type]###############[#]
#endregion

    #region [#]#########################[#][ IDispose]#################################[#]

    /// <summary>
    /// Public implementation of Dispose pattern callable by consumers.
    /// </summary>
    [LantavoTraceEntryExit]
    public void Dispose()
    {
      Dispose(true);
      // This keeps a finalizer added in a derived class from running after the stream has already
      // been released.
      GC.SuppressFinalize(this);
    }

    #endregion
  }
}
