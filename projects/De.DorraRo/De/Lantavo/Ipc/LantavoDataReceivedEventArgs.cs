using System;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// A message read from the pipe.
	/// </summary>
	public class LantavoDataReceivedEventArgs : EventArgs
	{
		public LantavoIpcCommandBase Command { get; }

		public LantavoDataReceivedEventArgs(LantavoIpcCommandBase command)
		{
			this.Command = command;
		}
	}
}
