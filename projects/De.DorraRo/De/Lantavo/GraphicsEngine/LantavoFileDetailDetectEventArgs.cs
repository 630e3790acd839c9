using System;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// File details of a size detection, when it starts (without page details) and when it has finished.
  /// </summary>
  public class LantavoFileDetailDetectEventArgs : EventArgs
  {
    public LantavoFileDetail FileDetail { get; private set; }

    /// <summary>
    /// The tag of the command parameter that requested the detection.
    /// </summary>
    public object Tag { get; private set; }

    public string LogFile { get; private set; }

    public LantavoFileDetailDetectEventArgs(LantavoFileDetail fileDetail, object tag, string logFile)
    {
      FileDetail = fileDetail;
      Tag        = tag;
      LogFile    = logFile;
    }
  }
}
