/*
 * Describes a histogram-generation command over one page area. The print-object constructor reads
 * file, type, format, page and area from the object and keeps the RGB color space. The other
 * constructor passes RGB to the base and then overwrites ColorSpace with the caller's value.
 * AddBorderForRectangle applies a fixed 10 mm border to a copy of the stored area.
 */
using System;

using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  public class LantavoGffCommandParameterHistogram : LantavoGffCommandParameterExtended
  {
    /// <summary>
    /// Additional border in mm for histogram generation.
    /// </summary>
    private const double _borderForFullSizesHistograms = 10;

    /// <summary>
    /// The rectangle is cloned first, so the border change lands on this parameter's own rectangle
    /// and not on the instance it was given. Each call clones and subtracts again, so calling it
    /// twice applies the border twice.
    /// </summary>
    public void AddBorderForRectangle()
    {
      Rectangle = Rectangle.DeepClone();
      Rectangle.SubtractBorder(new LantavoMillimeterBorder(_borderForFullSizesHistograms));
    }

    /// <summary>
    /// Creates a new instance of the LantavoGffCommandParameterHistogram class.
    /// </summary>
    ///            <param name="commandPriority">
    /// The rank of this command.
    /// </param>
    public LantavoGffCommandParameterHistogram(LantavoGffCommandPriority commandPriority, LantavoPrintObject printObject, LantavoResolution resolution,
      object tag, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
      : base(LantavoGffCommandType.HistogramGeneration, commandPriority, LantavoColorManagementColorSpace.RGB, tag, progressEventHandler)
    {
      // The short base constructor checks nothing, so the null checks are done here.
      if (printObject == null) throw new ArgumentNullException(nameof(printObject));
      if (resolution == null)  throw new ArgumentNullException(nameof(resolution));

      // These lines read nested members, so a print object whose CoreDetail or PageDetail is null
      // throws NullReferenceException.
      InputFile       = printObject.CoreDetail.LocalFileName;
      FileType        = printObject.FileType;
      ImageDataFormat = printObject.ImageDataFormat;
      PageIndex       = printObject.PageDetail.PageIndex;
      Rectangle       = printObject.AreaRectangle;
      Resolution      = resolution;
    }

    /// <summary>
    /// Creates a new instance of the LantavoGffCommandParameterHistogram class.
    /// </summary>
    ///            <param name="commandPriority">
    /// The rank of this command.
    /// </param>
    public LantavoGffCommandParameterHistogram(LantavoGffCommandPriority commandPriority, string inputFile, LantavoFileType fileType, LantavoImageDataFormat imageDataFormat, int pageIndex, LantavoMillimeterRectangle rectangle, object tag, LantavoResolution resolution, LantavoColorManagementColorSpace colorSpace,
      LantavoIccContainer iccContainer, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
      : base(LantavoGffCommandType.HistogramGeneration, commandPriority, inputFile, fileType, LantavoColorManagementColorSpace.RGB, imageDataFormat, pageIndex, rectangle, resolution, tag, progressEventHandler)
    {
      // This replaces the RGB value handed to the base constructor, so the command carries the
      // caller's color space.
      ColorSpace    = colorSpace;
      IccContainer  = iccContainer;
    }
  }
}
