/*
 * Reply for a finished print. It adds the printer return info to the success flag, log file and
 * Guid that the base class keeps.
 */
using De.DorraRo.Model;

namespace De.Lantavo.Ipc
{

	[System.Serializable]
	public class LantavoIpcReplyPrintFinished : LantavoIpcReplyCommandFinished
	{
		/// <summary>
		/// read only!
		/// </summary>
		public LantavoPrinterReturnInfo PrinterReturnInfo { get; }
		

		public LantavoIpcReplyPrintFinished(LantavoPrinterReturnInfo returnInfo, bool success, string logFile,
			System.Guid info) : base(success, logFile, info)
		{
			// Stored as given, without a null check.
			this.PrinterReturnInfo = returnInfo;

		}
	}
}
