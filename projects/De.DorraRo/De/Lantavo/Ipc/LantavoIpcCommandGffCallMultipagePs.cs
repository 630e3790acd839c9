using System;
using De.DorraRo.Model;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Ipc command for the graphics engine: split a multipage PostScript file into one file a page.
	/// </summary>
	[Serializable]
	public class LantavoIpcCommandGffCallMultipagePs : LantavoIpcCommandBase
	{
		public LantavoPrintObject PrintObject { get; }
		public LantavoIccContainer IccSetting { get; }

		public LantavoIpcCommandGffCallMultipagePs(GraphicsEngine.LantavoGffCommandParameterMultipagePsSeparation command, Guid info) : base(info)
		{
			if (command == null) throw new ArgumentNullException(nameof(command));
			this.PrintObject = command.PrintObject;
			this.IccSetting = command.IccSetting;
		}
	}
}
