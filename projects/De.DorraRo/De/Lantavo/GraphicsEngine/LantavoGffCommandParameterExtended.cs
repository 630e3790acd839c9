/*
 * Shared base for graphics commands that work on an area of one page of an input file. It holds
 * the file, page, area, resolution and color settings, plus optional rendering settings and data
 * callbacks. A derived class either passes file and area through the full constructor, which
 * rejects a null area or resolution, or calls the short constructor and fills the protected
 * setters itself afterwards. Both constructors start ColorMode at Passed and ScanPassCache at an
 * empty string.
 */
using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  public abstract class LantavoGffCommandParameterExtended : LantavoGffCommandParameter
  {
    public string InputFile { get; protected set; }

    public LantavoFileType FileType { get; protected set; }

    public LantavoImageDataFormat ImageDataFormat { get; protected set; }

    public int PageIndex { get; protected set; }

    public LantavoMillimeterRectangle Rectangle { get; protected set; }

    public LantavoResolution Resolution { get; protected set; }

    public LantavoColorMode ColorMode { get; protected set; }

    public string ScanPassCache { get; protected set; }

    public LantavoColorManagementColorSpace ColorSpace { get; protected set; }

    /// <summary>
    /// Unlike most members, the data callbacks and the quality, ratio and scaling values have
    /// public setters, so a caller can attach or change them after construction.
    /// </summary>
    public EventHandler<LantavoExecutingCommandGraphicsDataEventArgs> DataReceivedEventHandler { get; set; }

    public EventHandler<LantavoExecutingCommandGraphicsDataInitEventArgs> DataInitEventHandler { get; set; }

    public LantavoScanQualitySetting ScanQualitySetting { get; set; }

    public LantavoPrintQualitySetting PrintQualitySetting { get; set; }

    public double OutputSizeToCurrentSizeRatio { get; set; }

    public double Scaling { get; set; }

    public LantavoHpglSetting HpglSetting { get; protected set; }

    public LantavoPsSetting PsSetting { get; protected set; }

    public LantavoFileFormatSetting FileFormatSetting { get; protected set; }

    public LantavoStampSetting StampSetting { get; protected set; }

    public LantavoMillimeterSize StampExtraOffset { get; protected set; }

    public LantavoIccContainer IccContainer { get; protected set; }

    [LantavoTraceEntryExit]
    protected LantavoGffCommandParameterExtended(LantavoGffCommandType commandType, LantavoGffCommandPriority commandPriority, string inputFile, LantavoFileType fileType, LantavoColorManagementColorSpace colorSpace, LantavoImageDataFormat imageDataFormat, int pageIndex, LantavoMillimeterRectangle rectangle, LantavoResolution resolution, object tag, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
      : base(commandType, commandPriority, tag, progressEventHandler)
    {
      if (resolution == null) throw new ArgumentNullException(nameof(resolution));
      if (rectangle == null)  throw new ArgumentNullException(nameof(rectangle));

      InputFile       = inputFile;
      FileType        = fileType;
      ImageDataFormat = imageDataFormat;
      PageIndex       = pageIndex;
      Rectangle       = rectangle;
      Resolution      = resolution;
      // ColorMode is not a constructor argument here. It starts as Passed, and because its setter
      // is protected only a subclass can replace it.
      ColorMode       = LantavoColorMode.Passed;
      ColorSpace      = colorSpace;
      ScanPassCache   = String.Empty;
    }

    /// <summary>
    /// Creates a new instance of the LantavoGffCommandParameterExtended
    /// class to extract.
    /// </summary>
    [LantavoTraceEntryExit]
    protected LantavoGffCommandParameterExtended(LantavoGffCommandType commandType, LantavoGffCommandPriority commandPriority, LantavoColorManagementColorSpace colorSpace,  object tag, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
      : base(commandType, commandPriority, tag, progressEventHandler)
    {
      // This constructor leaves InputFile, Rectangle and Resolution null and PageIndex at 0 until
      // the subclass assigns them. Nothing in this base checks them later.
      ColorMode       = LantavoColorMode.Passed;
      ColorSpace      = colorSpace;
      ScanPassCache   = String.Empty;
    }
  }
}
