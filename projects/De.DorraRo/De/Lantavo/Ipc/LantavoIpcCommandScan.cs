using System;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Scanner;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Ipc command for the graphics engine: scan.
	/// </summary>
	[Serializable]
	public class LantavoIpcCommandScan : LantavoIpcCommandBase
	{
		public LantavoScanRequest ScanParameter { get; }
		public LantavoScannerInfo ScannerInfo { get; }
		public string OutputFileName { get; }
		public bool IsMainScan { get; }
		public bool IsFollowUpScan { get; }

		public LantavoIpcCommandScan(GraphicsEngine.LantavoGffCommandParameterScan command, Guid info) : base(info)
		{
			if (command == null) throw new ArgumentNullException(nameof(command));
			this.ScanParameter = command.ScanParameter;
			this.ScannerInfo = command.ScannerInfo;
			this.OutputFileName = command.OutputFileName;
			this.IsMainScan = command.IsMainScan;
			this.IsFollowUpScan = command.IsFollowUpScan;
		}
	}
}
