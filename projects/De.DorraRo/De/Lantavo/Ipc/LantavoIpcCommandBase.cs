using System;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Base of every message sent between the application and the graphics engine helper process,
	/// in both directions; <see cref="Info"/> is the request id the message belongs to.
	/// </summary>
	[Serializable]
	public abstract class LantavoIpcCommandBase
	{
		/// <summary>
		/// The request id.
		/// </summary>
		public Guid Info { get; }

		protected LantavoIpcCommandBase(Guid info)
		{
			this.Info = info;
		}
	}
}
