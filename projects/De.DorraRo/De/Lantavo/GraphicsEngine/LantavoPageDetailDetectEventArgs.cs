using System;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// A page detail found by a size detection.
  /// </summary>
  public class LantavoPageDetailDetectEventArgs : EventArgs
  {
    public LantavoPageDetail PageDetail { get; private set; }
    public int IndexWithinPageDetails { get; private set; }

    /// <summary>
    /// The tag of the command parameter that requested the detection.
    /// </summary>
    public object Tag { get; private set; }

    public LantavoPageDetailDetectEventArgs(LantavoPageDetail pageDetail, int indexWithinPageDetails, object tag)
    {
      PageDetail             = pageDetail;
      IndexWithinPageDetails = indexWithinPageDetails;
      Tag                    = tag;
    }
  }
}
