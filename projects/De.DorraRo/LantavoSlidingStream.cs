namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading;

    /// <summary>
    /// SlidingStream is subclass of Stream which supports producer thread 
    /// to feed (push) binary data into a consumer thread (usually async) to 
    /// fetch (pull) the binary data.
    /// - The producer is allowed to allocate buffer by passing buffer to Write method.
    /// - The consumer is allowed to provide buffer by passing buffer to Read method.
    /// - There is no restriction on size of buffers, at least, there should be no 
    /// restriction in this class that restricts buffer size.
    /// - Their buffer is swappable, The production thread can block to let the
    /// consumer to process as many buffers as necessary. Or the production has to
    /// be slowed down to match the consumption.
    /// </summary>
    /// <remarks>
    /// http://social.msdn.microsoft.com/Forums/en-US/windowsgeneraldevelopmentissues/thread/8fc5a747-6983-466d-9bcc-485c1b23b97e
    /// https://connect.microsoft.com/VisualStudio/feedback/details/646033/limitation-on-wcf-duplex-streaming-in-index-fault-when-using-multiple-clients
    /// http://stackoverflow.com/questions/9773388/read-free-sliding-stream-for-async-pipeline-with-multiple-concurrent-reader
    /// </remarks>
    public class LantavoSlidingStream : Stream
    {
        /// <summary>
        /// The maximum number of buffers we can allocate, provided
        /// the consumer keeps up reading the data.
        /// Set to 0 to disable the restriction.
        /// </summary>
        private const int MaxBufferCount = 0;

        /// <summary>
        /// Initial looping timeout for reading, in millisecond. This value
        /// will be multiplied by 2 after each timeout
        /// </summary>
        private const int InitialReadTimeout = -1;

        /// <summary>
        /// Initial looping timeout for writing, in millisecond. This value
        /// will be multiplied by 2 after each timeout
        /// </summary>
        private const int InitialWriteTimeout = -1;

        /// <summary>
        /// Synchronization root
        /// </summary>
        private readonly object _syncRoot;

        /// <summary>
        /// the LinkedList to keep track of the buffers.
        /// </summary>
        private readonly LinkedList<ArraySegment<byte>> _pendingSegments;

        /// <summary>
        /// Synchronization event to indicate the Not-empty state
        /// </summary>
        private readonly ManualResetEventSlim _notEmpty;

        /// <summary>
        /// Synchronization event to indicate the Not-full state
        /// </summary>
        private readonly ManualResetEventSlim _notFull;

        /// <summary>
        /// Value of ReadTimeout, <see cref="Stream.ReadTimeout"/>
        /// </summary>
        private int _readTimeout;

        /// <summary>
        /// Value of WriteTimeout, <see cref="Stream.WriteTimeout"/>
        /// </summary>
        private int _writeTimeout;

        /// <summary>
        /// Total bytes read.
        /// </summary>
        private int _totalReadCount;

        /// <summary>
        /// Total bytes written.
        /// </summary>
        private int _totalWriteCount;

        /// <summary>
        /// Flag to record the disposed state
        /// </summary>
        private bool _isDeleted;

        /// <summary>
        /// Flag to mark that writing is over.
        /// </summary>
        private bool _writingFinished;

        /// <summary>
        /// Value that indicates whether the Dispose() method was already called.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Gets a value that determines whether the current stream can time out.
        /// </summary>
        public override bool CanTimeout
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the current stream supports seeking.
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the current stream supports reading.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the current stream supports writing.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets a value, in miliseconds, that determines how long the <see cref="Stream"/> will attempt to read
        /// before timing out.
        /// </summary>
        public override int ReadTimeout
        {
            get
            {
                lock (_syncRoot)
                {
                    return _readTimeout;
                }
            }

            set
            {
                lock (_syncRoot)
                {
                    _readTimeout = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value, in miliseconds, that determines how long the <see cref="Stream"/> will attempt to write
        /// before timing out.
        /// </summary>
        public override int WriteTimeout
        {
            get
            {
                lock (_syncRoot)
                {
                    return _writeTimeout;
                }
            }

            set
            {
                lock (_syncRoot)
                {
                    _writeTimeout = value;
                }
            }
        }

        /// <summary>
        /// Gets the length in bytes of the stream.
        /// </summary>
        public override long Length
        {
            get
            {
                lock (_syncRoot)
                {
                    // Length is the number of bytes written but not yet read, not a total. The int
                    // counters overflow after 2 GB have been written in total.
                    return _totalWriteCount - _totalReadCount;
                }
            }
        }

        /// <summary>
        /// Gets or sets the position within the Length property. Not supported in this class.
        /// </summary>
        public override long Position
        {
            get { throw new NotSupportedException("The stream does not support getting the Position property."); }
            set { throw new NotSupportedException("The stream does not support setting the Position property."); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoSlidingStream"/> class.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoSlidingStream()
            : base()
        {
            this._syncRoot = new object();
            this._pendingSegments = new LinkedList<ArraySegment<byte>>();
            this._notEmpty = new ManualResetEventSlim(false);
            // The stream starts not-full, so a writer is never blocked at the beginning.
            this._notFull = new ManualResetEventSlim(true);
            this._readTimeout = InitialReadTimeout;
            this._writeTimeout = InitialWriteTimeout;
            this._totalReadCount = 0;
            this._totalWriteCount = 0;
            this._isDeleted = false;
            this._writingFinished = false;
        }

        /// <summary>
        /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
        /// </summary>
        public override void Flush()
        {
            throw new NotSupportedException("The stream does not support flushing.");
        }

        /// <summary>
        /// When overridden in a derived class, sets the position within the current stream.
        /// </summary>
        /// <param name="offset">NotSupportedException is raised</param>
        /// <param name="origin">NotSupportedException is raised</param>
        /// <returns>Position in the stream (this method never returns but raises a NotSupportedException exception)</returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("The stream does not support seeking.");
        }

        /// <summary>
        /// When overridden in a derived class, sets the length of the current stream. NotSupportedException is raised.
        /// </summary>
        /// <param name="value"> current stream.</param>
        public override void SetLength(long value)
        {
            throw new NotSupportedException("The stream does not support setting the Length.");
        }

        /// <summary>
        /// When overridden in a derived class, reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
        /// </summary>
        /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream.</param>
        /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
        /// <returns>The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => buffer));
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(LantavoNewToolsPortable.GetMemberName(() => offset), "value is negative");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(LantavoNewToolsPortable.GetMemberName(() => count), "value is negative");
            }

            if (offset + count > buffer.Length)
            {
                string param = LantavoNewToolsPortable.GetMemberName(() => buffer);
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The sum of '{0}' and '{1}' is larger than the length of '{2}'.", LantavoNewToolsPortable.GetMemberName(() => offset), LantavoNewToolsPortable.GetMemberName(() => count), param), param);
            }

            if (_isDeleted)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            SlidingStreamTrace(LantavoNewToolsPortable.InvariantFormat("ENTER SlidingStream.Read(Offset={0}, count={1})..", offset, count));

            int bytesRead = 0;
            // The wait happens outside the lock so that a blocked reader does not block writers.
            // When the wait times out, Read returns 0, which callers cannot tell apart from end of
            // stream.
            if (this._notEmpty.Wait(this._readTimeout))
            {
                lock (this._syncRoot)
                {
                    int requiredCount = count;
                    // Segments are consumed in order. A partly used segment is put back at the
                    // front as its remaining slice, so no bytes are lost or reordered.
                    while (this._pendingSegments.Any() && requiredCount > 0)
                    {
                        ArraySegment<byte> firstSegment = this._pendingSegments.First.Value;
                        this._pendingSegments.RemoveFirst();

                        if (firstSegment.Count <= requiredCount)
                        {
                            System.Array.Copy(firstSegment.Array, firstSegment.Offset, buffer, offset + bytesRead, firstSegment.Count);
                            requiredCount -= firstSegment.Count;
                            bytesRead += firstSegment.Count;
                        }
                        else
                        {
                            System.Array.Copy(firstSegment.Array, firstSegment.Offset, buffer, offset + bytesRead, requiredCount);
                            this._pendingSegments.AddFirst(new ArraySegment<byte>(firstSegment.Array, firstSegment.Offset + requiredCount, firstSegment.Count - requiredCount));
                            bytesRead += requiredCount;
                            requiredCount -= requiredCount;
                        }
                    }

                    this._totalReadCount += bytesRead;

                    // Signal the writing thread to provide more data, even when actually no memory segment released.
                    if (!this._notFull.IsSet)
                    {
                        this._notFull.Set();
                        SlidingStreamTrace("    SlidingStream.Read(): signal writing thread");
                    }

                    // Block next read thread, unless terminated.
                    if (this._notEmpty.IsSet && this._totalWriteCount - this._totalReadCount == 0 && !this._writingFinished)
                    {
                        this._notEmpty.Reset();
                        SlidingStreamTrace("      SlidingStream.Read(): block next reading thread");
                    }

                    SlidingStreamTrace(LantavoNewToolsPortable.InvariantFormat("LEAVE SlidingStream.Read(): Return={0} (TotalRead={1}, TotalWrite={2})", bytesRead, this._totalReadCount, this._totalWriteCount));
                }
            }
            else
            {
                SlidingStreamTrace("      SlidingStream.Read(): timeout");
                bytesRead = 0;
            }

            return bytesRead;
        }

        /// <summary>
        /// When overridden in a derived class, writes a sequence of bytes to the current stream and
        /// advances the current position within this stream by the number of bytes written.
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // A zero-length Write marks the end of data, so buffer may be null in that case.
            if (count > 0 && buffer == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => buffer));
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(LantavoNewToolsPortable.GetMemberName(() => offset), "value is negative");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(LantavoNewToolsPortable.GetMemberName(() => count), "value is negative");
            }

            if (count > 0 && offset + count > buffer.Length)
            {
                string param = LantavoNewToolsPortable.GetMemberName(() => buffer);
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The sum of '{0}' and '{1}' is larger than the length of '{2}'.", LantavoNewToolsPortable.GetMemberName(() => offset), LantavoNewToolsPortable.GetMemberName(() => count), param), param);
            }

            if (_isDeleted)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            SlidingStreamTrace(LantavoNewToolsPortable.InvariantFormat("ENTER SlidingStream.Write(Offset={0}, count={1})..", offset, count));

            // count == 0 skips the full-wait so that the end signal always gets through, even
            // after a timeout.
            if (this._notFull.Wait(this._writeTimeout) || count == 0)
            {
                lock (this._syncRoot)
                {
                    if (count > 0)
                    {
                        // The caller's bytes are copied, so the caller can reuse its buffer right
                        // away.
                        var segmentToStore = new byte[count];
                        System.Array.Copy(buffer, offset, segmentToStore, 0, count);
                        this._pendingSegments.AddLast(new ArraySegment<byte>(segmentToStore));
                        this._totalWriteCount += count;
                    }
                    else
                    {
                        // Marking writing as finished keeps _notEmpty set permanently, and every
                        // later Read returns whatever is pending or 0.
                        this._writingFinished = true;
                    }

                    if (count == 0 || this._totalWriteCount - this._totalReadCount > 0)
                    {
                        if (!this._notEmpty.IsSet)
                        {
                            this._notEmpty.Set();
                            SlidingStreamTrace("      SlidingStream.Write(): signal reading thread");
                        }
                    }

                    SlidingStreamTrace(LantavoNewToolsPortable.InvariantFormat("LEAVE SlidingStream.Write() (TotalRead={0}, TotalWrite={1})", this._totalReadCount, this._totalWriteCount));
                }
            }
            else
            {
                // On a timeout the data is dropped without any exception.
                SlidingStreamTrace("      SlidingStream.Write(): timeout");
            }
        }

        /// <summary>
        /// Closes the current stream and releases any resources (such as sockets and file handles) associated with the current stream.
        /// </summary>
        [LantavoTraceEntryExit]
        public override void Close()
        {
            SlidingStreamTrace("ENTER SlidingStream.Close()..");

            // Set the _notEmpty event, so that the Reading Thread is unblocked. The Reading tHread, will check if 
            // the writing has been finished and terminate. The Dispose(..) method will be called later, after 
            // the Reading thread is conpleted.
            this._notEmpty.Set();

            base.Close();
            SlidingStreamTrace("LEAVE SlidingStream.Close()..");
        }

        /// <summary>
        /// Releases the unmanaged resources used by the Stream and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to 
        /// release only unmanaged resources.</param>
        [LantavoTraceEntryExit]
        protected override void Dispose(bool disposing)
        {
            SlidingStreamTrace("ENTER SlidingStream.Dispose()..");
            if (!this._disposed)
            {
                if (disposing)
                {
                    // Setting this flag makes later Read and Write calls throw
                    // ObjectDisposedException.
                    this._isDeleted = true;
                    if (this._notEmpty != null)
                    {
                        this._notEmpty.Dispose();
                    }

                    if (this._notFull != null)
                    {
                        this._notFull.Dispose();
                    }

                    if (this._pendingSegments != null)
                    {
                        this._pendingSegments.Clear();
                    }
                }

                this._disposed = true;
            }

            // base.Dispose runs on every call, including repeated ones, while the guarded cleanup
            // only runs once.
            base.Dispose(disposing);
            SlidingStreamTrace("LEAVE SlidingStream.Dispose()..");
        }

        /// <summary>
        /// Empty method that implements trace methods to see the code in work.
        /// </summary>
        /// <param name="output">string to be traced</param>
        private static void SlidingStreamTrace(string output)
        {
        }
    }
}
