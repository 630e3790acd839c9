using System.IO.Pipes;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// The application's end of the pipe: creates the pipe and waits for the helper process.
	/// </summary>
	public class LantavoIpcServer : LantavoIpcConnection
	{
		private readonly NamedPipeServerStream _serverPipe;

		public LantavoIpcServer(string pipeId) : base(pipeId)
		{
			this._serverPipe = new NamedPipeServerStream(pipeId, PipeDirection.InOut, 1, PipeTransmissionMode.Byte);
		}

		protected override void Connect()
		{
			this._serverPipe.WaitForConnection();
			this.Pipe = this._serverPipe;
		}

		protected override void DisposePipe()
		{
			this._serverPipe.Dispose();
		}
	}
}
