using System;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// The format of the image data that the graphics engine is about to send.
  /// </summary>
  public class LantavoGraphicDataInitEventArgs : EventArgs
  {
    public LantavoGraphicsDataFormat DataFormat { get; private set; }

    public LantavoGraphicDataInitEventArgs(LantavoGraphicsDataFormat dataFormat)
    {
      DataFormat = dataFormat;
    }
  }
}
