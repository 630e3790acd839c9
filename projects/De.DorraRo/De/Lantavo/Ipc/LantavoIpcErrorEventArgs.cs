using System;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// A failure of the pipe; <see cref="Error"/> is null when the other side closed the pipe.
	/// </summary>
	public class LantavoIpcErrorEventArgs : EventArgs
	{
		public Exception Error { get; }

		public LantavoIpcErrorEventArgs(Exception error)
		{
			this.Error = error;
		}
	}
}
