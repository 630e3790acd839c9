/*
 * Describes a tile-based preview command that carries the full set of rendering settings. The base
 * constructor rejects a null area or resolution and stores the file, page and caller-chosen color
 * space. This constructor then fills every optional setting of the base, including ColorMode,
 * which replaces the Passed default. The tiles are copied into a new list once, so later changes
 * to the source sequence do not reach the command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  public class LantavoGffCommandParameterPreviewTiles : LantavoGffCommandParameterExtended
  {
    public long PreviewWidth { get; }

    public long PreviewHeight { get; }

    public List<LantavoGffPreviewTile> Tiles { get; }

    public LantavoResolution OutputResolution { get; }

    public LantavoGffCommandParameterPreviewTiles(LantavoGffCommandPriority commandPriority, string inputFile, LantavoFileType fileType, LantavoColorManagementColorSpace colorSpace, LantavoImageDataFormat imageDataFormat, int pageIndex, LantavoMillimeterRectangle rectangle, object tag, long previewWidth, long previewHeight, IEnumerable<LantavoGffPreviewTile> tiles, LantavoResolution resolution, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, LantavoResolution outputResolution, LantavoHpglSetting hpglSetting, LantavoPsSetting psSetting, LantavoFileFormatSetting fileFormatSetting, LantavoStampSetting stampSetting, LantavoMillimeterSize stampExtraOffset, LantavoColorMode colorMode, string scanPassCache, LantavoIccContainer iccContainer, LantavoScanQualitySetting scanQualitySetting, LantavoPrintQualitySetting printQualitySetting, double outputSizeToCurrentSizeRatio, double scaling)
      : base(LantavoGffCommandType.PreviewGenerationTile, commandPriority, inputFile, fileType, colorSpace, imageDataFormat, pageIndex, rectangle, resolution, tag, progressEventHandler)
    {
      PreviewWidth                  = previewWidth;
      PreviewHeight                 = previewHeight;
      // ToList enumerates the sequence at this point. A null tiles argument throws
      // ArgumentNullException, and an empty sequence gives an empty list.
      Tiles                         = tiles.ToList();
      OutputResolution              = outputResolution;
      HpglSetting                   = hpglSetting;
      PsSetting                     = psSetting;
      FileFormatSetting             = fileFormatSetting;
      StampSetting                  = stampSetting;
      StampExtraOffset              = stampExtraOffset;
      ColorMode                     = colorMode;
      // This overwrites the empty-string default set by the base, so passing null leaves
      // ScanPassCache null.
      ScanPassCache                 = scanPassCache;
      IccContainer                  = iccContainer;
      ScanQualitySetting            = scanQualitySetting;
      PrintQualitySetting           = printQualitySetting;
      OutputSizeToCurrentSizeRatio  = outputSizeToCurrentSizeRatio;
      Scaling                       = scaling;
    }
  }
}
