using System;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// The format of the image data that an executing command is about to send.
  /// </summary>
  public class LantavoExecutingCommandGraphicsDataInitEventArgs : LantavoExecutingCommandBaseEventArgs
  {
    public LantavoGraphicsDataFormat DataFormat { get; private set; }

    public LantavoExecutingCommandGraphicsDataInitEventArgs(LantavoGffCommandParameter commandParameter, LantavoGraphicsDataFormat dataFormat)
      : base(commandParameter)
    {
      DataFormat = dataFormat;
    }
  }
}
