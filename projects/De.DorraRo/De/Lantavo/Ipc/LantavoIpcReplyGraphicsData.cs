using System;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Reply of the helper process: a packet of image data.
	/// </summary>
	[Serializable]
	public class LantavoIpcReplyGraphicsData : LantavoIpcCommandBase
	{
		public byte[] Data { get; }
		public bool EndOfData { get; }

		public LantavoIpcReplyGraphicsData(byte[] data, bool endOfData, Guid info) : base(info)
		{
			this.Data = data;
			this.EndOfData = endOfData;
		}
	}
}
