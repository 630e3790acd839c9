using System;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Reply of the helper process: one page of a multipage PostScript file has been written.
	/// </summary>
	[Serializable]
	public class LantavoIpcReplyMultipagePs : LantavoIpcCommandBase
	{
		public string PageFilePath { get; }
		public int PageIndex { get; }

		public LantavoIpcReplyMultipagePs(string pageFilePath, int pageIndex, Guid info) : base(info)
		{
			this.PageFilePath = pageFilePath;
			this.PageIndex = pageIndex;
		}
	}
}
