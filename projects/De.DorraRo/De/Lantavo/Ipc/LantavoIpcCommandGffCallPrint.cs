using System;
using De.DorraRo.Model;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Ipc command for the graphics engine: print a print task.
	/// </summary>
	[Serializable]
	public class LantavoIpcCommandGffCallPrint : LantavoIpcCommandBase
	{
		public LantavoPrinterInfo Printer { get; }
		public LantavoPrintTask PrintTask { get; }
		public bool AddDebugBorderline { get; }
		public string PrintModeSetup { get; }

		public LantavoIpcCommandGffCallPrint(GraphicsEngine.LantavoGffCommandParameterPrint command, Guid info) : base(info)
		{
			if (command == null) throw new ArgumentNullException(nameof(command));
			this.Printer = command.Printer;
			this.PrintTask = command.PrintTask;
			this.AddDebugBorderline = command.AddDebugBorderline;
			this.PrintModeSetup = command.PrintModeSetup;
		}
	}
}
