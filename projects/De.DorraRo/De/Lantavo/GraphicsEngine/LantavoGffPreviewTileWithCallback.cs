using System;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// A preview tile with the callback that gets its file name and whether it was written.
  /// </summary>
  public class LantavoGffPreviewTileWithCallback
  {
    public LantavoGffPreviewTile GffPreviewTile { get; private set; }

    public Action<string, bool> Callback { get; private set; }

    public LantavoGffPreviewTileWithCallback(LantavoGffPreviewTile gffPreviewTile, Action<string, bool> callback)
    {
      GffPreviewTile = gffPreviewTile;
      Callback       = callback;
    }
  }
}
