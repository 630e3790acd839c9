using System;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// A packet of image data from the graphics engine.
  /// </summary>
  public class LantavoGraphicDataReceivedEventArgs : EventArgs
  {
    public byte[] Data { get; private set; }
    public bool EndOfData { get; private set; }

    public LantavoGraphicDataReceivedEventArgs(byte[] data, bool endOfData)
    {
      Data      = data;
      EndOfData = endOfData;
    }
  }
}
