using System;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Reply of the helper process: the command has ended.
	/// </summary>
	[Serializable]
	public class LantavoIpcReplyCommandFinished : LantavoIpcCommandBase
	{
		public bool Success { get; }

		/// <summary>
		/// The log file of the engine call, may be null or empty.
		/// </summary>
		public string LogFile { get; }

		public LantavoIpcReplyCommandFinished(bool success, string logFile, Guid info) : base(info)
		{
			this.Success = success;
			this.LogFile = logFile;
		}
	}
}
