using System;
using De.DorraRo.Model;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Reply of the helper process: cost tracking data of a printed print object.
	/// </summary>
	[Serializable]
	public class LantavoIpcReplyCostTrackingData : LantavoIpcCommandBase
	{
		public LantavoCostTrackingData CostTrackingData { get; }
		public long PrintObjectId { get; }

		public LantavoIpcReplyCostTrackingData(LantavoCostTrackingData costTrackingData, long printObjectId, Guid info) : base(info)
		{
			this.CostTrackingData = costTrackingData;
			this.PrintObjectId = printObjectId;
		}
	}
}
