using System;
using System.Runtime.Serialization;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// A tile of a preview: its rectangle in engine pixels, its scaling and the file it is written to.
  /// </summary>
  [DataContract]
  public class LantavoGffPreviewTile
  {
    /// <summary>
    /// The area of the page in pixels.
    /// </summary>
    [DataMember]
    public LantavoPixelRectangle Rectangle { get; private set; }

    /// <summary>
    /// Scale factor of the tile (1 = unscaled).
    /// </summary>
    [DataMember]
    public double Scaling { get; private set; }

    /// <summary>
    /// The file the tile is written to; relative names are placed in the engine's preview folder.
    /// </summary>
    [DataMember]
    public string OutputFileName { get; private set; }

    /// <summary>
    /// The image type of the file, e.g. "tiff".
    /// </summary>
    [DataMember]
    public string OutputFileExtension { get; private set; }

    public LantavoGffPreviewTile(LantavoPixelRectangle rectangle, double scaling, string outputFileName, string outputFileExtension)
    {
      Rectangle           = rectangle;
      Scaling             = scaling;
      OutputFileName      = outputFileName;
      OutputFileExtension = outputFileExtension;
    }

    public void UpdateScaling(double scaling)
    {
      Scaling = scaling;
    }

    public void UpdateOutputFileName(string outputFileName)
    {
      OutputFileName = outputFileName;
    }
  }
}
