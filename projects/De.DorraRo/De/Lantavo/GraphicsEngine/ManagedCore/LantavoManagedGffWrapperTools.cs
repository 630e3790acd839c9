/*
 * Turns the raw results of the native graphics engine into the managed model objects. It handles
 * page size-detect info, coverage and accounting data, and scanner status. Each CopyPageDetails*
 * method first calls CopyPageDetailsBase for the fields every page kind shares, then fills the
 * fields of its own page kind. Integer codes become model enums through switch mappings over the
 * private constants, and any code with no matching constant falls back to an Unknown, Undefined,
 * NotDetermined or None value. All methods write into target objects the caller has already
 * created, including their Size, InkedArea and collection members. CopyPageDetailsBase clears
 * ScanPassCache, so the PDF and Postscript variants must set it only after the base call.
 */
namespace De.Lantavo.GraphicsEngine.ManagedCore {
    using System;
    using System.Collections;
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Contains helper methods to decode GFF structures returned by the managed interfaces.
    /// </summary>
    public static class LantavoManagedGffWrapperTools {
        /* these constants ARE NOT available via the public GFF interface */

        private const int PlaneColorUndefined = 0;
        /// <summary>
        /// Plane colour codes as they arrive in LantavoCoverageStruct.PlaneColor, translated by
        /// MapPlaneColor. Code 12 has no constant here, so MapPlaneColor turns it into None like
        /// any other unlisted code.
        /// </summary>
        private const int PlaneColorBlack = 1;
        private const int PlaneColorCyan = 2;
        private const int PlaneColorMagenta = 3;
        private const int PlaneColorYellow = 4;
        private const int PlaneColorGray = 5;
        private const int PlaneColorLightCyan = 6;
        private const int PlaneColorLightMagenta = 7;
        private const int PlaneColorLightYellow = 8;
        private const int PlaneColorLightGray = 9;
        private const int PlaneColorLighterCyan = 10;
        private const int PlaneColorLighterMagenta = 11;
        private const int PlaneColorRed = 13;
        private const int PlaneColorGreen = 14;
        private const int PlaneColorBlue = 15;
        private const int PlaneColorViolet = 16;

        private const int ColorSpaceUndefined = -1;
        private const int ColorSpaceRGB = 1;
        private const int ColorSpaceCMYK = 2;
        private const int ColorSpaceLab = 3;
        private const int ColorSpaceCMY = 4;
        private const int ColorSpaceGrey = 5;

        /// <summary>
        /// Colour mode codes read by CalculateColorMode; any other value becomes Undefined there.
        /// </summary>
        private const int ColorModeBlackAndWhite = 0;
        private const int ColorModeGreyScale = 1;
        private const int ColorModeColor = 2;

        internal const int IDF_BMP = 1;
        internal const int IDF_JPEG = 2;
        internal const int IDF_JPEG2K = 3;
        internal const int IDF_TIFF = 4;
        internal const int IDF_BIGTIFF = 5;
        internal const int IDF_GIF = 6;
        internal const int IDF_PDF = 7;
        internal const int IDF_POSTSCRIPT = 8;
        internal const int IDF_IFF = 9;
        internal const int IDF_TGA = 10;
        internal const int IDF_PCX = 11;
        internal const int IDF_PCD = 12;
        internal const int IDF_PNG = 13;
        internal const int IDF_LDF = 14;

        /// <summary>
        /// Legend position codes read by CalculateLegendLocation; -1 and any code not listed here
        /// both become NotDetermined.
        /// </summary>
        private const int LegendPositionNotDetermined = -1;
        private const int LegendPositionUnknown = 0;
        private const int LegendPositionLeftTop = 1;
        private const int LegendPositionRightTop = 2;
        private const int LegendPositionLeftBottom = 3;
        private const int LegendPositionRightBottom = 4;

        internal const int StructureTypeError = -1;
        internal const int StructureTypeRaster = 1;
        internal const int StructureTypeHpgl = 2;
        internal const int StructureTypePs = 3;
        internal const int StructureTypePdf = 4;
        internal const int StructureTypeDwf = 5;
        /// <summary>
        /// Number of ColorSpaceInfo slots that CopyPageDetailsBase reads. Slot i is named by
        /// ColorSpaceValue[i], so that array must have at least this many entries.
        /// </summary>
        internal const int NumberOfColorSpaceInfo = 4;
        internal const int NumberOfPens = 256;
        /// <summary>
        /// Fixed by the marshalled array sizes of LantavoCoverageStruct, where SizeConst is 16.
        /// </summary>
        internal const int NumberOfPlaneEntries = 16;

        internal const int CurrentInterfaceVersion = 2;

        /* DEFAULT VALUES */

        private const double DefaultResolution = 300.0;

        /* these constants ARE available via the public GFF interface */
        // for some odd reason, unnamed enumerations cannot be resolved by NAnt
        // so we'll have to remember the following magic numbers

        private const int ScannerStateUnknown = 0;
        /// <summary>
        /// Hardware status codes read by CopyScannerStatus. ScannerStateUnknown has no case of its
        /// own and reaches the default branch, which gives Unknown.
        /// </summary>
        private const int ScannerStateOK = 1;
        private const int ScannerBecomingReady = 2;
        private const int ScannerPaperJam = 3;
        private const int ScannerPowerSave = 4;
        private const int ScannerPowerDown = 5;
        private const int ScannerBusy = 6;
        private const int ScannerVersionConflict = 7;
        private const int ScannerNotAvailable = 8;
        private const int ScannerAdjusting = 9;
        private const int ScannerLowerDocu = 10;
        private const int ScannerUndefinedError = 99;

        /// <summary>
        /// Paper status codes read by CopyScannerStatus. PaperUnknown has no case of its own and
        /// ends in the default branch, which gives Unknown.
        /// </summary>
        private const int PaperUnknown = 0;
        private const int PaperNone = 1;
        private const int PaperLoading = 2;
        private const int PaperChanged = 3;
        private const int PaperLoaded = 4;
        private const int PaperNotRecognized = 5;
        private const int PaperEndOfMedia = 6;

        /// <summary>
        /// Button codes read by CopyScannerStatus. ScannerButtonUnknown falls to the default
        /// branch, which gives Unknown.
        /// </summary>
        private const int ScannerButtonUnknown = 0;
        private const int ScannerButtonNone = 1;
        private const int ScannerButtonScanRequest = 2;

        /// <summary>
        /// Takes the numeric exception code as it is and hands the message text to the error
        /// object's ParseParameter, which decides how the text is split up.
        /// </summary>
        [LantavoTraceEntryExit]
        internal static void CopyGraphicsEngineError(LantavoSizeDetectPageInfoReturnError pageData, LantavoGraphicsEngineError graphicsEngineError) {
            graphicsEngineError.ExceptionNumber = pageData.ExceptionNumber;
            graphicsEngineError.ParseParameter(pageData.ExceptionMessage);
        }

        /// <summary>
        /// Fills the shared page fields first, then attaches a fresh
        /// LantavoPageGraphicsEngineError, replacing any earlier one on the detail, and copies the
        /// error into it.
        /// </summary>
        [LantavoTraceEntryExit]
        internal static void CopyPageDetailsError(LantavoSizeDetectPageInfoReturnError pageData, LantavoPageDetail pageDetail, LantavoFileType fileType, bool wasExtendedSizeDetect, bool detectColorMode) {
            CopyPageDetailsBase(pageData.Base, pageDetail, fileType, wasExtendedSizeDetect, detectColorMode);
            pageDetail.PageGraphicsEngineError = new LantavoPageGraphicsEngineError();
            CopyGraphicsEngineError(pageData, pageDetail.PageGraphicsEngineError);
        }

        /// <summary>
        /// Copies the shared fields and the font substitution list. Unlike the Postscript variant,
        /// it does not copy DocumentSize.
        /// </summary>
        [LantavoTraceEntryExit]
        internal static void CopyPageDetailsPdf(LantavoSizeDetectPageInfoReturnPostscript pageData, LantavoPdfPageDetail pageDetail, LantavoFileType fileType, bool wasExtendedSizeDetect, bool detectColorMode) {
            CopyPageDetailsBase(pageData.Base, pageDetail, fileType, wasExtendedSizeDetect, detectColorMode);
            CopyFontInfo(pageData.FontReplaced, pageDetail.Fonts);
            // This must follow CopyPageDetailsBase, which resets ScanPassCache to string.Empty. A
            // null or empty engine value leaves that empty string in place, and any other value is
            // stored without leading or trailing white space.
            if (!string.IsNullOrEmpty(pageData.ScanPassCache)) {
                pageDetail.ScanPassCache = pageData.ScanPassCache.Trim();
            }
        }

        /// <summary>
        /// Copies the shared fields, the document rectangle unchanged through CopySize, the font
        /// substitutions and the trimmed scan-pass cache.
        /// </summary>
        [LantavoTraceEntryExit]
        internal static void CopyPageDetailsPostscript(LantavoSizeDetectPageInfoReturnPostscript pageData, LantavoPostscriptPageDetail pageDetail, LantavoFileType fileType, bool wasExtendedSizeDetect, bool detectColorMode) {
            CopyPageDetailsBase(pageData.Base, pageDetail, fileType, wasExtendedSizeDetect, detectColorMode);
            CopySize(pageData.DocumentSize, pageDetail.DocumentSize);
            CopyFontInfo(pageData.FontReplaced, pageDetail.Fonts);
            if (!string.IsNullOrEmpty(pageData.ScanPassCache)) {
                pageDetail.ScanPassCache = pageData.ScanPassCache.Trim();
            }
        }

        /// <summary>
        /// Copies the raster and vector flags, the target resolution and the two HPGL flags on top
        /// of the shared fields.
        /// </summary>
        [LantavoTraceEntryExit]
        internal static void CopyPageDetailsHpgl(LantavoSizeDetectPageInfoReturnHpgl pageData, LantavoHpglPageDetail pageDetail, LantavoFileType fileType, bool wasExtendedSizeDetect, bool detectColorMode) {
            CopyPageDetailsBase(pageData.Base, pageDetail, fileType, wasExtendedSizeDetect, detectColorMode);
            pageDetail.HasRasterContents = pageData.ContainsRaster;
            pageDetail.HasVectorContents = pageData.ContainsVector;
            pageDetail.TargetResolution = pageData.TargetResolution;
            pageDetail.IsMergeControlSeen = pageData.IsMergeControlSeen;
            pageDetail.IsNoNegativeMotion = pageData.IsNoNegativeMotion;
            // A NaN or infinite resolution from the engine is replaced by 0.0, so the detail
            // always holds a finite number.
            if (double.IsNaN(pageDetail.TargetResolution) || double.IsInfinity(pageDetail.TargetResolution)) {
                pageDetail.TargetResolution = 0.0;
            }
        }

        /// <summary>
        /// DWF pages carry nothing beyond the shared fields.
        /// </summary>
        [LantavoTraceEntryExit]
        internal static void CopyPageDetailsDwf(LantavoSizeDetectPageInfoReturnDwf pageData, LantavoDwfPageDetail pageDetail, LantavoFileType fileType, bool wasExtendedSizeDetect, bool detectColorMode) {
            CopyPageDetailsBase(pageData.Base, pageDetail, fileType, wasExtendedSizeDetect, detectColorMode);
        }

        /// <summary>
        /// Copies the pixel size and the inked pixel rectangle, then sets the resolution. From
        /// these it recomputes the millimetre Size and InkedArea that CopyPageDetailsBase had
        /// already filled.
        /// </summary>
        [LantavoTraceEntryExit]
        internal static void CopyPageDetailsRaster(LantavoSizeDetectPageInfoReturnRaster pageData, LantavoRasterPageDetail pageDetail, LantavoFileType fileType, bool wasExtendedSizeDetect, bool detectColorMode) {
            CopyPageDetailsBase(pageData.Base, pageDetail, fileType, wasExtendedSizeDetect, detectColorMode);
            pageDetail.SizePixel.Width = pageData.SizePixelX;
            pageDetail.SizePixel.Height = pageData.SizePixelY;
            pageDetail.InkedAreaPixel.Size.Width = pageData.InkedSizePixelX;
            pageDetail.InkedAreaPixel.Size.Height = pageData.InkedSizePixelY;
            pageDetail.InkedAreaPixel.Position.Left = pageData.InkedOffsetPixelX;
            pageDetail.InkedAreaPixel.Position.Top = pageData.InkedOffsetPixelY;
            // If BitsPerSample lies outside 0 to 255, Convert.ToByte throws an OverflowException.
            pageDetail.BitsPerSample = Convert.ToByte(pageData.BitsPerSample);
            pageDetail.Resolution.AspectRatio = pageData.AspectRatio;
            // Both resolutions must be positive to be used. Otherwise both are replaced, even when
            // one of them is valid: horizontal becomes 300 dpi and vertical becomes 300 ×
            // AspectRatio. For example, ResolutionX = 0 with AspectRatio 2.0 gives 300 and 600
            // dpi, and an aspect ratio of 0.0 gives 300 and 300.
            if (pageData.ResolutionX > 0 && pageData.ResolutionY > 0) {
                pageDetail.Resolution.HorizontalDpi = pageData.ResolutionX;
                pageDetail.Resolution.VerticalDpi = pageData.ResolutionY;
            } else {
                pageDetail.Resolution.HorizontalDpi = DefaultResolution;
                // if no Y resolution specified, we rely on aspect ratio
                if (pageDetail.Resolution.AspectRatio == 0.0) {
                    pageDetail.Resolution.VerticalDpi = DefaultResolution;
                } else {
                    pageDetail.Resolution.VerticalDpi = DefaultResolution * pageDetail.Resolution.AspectRatio;
                }
            }
            // These two lines overwrite the Size and InkedArea set by CopyPageDetailsBase with
            // values converted from pixels at the resolution chosen above.
            pageDetail.Size = pageDetail.SizePixel.ToMillimeterSize(pageDetail.Resolution);
            pageDetail.InkedArea = pageDetail.InkedAreaPixel.ToMillimeterRectangle(pageDetail.Resolution);
            if (wasExtendedSizeDetect) {
                if (pageDetail.InkedArea.Area == 0.0) {
                    pageDetail.InkedArea.Size.Update(1.0, 1.0);
                }
            }
        }

        /// <summary>
        /// Copies the total and non-white coverage and appends one LantavoPlaneCoverage for each
        /// recognised plane. All 16 slots are walked in order, and PlaneColor[i] names the plane
        /// whose value is PlaneCoverage[i]. The collection is appended to, not cleared.
        /// LastPrintedAt is stamped with the local time of this call, not a time from the engine.
        /// </summary>
        [LantavoTraceEntryExit]
        internal static void CopyAccountingData(LantavoCoverageStruct costTrackingDetails, LantavoCostTrackingData costTracking) {
            costTracking.Coverage = costTrackingDetails.Coverage;
            costTracking.NonwhiteCoverage = costTrackingDetails.NonwhiteCoverage;
            for (int i = 0; i < NumberOfPlaneEntries; i++) {
                // A slot whose code maps to None, such as 0, 12 or any unknown code, is skipped,
                // so PlaneCoverages holds only recognised planes.
                LantavoColorantColor planeColor = MapPlaneColor(costTrackingDetails.PlaneColor[i]);
                if (planeColor != LantavoColorantColor.None) {
                    costTracking.PlaneCoverages.Add(new LantavoPlaneCoverage(planeColor, costTrackingDetails.PlaneCoverage[i]));
                }
            }
            costTracking.LastPrintedAt = DateTime.Now;
        }

        /// <summary>
        /// Fields are filled according to the structure's Version. Below 1, the status object is
        /// left entirely untouched. Version 1 fills document, hardware and button status, version 2
        /// adds the firmware version, and version 3 or higher adds the serial number.
        /// </summary>
        [LantavoTraceEntryExit]
        internal static void CopyScannerStatus(LantavoScannerStatusReturn statusReturn, LantavoScannerStatus status) {
            if (statusReturn.Version >= 1) {
                switch (statusReturn.PaperStatus) {
                    case PaperLoading:
                        status.DocumentStatus = LantavoScannerDocumentStatus.Loading;
                        break;
                    case PaperLoaded:
                        status.DocumentStatus = LantavoScannerDocumentStatus.Loaded;
                        break;
                    case PaperNone:
                        status.DocumentStatus = LantavoScannerDocumentStatus.Empty;
                        break;
                    case PaperNotRecognized:
                        status.DocumentStatus = LantavoScannerDocumentStatus.Unrecognizeable;
                        break;
                    case PaperChanged:
                        status.DocumentStatus = LantavoScannerDocumentStatus.Changed;
                        break;
                    case PaperEndOfMedia:
                        status.DocumentStatus = LantavoScannerDocumentStatus.EndOfMedia;
                        break;
                    default:
                        status.DocumentStatus = LantavoScannerDocumentStatus.Unknown;
                        break;
                }
                switch (statusReturn.Status) {
                    case ScannerStateOK:
                        status.HardwareStatus = LantavoScannerHardwareStatus.Ready;
                        break;
                    case ScannerPaperJam:
                        status.HardwareStatus = LantavoScannerHardwareStatus.PaperJam;
                        break;
                    case ScannerPowerSave:
                    // Power save and power down both report PowerDown.
                    case ScannerPowerDown:
                        status.HardwareStatus = LantavoScannerHardwareStatus.PowerDown;
                        break;
                    case ScannerNotAvailable:
                        status.HardwareStatus = LantavoScannerHardwareStatus.NotAvailable;
                        break;
                    case ScannerUndefinedError:
                    // An undefined error and a version conflict both report Error.
                    case ScannerVersionConflict:
                        status.HardwareStatus = LantavoScannerHardwareStatus.Error;
                        break;
                    case ScannerBusy:
                        status.HardwareStatus = LantavoScannerHardwareStatus.Busy;
                        break;
                    case ScannerBecomingReady:
                    // Becoming ready and adjusting both report BecomingReady.
                    case ScannerAdjusting:
                        status.HardwareStatus = LantavoScannerHardwareStatus.BecomingReady;
                        break;
                    case ScannerLowerDocu:
                        status.HardwareStatus = LantavoScannerHardwareStatus.NotInWorkableState;
                        break;
                    default:
                        status.HardwareStatus = LantavoScannerHardwareStatus.Unknown;
                        break;
                }
                switch (statusReturn.ButtonStatus) {
                    case ScannerButtonNone:
                        status.ButtonStatus = LantavoScannerButtonStatus.None;
                        break;
                    case ScannerButtonScanRequest:
                        status.ButtonStatus = LantavoScannerButtonStatus.ScanRequest;
                        break;
                    default:
                        status.ButtonStatus = LantavoScannerButtonStatus.Unknown;
                        break;
                }
                if (statusReturn.Version >= 2) {
                    // The firmware text sits in a fixed char buffer ended by a NUL. Only the
                    // characters before the first '\0' are kept, or the whole buffer if there is
                    // none. For example, "1.2\0\0…" gives "1.2".
                    int endpos = Array.IndexOf(statusReturn.FirmwareVersion, '\0');
                    endpos = endpos == -1 ? statusReturn.FirmwareVersion.Length : endpos;
                    status.FirmwareVersion = new string(statusReturn.FirmwareVersion, 0, endpos);
                }
                if (statusReturn.Version >= 3) {
                    // Same NUL-terminated decoding as the firmware version, applied to the serial
                    // number buffer.
                    int endpos = Array.IndexOf(statusReturn.SerialNumber, '\0');
                    endpos = endpos == -1 ? statusReturn.SerialNumber.Length : endpos;
                    status.SerialNumber = new string(statusReturn.SerialNumber, 0, endpos);
                }
            }
        }

        /// <summary>
        /// Fills the fields shared by every page kind. It is called first by each CopyPageDetails*
        /// method, which may then overwrite some of these fields.
        /// </summary>
        [LantavoTraceEntryExit]
        private static void CopyPageDetailsBase(LantavoSizeDetectPageInfoReturnBase pageData, LantavoPageDetail pageDetail, LantavoFileType fileType, bool wasExtendedSizeDetect, bool detectColorMode) {
            // The page size is used only when both dimensions are positive. Otherwise the inked
            // area's width and height stand in, for example width 210 with height 0 takes both
            // values from the inked area. Only the size is taken; the inked area's position is
            // not.
            if (pageData.Size.Width > 0.0 && pageData.Size.Height > 0.0) {
                pageDetail.Size.Width = pageData.Size.Width;
                pageDetail.Size.Height = pageData.Size.Height;
            } else {
                pageDetail.Size.Width = pageData.InkedArea.Width;
                pageDetail.Size.Height = pageData.InkedArea.Height;
            }
            CopySize(pageData.InkedArea, pageDetail.InkedArea);
            pageDetail.ColorMode = CalculateColorMode(pageData.ColorMode, fileType, detectColorMode);
            pageDetail.Copies = pageData.NumberOfCopies;
            pageDetail.PageIndex = pageData.PageIndex;
            pageDetail.Coverage = pageData.Coverage;
            pageDetail.LegendLocation = CalculateLegendLocation(pageData.LegendPosition);
            // An empty or null title keeps whatever Title the detail already had.
            if (!string.IsNullOrEmpty(pageData.PageTitle)) {
                pageDetail.Title = pageData.PageTitle;
            }
            // ColorSpaceInfo is positional: slot i means ColorSpaceValue[i], so a found slot 2
            // adds an Rgb entry. Entries are appended in slot order, together with whether an ICC
            // profile is embedded.
            for (int i = 0; i < NumberOfColorSpaceInfo; i++) {
                if (pageData.ColorSpaceInfo[i].found) {
                    LantavoColorSpaceInfo si = new LantavoColorSpaceInfo();
                    si.EmbeddedProfileAvailable = pageData.ColorSpaceInfo[i].hasIcc;
                    si.ColorSpace = ColorSpaceValue[i];
                    pageDetail.ColorSpaceInfos.Add(si);
                }
            }
            // With extended size detection, a zero-area inked area is widened to 1×1 so later code
            // never sees an empty area.
            if (wasExtendedSizeDetect) {
                if (pageDetail.InkedArea.Area == 0.0) {
                    pageDetail.InkedArea.Size.Update(1.0, 1.0);
                }
            }
            // Cleared here so that page kinds without a cache end up with an empty string. The PDF
            // and Postscript callers set their own value afterwards.
            pageDetail.ScanPassCache = string.Empty;
        }

        #region CalculateColorMode

        /// <summary>
        /// Maps the engine colour-mode code to LantavoColorMode. Codes other than 0, 1 and 2
        /// become Undefined.
        /// </summary>
        private static LantavoColorMode CalculateColorMode(int dataColorMode, LantavoFileType fileType, bool detectColorMode) {
            /* PDL file types PS, PDF, PCL, XL, VPS */
            /*
             * The following table shows the values,
             * that are returned for the detected color mode
             * for each file type when color mode detection is not switched on.
             * 
             * | FileType           | Undefined | Black and White | Greyscale | Color |
             * | PDL                |           |                 |           | X     |
             * 
             * The above table holds for inputs available through
             * API's that have multiple file types, i.e STARMapi or STARMlw.
             * For inputs that come from jobs submitted through the command line
             * version of the STARConverter, the file type is always a raster one.
             * So, in this case, we need to arrive at the same type of detected color mode
             * as we do when the file is a PDL file, i.e. also return Color,
             * no matter, whether the color mode detection is set or not.
             */
            LantavoColorMode colorMode;
            switch (dataColorMode) {
                case ColorModeColor:
                    colorMode = LantavoColorMode.Color;
                    break;
                case ColorModeGreyScale:
                    colorMode = LantavoColorMode.GreyScale;
                    break;
                case ColorModeBlackAndWhite:
                    colorMode = LantavoColorMode.BlackAndWhite;
                    break;
                default:
                    colorMode = LantavoColorMode.Undefined;
                    break;
            }
            // With detection switched off, a Raster file type always reports Color whatever code
            // the engine sent, for example code 0 becomes Color. Other file types keep the mapped
            // value.
            if (!detectColorMode && fileType == LantavoFileType.Raster) {
                colorMode = LantavoColorMode.Color;
            }
            if (detectColorMode) {
                LantavoTracer.TraceInfo("Detected {0} for file type {1}.", colorMode, fileType);
            } else {
                LantavoTracer.TraceInfo("Detected {0} for file type {1} (although detection is switched off).", colorMode, fileType);
            }
            return colorMode;
        }

        #endregion

        #region CalculateLegendLocation

        /// <summary>
        /// Maps the engine's legend position code to a corner. Both -1 and any code with no
        /// constant give NotDetermined, while 0 gives Unknown.
        /// </summary>
        private static LantavoCorner CalculateLegendLocation(int dataLegendPosition) {
            LantavoCorner legendLocation;
            switch (dataLegendPosition) {
                case LegendPositionLeftTop:
                    legendLocation = LantavoCorner.LeftTop;
                    break;
                case LegendPositionRightTop:
                    legendLocation = LantavoCorner.RightTop;
                    break;
                case LegendPositionLeftBottom:
                    legendLocation = LantavoCorner.LeftBottom;
                    break;
                case LegendPositionRightBottom:
                    legendLocation = LantavoCorner.RightBottom;
                    break;
                case LegendPositionUnknown:
                    legendLocation = LantavoCorner.Unknown;
                    break;
                case LegendPositionNotDetermined:
                default:
                    legendLocation = LantavoCorner.NotDetermined;
                    break;
            }
            return legendLocation;
        }

        #endregion

        /// <summary>
        /// Colour space for each ColorSpaceInfo slot, in the engine's slot order.
        /// CopyPageDetailsBase indexes it by slot number, so reordering it would relabel detected
        /// colour spaces.
        /// </summary>
        private static readonly LantavoColorSpace[] ColorSpaceValue = {
            LantavoColorSpace.Lab,
            LantavoColorSpace.Grey,
            LantavoColorSpace.Rgb,
            LantavoColorSpace.Photo_YCC
        };

        /// <summary>
        /// Copies position and size field by field into an existing rectangle, with no unit
        /// conversion.
        /// </summary>
        private static void CopySize(LantavoSizeDetectRectangle size, LantavoMillimeterRectangle rectangle) {
            rectangle.Position.Left = size.Left;
            rectangle.Position.Top = size.Top;
            rectangle.Size.Width = size.Width;
            rectangle.Size.Height = size.Height;
        }

        // this parses info of the notation: "<name>\t<replacename>\t<name>\t<replacename>..."
        // eg: "PSMSaga L SA\tMS PMincho\tCD Symbol\tSymbol"
        private static void CopyFontInfo(string fontInfo, TrackableCollection<LantavoFont> fontData) {
            // Tokens are consumed in pairs of font name and replacement. An odd token count throws
            // an ArgumentException, but only after the earlier pairs were already added. For
            // example, "A\tB\t" splits into "A", "B" and "" and throws, with A→B already added,
            // while the four-token example above adds two fonts.
            if (!string.IsNullOrEmpty(fontInfo)) {
                char[] separators = { '\t' };
                IEnumerator enumerator = fontInfo.Split(separators).GetEnumerator();
                while (enumerator.MoveNext()) {
                    string fontName = (string)enumerator.Current;

                    if (!enumerator.MoveNext()) {
                        throw new ArgumentException("Font info does not have odd number of separators");
                    }

                    string replacementName = (string)enumerator.Current;
                    fontData.Add(new LantavoFont { Name = fontName, ReplaceFontName = replacementName });
                }
            }
        }

        /// <summary>
        /// Translates one plane code. None covers both 0 and every unlisted value, and
        /// CopyAccountingData uses None to skip the plane.
        /// </summary>
        private static LantavoColorantColor MapPlaneColor(int value) {
            LantavoColorantColor plane = default(LantavoColorantColor);
            switch (value) {
                case PlaneColorBlack:
                    plane = LantavoColorantColor.Black;
                    break;
                case PlaneColorCyan:
                    plane = LantavoColorantColor.Cyan;
                    break;
                case PlaneColorMagenta:
                    plane = LantavoColorantColor.Magenta;
                    break;
                case PlaneColorYellow:
                    plane = LantavoColorantColor.Yellow;
                    break;
                case PlaneColorGray:
                    plane = LantavoColorantColor.Gray;
                    break;
                case PlaneColorLightCyan:
                    plane = LantavoColorantColor.LightCyan;
                    break;
                case PlaneColorLightMagenta:
                    plane = LantavoColorantColor.LightMagenta;
                    break;
                case PlaneColorLightYellow:
                    plane = LantavoColorantColor.LightYellow;
                    break;
                case PlaneColorLightGray:
                    plane = LantavoColorantColor.LightGray;
                    break;
                case PlaneColorLighterCyan:
                    plane = LantavoColorantColor.LighterCyan;
                    break;
                case PlaneColorLighterMagenta:
                    plane = LantavoColorantColor.LighterMagenta;
                    break;
                case PlaneColorRed:
                    plane = LantavoColorantColor.Red;
                    break;
                case PlaneColorGreen:
                    plane = LantavoColorantColor.Green;
                    break;
                case PlaneColorBlue:
                    plane = LantavoColorantColor.Blue;
                    break;
                case PlaneColorViolet:
                    plane = LantavoColorantColor.Violet;
                    break;
                case PlaneColorUndefined:
                default:
                    plane = LantavoColorantColor.None;
                    break;
            }
            return plane;
        }
    }
}
