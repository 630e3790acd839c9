using System;
using De.DorraRo.Model;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Reply of the helper process: file details of a size detection; the first reply has no page details, the last one is <see cref="Finished"/>.
	/// </summary>
	[Serializable]
	public class LantavoIpcReplySizeDetect : LantavoIpcCommandBase
	{
		public LantavoFileDetail FileDetail { get; }
		public bool Finished { get; }
		public string LogFile { get; }

		public LantavoIpcReplySizeDetect(LantavoFileDetail fileDetail, bool finished, Guid info, string logFile) : base(info)
		{
			this.FileDetail = fileDetail;
			this.Finished = finished;
			this.LogFile = logFile;
		}
	}
}
