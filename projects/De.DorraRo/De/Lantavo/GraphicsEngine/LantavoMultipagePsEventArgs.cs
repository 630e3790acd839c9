using System;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// A page of a multipage PostScript file has been written to its own file.
  /// </summary>
  public class LantavoMultipagePsEventArgs : EventArgs
  {
    public string PageFilePath { get; private set; }
    public int PageIndex { get; private set; }

    public LantavoMultipagePsEventArgs(string pageFilePath, int pageIndex)
    {
      PageFilePath = pageFilePath;
      PageIndex    = pageIndex;
    }
  }
}
