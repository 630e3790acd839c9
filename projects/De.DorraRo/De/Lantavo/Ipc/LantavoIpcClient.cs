using System.IO.Pipes;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// The helper process's end of the pipe: connects to the pipe the application created.
	/// </summary>
	public class LantavoIpcClient : LantavoIpcConnection
	{
		/// <summary>
		/// Milliseconds to wait for the application's pipe.
		/// </summary>
		private const int ConnectTimeout = 30000;

		public LantavoIpcClient(string pipeId) : base(pipeId)
		{
		}

		protected override void Connect()
		{
			var pipe = new NamedPipeClientStream(".", this.PipeName, PipeDirection.InOut);
			try
			{
				pipe.Connect(ConnectTimeout);
			}
			catch
			{
				pipe.Dispose();
				throw;
			}
			this.Pipe = pipe;
		}
	}
}
