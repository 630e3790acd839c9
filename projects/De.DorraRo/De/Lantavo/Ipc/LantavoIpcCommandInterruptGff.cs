using System;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Ipc command for the graphics engine: interrupt the running call of request <see cref="LantavoIpcCommandBase.Info"/>.
	/// </summary>
	[Serializable]
	public class LantavoIpcCommandInterruptGff : LantavoIpcCommandBase
	{
		public LantavoIpcCommandInterruptGff(Guid info) : base(info)
		{
		}
	}
}
