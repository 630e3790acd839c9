using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization;
using System.Threading;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// One end of the pipe between the application and the graphics engine helper process.
	/// Each message is a <see cref="LantavoIpcCommandBase"/> written with the
	/// <see cref="NetDataContractSerializer"/> (it carries [Serializable] messages together with the
	/// [DataContract] model objects inside them), preceded by its length as 4 bytes.
	/// </summary>
	public abstract class LantavoIpcConnection : IDisposable
	{
		private readonly object _sendLock = new object();
		private Thread _listeningThread;
		private volatile bool _disposed;

		/// <summary>
		/// The name of the pipe.
		/// </summary>
		public string PipeName { get; }

		/// <summary>
		/// The pipe, once connected.
		/// </summary>
		protected PipeStream Pipe { get; set; }

		/// <summary>
		/// Raised on the listening thread for every message read.
		/// </summary>
		public event EventHandler<LantavoDataReceivedEventArgs> DataReceived;

		/// <summary>
		/// Raised once when reading or writing fails or the other side closes the pipe.
		/// </summary>
		public event EventHandler<LantavoIpcErrorEventArgs> PipeReadWriteError;

		/// <summary>
		/// Raised when the connection cannot be made.
		/// </summary>
		public event EventHandler<LantavoIpcErrorEventArgs> ConnectionFailed;

		/// <summary>
		/// Raised on the listening thread once the pipe is connected.
		/// </summary>
		public event EventHandler Connected;

		protected LantavoIpcConnection(string pipeName)
		{
			if (string.IsNullOrEmpty(pipeName)) throw new ArgumentNullException(nameof(pipeName));
			this.PipeName = pipeName;
		}

		/// <summary>
		/// Connects the pipe (blocking, on the listening thread).
		/// </summary>
		protected abstract void Connect();

		/// <summary>
		/// Starts the thread that connects the pipe and then reads the messages.
		/// </summary>
		public void StartListeningThread()
		{
			this._listeningThread = new Thread(this.Listen) { IsBackground = true, Name = "LantavoIpc " + this.PipeName };
			this._listeningThread.Start();
		}

		/// <summary>
		/// Writes one message to the pipe.
		/// </summary>
		public void SendCommand(LantavoIpcCommandBase command)
		{
			if (command == null) throw new ArgumentNullException(nameof(command));
			var pipe = this.Pipe;
			if (pipe == null || this._disposed) throw new InvalidOperationException("The pipe " + this.PipeName + " is not connected.");

			byte[] data = Serialize(command);
			try
			{
				lock (this._sendLock)
				{
					pipe.Write(BitConverter.GetBytes(data.Length), 0, 4);
					pipe.Write(data, 0, data.Length);
					pipe.Flush();
				}
			}
			catch (Exception exc) when (exc is IOException || exc is ObjectDisposedException)
			{
				this.OnPipeReadWriteError(exc);
				throw;
			}
		}

		/// <summary>
		/// Writes a message to bytes.
		/// </summary>
		public static byte[] Serialize(LantavoIpcCommandBase command)
		{
			using (var stream = new MemoryStream())
			{
				new NetDataContractSerializer().WriteObject(stream, command);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Reads a message from bytes.
		/// </summary>
		public static LantavoIpcCommandBase Deserialize(byte[] data)
		{
			using (var stream = new MemoryStream(data))
			{
				return (LantavoIpcCommandBase)new NetDataContractSerializer().ReadObject(stream);
			}
		}

		private void Listen()
		{
			try
			{
				this.Connect();
			}
			catch (Exception exc)
			{
				if (!this._disposed)
				{
					this.ConnectionFailed?.Invoke(this, new LantavoIpcErrorEventArgs(exc));
				}
				return;
			}

			this.Connected?.Invoke(this, EventArgs.Empty);
			try
			{
				byte[] length = new byte[4];
				while (!this._disposed)
				{
					if (!ReadExactly(this.Pipe, length))
					{
						// the other side closed the pipe
						this.OnPipeReadWriteError(null);
						return;
					}

					byte[] data = new byte[BitConverter.ToInt32(length, 0)];
					if (!ReadExactly(this.Pipe, data))
					{
						this.OnPipeReadWriteError(null);
						return;
					}

					this.DataReceived?.Invoke(this, new LantavoDataReceivedEventArgs(Deserialize(data)));
				}
			}
			catch (Exception exc)
			{
				this.OnPipeReadWriteError(exc);
			}
		}

		private static bool ReadExactly(Stream stream, byte[] buffer)
		{
			int read = 0;
			while (read < buffer.Length)
			{
				int count = stream.Read(buffer, read, buffer.Length - read);
				if (count <= 0)
				{
					return false;
				}
				read += count;
			}
			return true;
		}

		private int _errorRaised;

		private void OnPipeReadWriteError(Exception exc)
		{
			// raised once, and not for the pipe closed by Dispose
			if (!this._disposed && Interlocked.Exchange(ref this._errorRaised, 1) == 0)
			{
				this.PipeReadWriteError?.Invoke(this, new LantavoIpcErrorEventArgs(exc));
			}
		}

		/// <summary>
		/// Closes the pipe; the listening thread ends.
		/// </summary>
		public void Dispose()
		{
			if (!this._disposed)
			{
				this._disposed = true;
				this.Pipe?.Dispose();
				this.DisposePipe();
			}
		}

		/// <summary>
		/// Releases a pipe that is not connected yet.
		/// </summary>
		protected virtual void DisposePipe()
		{
		}
	}
}
