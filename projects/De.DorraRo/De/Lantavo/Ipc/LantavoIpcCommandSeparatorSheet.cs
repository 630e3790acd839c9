/*
 * Extends the print-call command with separator-sheet text and height. The base constructor
 * receives the same parameter first.
 */
using System;

namespace De.Lantavo.Ipc
{
	[Serializable]
	public  class LantavoIpcCommandSeparatorSheet :  LantavoIpcCommandGffCallPrint
	{
		public string Text { get; }
		public double Height { get; }


		public LantavoIpcCommandSeparatorSheet(GraphicsEngine.LantavoGffCommandParameterSeparatorSheet command, Guid info) : base(command, info)
		{
			// The base constructor has already received this parameter, so this check runs after
			// it.
			if( command == null ) throw new ArgumentNullException(nameof(command));
			this.Text = command.Text;
			this.Height = command.Height;
		}
	}
}
