/*
 * Describes a preview-generation command. The base stores the input file, page, area and
 * resolution with the color space fixed to RGB. This class adds the requested preview width and
 * height, the output file and a graphics data width.
 */
using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  public class LantavoGffCommandParameterPreview : LantavoGffCommandParameterExtended
  {
    /// <summary>
    /// This is the only member here with a public setter. The constructor never sets it, so it
    /// stays 0 until a caller assigns it.
    /// </summary>
    public uint GraphicsDataWidth { get; set; }

    public long PreviewWidth { get; private set; }

    public long PreviewHeight { get; private set; }

    public string OutputFile { get; private set; }

    /// <summary>
    /// Creates a new instance of the LantavoGffCommandParameterPreview class.
    /// </summary>
    public LantavoGffCommandParameterPreview(LantavoGffCommandPriority commandPriority, string inputFile, LantavoFileType fileType, LantavoImageDataFormat imageDataFormat, int pageIndex, LantavoMillimeterRectangle rectangle, object tag, long previewWidth, long previewHeight, string outputFile, LantavoResolution resolution, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
      : base(LantavoGffCommandType.PreviewGeneration, commandPriority, inputFile, fileType, LantavoColorManagementColorSpace.RGB, imageDataFormat, pageIndex, rectangle, resolution, tag, progressEventHandler)
    {
      PreviewWidth   = previewWidth;
      PreviewHeight  = previewHeight;
      OutputFile     = outputFile;
    }
  }
}
