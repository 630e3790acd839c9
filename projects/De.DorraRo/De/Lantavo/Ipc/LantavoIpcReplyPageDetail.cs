using System;
using De.DorraRo.Model;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Reply of the helper process: a page detail found by the size detection.
	/// </summary>
	[Serializable]
	public class LantavoIpcReplyPageDetail : LantavoIpcCommandBase
	{
		public LantavoPageDetail PageDetail { get; }
		public int IndexWithinPageDetails { get; }

		public LantavoIpcReplyPageDetail(LantavoPageDetail pageDetail, int indexWithinPageDetails, Guid info) : base(info)
		{
			this.PageDetail = pageDetail;
			this.IndexWithinPageDetails = indexWithinPageDetails;
		}
	}
}
