using System;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Reply of the helper process: progress of the running engine call.
	/// </summary>
	[Serializable]
	public class LantavoIpcReplyProgress : LantavoIpcCommandBase
	{
		public double Progress { get; }

		public LantavoIpcReplyProgress(double progress, Guid info) : base(info)
		{
			this.Progress = progress;
		}
	}
}
