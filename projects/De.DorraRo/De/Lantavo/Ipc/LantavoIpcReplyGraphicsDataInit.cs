using System;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Reply of the helper process: the format of the image data that follows.
	/// </summary>
	[Serializable]
	public class LantavoIpcReplyGraphicsDataInit : LantavoIpcCommandBase
	{
		public LantavoGraphicsDataFormat DataFormat { get; }

		public LantavoIpcReplyGraphicsDataInit(LantavoGraphicsDataFormat dataFormat, Guid info) : base(info)
		{
			this.DataFormat = dataFormat;
		}
	}
}
