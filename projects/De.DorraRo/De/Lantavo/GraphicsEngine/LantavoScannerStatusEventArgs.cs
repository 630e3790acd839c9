using System;
using De.DorraRo;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// A status reported by the scanner.
  /// </summary>
  public class LantavoScannerStatusEventArgs : EventArgs
  {
    public LantavoScannerStatus Status { get; private set; }

    public LantavoScannerStatusEventArgs(LantavoScannerStatus status)
    {
      Status = status;
    }
  }
}
