using System;
using De.DorraRo;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Reply of the helper process: the latest status of the scanner.
	/// </summary>
	[Serializable]
	public class LantavoIpcReplyScannerStatus : LantavoIpcCommandBase
	{
		public LantavoScannerStatus Status { get; }

		public LantavoIpcReplyScannerStatus(LantavoScannerStatus status, Guid info) : base(info)
		{
			this.Status = status;
		}
	}
}
