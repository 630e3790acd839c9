using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Ipc command for the graphics engine: a scanner command.
	/// </summary>
	[Serializable]
	public class LantavoIpcCommandScanner : LantavoIpcCommandBase
	{
		public LantavoScannerCommand ScannerCommand { get; }
		public LantavoScannerInfo ScannerInfo { get; }
		public string AdditionalJobParameter { get; }

		public LantavoIpcCommandScanner(GraphicsEngine.LantavoGffCommandParameterScanner command, Guid info) : base(info)
		{
			if (command == null) throw new ArgumentNullException(nameof(command));
			this.ScannerCommand = command.ScannerCommand;
			this.ScannerInfo = command.ScannerInfo;
			this.AdditionalJobParameter = command.AdditionalJobParameter;
		}
	}
}
