/*
 * Carries a dither job across process boundaries as a serializable command, taking the print
 * object, output file and ICC container from the graphics-engine parameter and handing the Guid to
 * the base class.
 */
using System;
using De.DorraRo.Model;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Ipc commend for  the graphics engine
	/// </summary>
	[Serializable]
	public class LantavoIpcCommandDither : LantavoIpcCommandBase
	{
		public string OutputFile { get; protected set; }

		public LantavoPrintObject PrintObject { get; }
		public LantavoIccContainer IccContainer { get; }

		public LantavoIpcCommandDither(GraphicsEngine.LantavoGffCommandParameterDither command,
			System.Guid info) : base(info)
		{
			// Reached only after the base constructor has run with the Guid, so a null parameter
			// throws here before any property is read.
			if( command == null ) throw new ArgumentNullException(nameof(command));
			this.PrintObject = command.PrintObject;
			this.OutputFile = command.OutputFile;
			this.IccContainer = command.IccContainer;
		}
	}
}
