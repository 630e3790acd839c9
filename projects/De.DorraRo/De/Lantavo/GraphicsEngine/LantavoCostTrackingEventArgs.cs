using System;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// Cost tracking data of a printed print object.
  /// </summary>
  public class LantavoCostTrackingEventArgs : EventArgs
  {
    public LantavoCostTrackingData CostTrackingData { get; private set; }
    public long PrintObjectId { get; private set; }

    public LantavoCostTrackingEventArgs(LantavoCostTrackingData costTrackingData, long printObjectId)
    {
      CostTrackingData = costTrackingData;
      PrintObjectId    = printObjectId;
    }
  }
}
