using System;
using De.DorraRo.Model;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Reply of the helper process: the histogram has been calculated.
	/// </summary>
	[Serializable]
	public class LantavoIpcReplyHistogramFinished : LantavoIpcReplyCommandFinished
	{
		public LantavoHistogram Histogram { get; }

		public LantavoIpcReplyHistogramFinished(LantavoHistogram histogram, bool success, string logFile, Guid info) : base(success, logFile, info)
		{
			this.Histogram = histogram;
		}
	}
}
