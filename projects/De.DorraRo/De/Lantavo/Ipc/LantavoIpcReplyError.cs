using System;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Reply of the helper process: the command failed with <see cref="Error"/>.
	/// </summary>
	[Serializable]
	public class LantavoIpcReplyError : LantavoIpcCommandBase
	{
		public Exception Error { get; }

		public LantavoIpcReplyError(Exception error, Guid info) : base(info)
		{
			this.Error = error;
		}
	}
}
