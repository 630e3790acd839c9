/*
 * Builds the text setup strings that drive the graphics engine for a scan.
 * GetGraphicsEngineScanParameter produces the scanner start parameters: colour bits,
 * automatic-size flags, dpi, pixel sizes, optional hardware options and what happens to the
 * original after the scan. GetGraphicsEngineSetupScanProcessing produces the processing chain, one
 * entry per line: deskew, config group, scaling, invert, mirror, border, label and output. Both
 * resolve the scan resolution with the same CalculateUsedResolution call on OutputResolution *
 * ScalingFactor, so the processing scale factors start from the dpi the scan was started with. The
 * remaining helpers return gff parameter fragments from scanner info, each non-empty part ending
 * in a space.
 */
using System;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Scanner;

namespace De.Lantavo.GraphicsEngine.ManagedCore
{
    /// <summary>
    /// Helper for passing Scan setup to Graphics Engine.
    /// </summary>
    public static class LantavoGraphicsEngineSetupCreatorScan
    {
        /// <summary>
        /// Return whole Scan/Stamp scan process setup.
        /// </summary>
        /// <param name="scanRequest">Scan request.</param>
        /// <param name="scanner">Scanner info.</param>
        /// <param name="outputFileName">Name of (single page) output file.</param>
        /// <returns>Nonempty, whole Scan/Stamp scan process setup string.</returns>
        public static string GetGraphicsEngineSetupScanProcessing(LantavoScanRequest scanRequest,
            LantavoScannerInfo scanner, string outputFileName)
        {
            // Both arguments are checked before any of their properties are read; outputFileName
            // is not checked here.
            if (scanRequest == null) { throw new ArgumentNullException("scanRequest"); }
            if (scanner == null) { throw new ArgumentNullException("scanner"); }

            // Accumulates the processing entries in the order they are added, each followed by
            // Environment.NewLine except the final output entry.
            string graphicsEngineScanConfig = string.Empty;

            // Any ArgumentOutOfRangeException raised by the helper calls below is rethrown as an
            // ArgumentException for scanRequest, with the original as inner exception.
            try
            {

                // When requested, deskew is the first entry, ahead of the config group and all
                // scaling.
                if (scanRequest.DoDeskew)
                {
                    graphicsEngineScanConfig += "/auto_deskew" + Environment.NewLine;
                }

                   // General:
                string configPara =
                LantavoGraphicsEngineParameterCreator.CreateParameterString("bits",
                   LantavoGraphicsEngineParameterConverter.ConvertColorModeToRenderBits(
                                scanRequest.ColorMode, LantavoColorManagementColorSpace.Rgb)) +
                 LantavoGraphicsEngineParameterCreator.CreateParameterString("planes", 1);

                // The config group carries the bit depth derived from the colour mode for the RGB
                // colour space, and a plane count of 1.
                graphicsEngineScanConfig
                    += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("config", configPara)
                      + Environment.NewLine;

                // Additional Configuration:
                // Use additional task for scaling due to anisotropic scanner resolutions:

                if (scanRequest.ScalingFactor <= 0)
                {
                    // A zero or negative factor is rejected before it reaches the resolution and
                    // scale calculations. This ArgumentException passes through the catch below
                    // unchanged, because that catch handles only ArgumentOutOfRangeException.
                    throw new ArgumentException("ScalingFactor null or negative", "scanRequest");
                }
                // The scanner picks the resolution it will really use for the oversampled request,
                // and X and Y may differ. For example, output 300 with factor 2 requests 600, and
                // the scanner may answer 600 x 400.
                LantavoScannerResolutionTuple resulutionOfScan =
                    scanner.Resolution.CalculateUsedResolution(scanRequest.OutputResolution * scanRequest.ScalingFactor);
                // The larger axis is the common base. The uniform factor is OutputResolution / max
                // * ScalingFactor: 300 / 600 * 2 = 1.0. If the scanner instead answered 400 x 400,
                // the factor would be 300 / 400 * 2 = 1.5.
                double resultOfScanMax = Math.Max(resulutionOfScan.X, resulutionOfScan.Y);
                                // Resulting resolution is 1.0 * OuptutResolution
                double factorForScalingFromScanResultResolutionToRequestedResolution =
                    (scanRequest.OutputResolution / resultOfScanMax) * scanRequest.ScalingFactor;

                // For unequal axes, each axis is first scaled by max / axis so both reach the
                // larger resolution. With 600 x 400 that is 1.0 for X and 1.5 for Y, after which
                // the image is stamped as 600 dpi. Equal axes skip both entries.
                if (resulutionOfScan.X != resulutionOfScan.Y)
                {
                    graphicsEngineScanConfig
                        += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupScaleByFactor(
                                resultOfScanMax / resulutionOfScan.X, resultOfScanMax / resulutionOfScan.Y)
                          + Environment.NewLine;

                    // change the resolution of the image before it is saved:
                    graphicsEngineScanConfig
                        += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupResolutionString(
                            new LantavoResolution(resultOfScanMax)) + Environment.NewLine;
                }

                // This uniform scale always runs, taking the image from the scanned (or equalised)
                // resolution to the requested one.
                graphicsEngineScanConfig
                    += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupScaleByFactor(
                        factorForScalingFromScanResultResolutionToRequestedResolution) +
                    Environment.NewLine;

                // change the resolution of the image before it is saved:
                graphicsEngineScanConfig +=
                    LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupResolutionString(
                        new LantavoResolution(scanRequest.OutputResolution)) + Environment.NewLine;

                // Inversion is added after scaling and the resolution entry, only when requested.
                if (scanRequest.DoInvert)
                {
                    graphicsEngineScanConfig
                        += "/invert" + Environment.NewLine;
                }

                // The mirror entry always gets Rotate90 along with the requested mirroring; what
                // the helper emits for no mirroring is decided there.
                graphicsEngineScanConfig
                    += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupMirror(
                        scanRequest.Mirroring, LantavoRotation.Rotate90) + Environment.NewLine;


                // Margins are converted at the output resolution, because by this point the image
                // has already been scaled to that resolution.
                graphicsEngineScanConfig
                    += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupBorderString(scanRequest.Margins,
                        new LantavoResolution(scanRequest.OutputResolution)) + Environment.NewLine;

                // Add top label only if necessary:
                if (!string.IsNullOrEmpty(scanRequest.TopLabel))
                {
                    // The label group is added only for a non-null, non-empty TopLabel, so an
                    // absent label leaves no entry at all.
                    graphicsEngineScanConfig
                        += GetGraphicsEngineSetupLabel(scanRequest.TopLabel, scanRequest.OutputResolution)+ Environment.NewLine;
                }
            }
            catch (ArgumentOutOfRangeException e)
            {
                // Narrows range errors from the parameter helpers to an argument error on the
                // request, while keeping the cause as inner exception.
                throw new ArgumentException("scanRequest invalid", "scanRequest", e);
            }

            // Set the output file:
            if (scanRequest.IsPreviewScan)
            {
                // A preview scan replaces everything accumulated above with the single dummy
                // output entry. The earlier steps still ran, so an invalid request fails even for
                // a preview, and outputFileName is ignored.
                graphicsEngineScanConfig = "/out_dummy";
            }
            else
            {
                // For a real scan, the write entry uses the given file name and the scanner's ICC
                // file. It is appended without a trailing newline, so it is the last entry.
                graphicsEngineScanConfig
                    += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupPgfWrite(outputFileName, scanner.IccFile);

            }

            // The string is non-empty in every path, since both the preview and write branches add
            // text.
            return graphicsEngineScanConfig;
        }

        /// <summary>
        /// Builds the top label group. The scale and offset grow linearly with the output
        /// resolution: at 300 dpi, scale is 300 / 70, about 4.29, and image_ofs is 30. The foot-out
        /// fragment is written literally with its own trailing space, not through
        /// CreateParameterString.
        /// </summary>
        private static string GetGraphicsEngineSetupLabel(string text, double outputResolution)
        {
            string labelConfig = LantavoGraphicsEngineParameterCreator.CreateParameterString
                ("text", text) +
             LantavoGraphicsEngineParameterCreator.CreateParameterString("text_border", "top") +
             "/text_foot_out=all=N " +
             LantavoGraphicsEngineParameterCreator.CreateParameterString("xalign", "left") +
             LantavoGraphicsEngineParameterCreator.CreateParameterString("render_size", 50) +
             LantavoGraphicsEngineParameterCreator.CreateParameterString("scale", outputResolution / 70) +
             LantavoGraphicsEngineParameterCreator.CreateParameterString("image_ofs", outputResolution / 10);

            // All label parameters are wrapped in a single group, which the caller adds as one
            // line.
            return LantavoGraphicsEngineParameterCreator.CreateParameterGroup("win_label_border", labelConfig);
        }

        /// <summary>
        /// Simple String for start the Graphics Engine and Scan with given ScanRequest.
        /// </summary>
        /// <param name="scanRequest">Scan Request.</param>
        /// <param name="scanner">Scanner specific data.</param>
        /// <param name="scannerSpecific">User-configurable scanner settings.</param>
        /// <returns>String for start the Graphics Engine and Scan.</returns>
        public static string GetGraphicsEngineScanParameter(LantavoScanRequest scanRequest,
                 LantavoScannerInfo scanner, LantavoScannerSpecificSetting scannerSpecific)
        {
            // scannerSpecific is deliberately not checked here; a null value only omits the
            // hardware options further down.
            if (scanRequest == null) { throw new ArgumentNullException("scanRequest"); }
            if (scanner == null) { throw new ArgumentNullException("scanner"); }

            // Use auto/highest resolution for scan
            // => Required for scaling without quality loss
            LantavoScannerResolutionTuple resultingResolution =
                scanner.Resolution.CalculateUsedResolution(scanRequest.OutputResolution * scanRequest.ScalingFactor);
            // Unlike the processing setup, which can equalise unequal axes, starting a scan
            // requires the same resolution on both axes, so an anisotropic result stops here with
            // NotImplementedException.
            if (resultingResolution.X != resultingResolution.Y)
            {
                throw new NotImplementedException("Anisotropic scan resolution not supported yet.");
            }
            // Both axes are equal at this point; the resolution object is built only to convert
            // the requested scan size into pixels.
            LantavoResolution resolution = new LantavoResolution(resultingResolution.X, resultingResolution.Y);
            // Pixel sizes are taken at the scan resolution, not the output resolution. For
            // example, a width given at 600 dpi scan resolution yields twice the pixels it would
            // at 300.
            LantavoPixelSize scanSizeInPixels = scanRequest.ScanSize.ToPixelSize(resolution);

            // Only the Slow speed value turns the slow_scan flag on; any other speed sends false.
            bool useSlowScan = scanRequest.ScanSpeed == LantavoScanSpeed.Slow;

            // The base parameters are always sent. The document format fragment is empty for No
            // and for unknown values, and dpi uses the common axis value.
            string graphicsEngineScanConfig
                    = LantavoGraphicsEngineParameterCreator.CreateParameterString("bits",
                           LantavoGraphicsEngineParameterConverter.ConvertColorModeToRenderBits(scanRequest.ColorMode, LantavoColorManagementColorSpace.Rgb))+

                      LantavoGraphicsEngineParameterCreator.CreateParameterString("auto_x",
                             scanRequest.AutomaticWidth) +
                      LantavoGraphicsEngineParameterCreator.CreateParameterString("slow_scan", useSlowScan) +
                      LantavoGraphicsEngineParameterCreator.CreateParameterString("lin_uncertain", 
                            scanRequest.AutomaticHeight) +
                      LantavoGraphicsEngineParameterCreator.CreateParameterString("force_lin",
                            scanRequest.EnsureScanLength) +
                      CreateParameterString(scanRequest.DocumentFormatType) +
                      LantavoGraphicsEngineParameterCreator.CreateParameterString("dpi", resultingResolution.X);
            // An explicit height is sent only when the height is not automatic; with automatic
            // height the scanner gets only the lin_uncertain flag.
            if (scanRequest.AutomaticHeight == false)
            {
                graphicsEngineScanConfig += LantavoGraphicsEngineParameterCreator.CreateParameterString("ysize",
                            scanSizeInPixels.Height);
            }
            // With a fixed width, xsize and xsize_full both receive the same pixel width.
            if (scanRequest.AutomaticWidth == false)
            {
                graphicsEngineScanConfig += LantavoGraphicsEngineParameterCreator.CreateParameterString("xsize",
                            scanSizeInPixels.Width) +
                            LantavoGraphicsEngineParameterCreator.CreateParameterString("xsize_full",
                            scanSizeInPixels.Width);
            }

            // Hardware options are added only when user settings exist. Sharpness, brightness
            // (taken from Threshold) and contrast are sent as their integer casts, and read kind
            // may contribute nothing for Auto.
            if (scannerSpecific != null)
            {
                graphicsEngineScanConfig +=
                    LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_automatic_threshold_mode",
                     scannerSpecific.AutomaticThresholdMode) +
                    LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_remove_background",
                     scannerSpecific.RemoveBackground) +
                    LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_despeckle",
                     scannerSpecific.Despeckle) +
                    LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_sharpness",
                     (int)scannerSpecific.Sharpness) +
                    LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_brightness",
                     (int)scannerSpecific.Threshold) +
                    CreateParameterString(scannerSpecific.DorrelorScanOriginalType) +
                    LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_contrast",
                     (int)scannerSpecific.Contrast);

            }

            // Every colour mode disables the cache. Only in four-colour mode does a preview keep
            // the original loaded, presumably so the real scan can follow on the same sheet.
            if (scanRequest.ColorMode == LantavoColorMode.FourColor)
            {
                graphicsEngineScanConfig +=
                    LantavoGraphicsEngineParameterCreator.CreateParameterString("cache_enabled", false);

                if (scanRequest.IsPreviewScan)
                {
                    graphicsEngineScanConfig +=
                        LantavoGraphicsEngineParameterCreator.CreateParameterString("position_after_scan", "load");
                }
                else
                {
                    // Color scan: eject original when finished
                    graphicsEngineScanConfig +=
                        LantavoGraphicsEngineParameterCreator.CreateParameterString("position_after_scan", "eject") +
                        LantavoGraphicsEngineParameterCreator.CreateParameterString("rewind", 2);
                }
            }
            else
            {
                // In every other colour mode, the original is ejected with rewind 2 whether or not
                // this is a preview.
                graphicsEngineScanConfig +=
                    LantavoGraphicsEngineParameterCreator.CreateParameterString("cache_enabled", false) +
                    LantavoGraphicsEngineParameterCreator.CreateParameterString("position_after_scan", "eject") +
                    LantavoGraphicsEngineParameterCreator.CreateParameterString("rewind", 2);
            }

            // Parameters are concatenated with no separator added here; any spacing comes from
            // CreateParameterString.
            return graphicsEngineScanConfig;
        }

        /// <summary>
        /// Maps the original type to hw_read_kind: Text is 0, Photo is 1 and TextPhoto is 2. Auto
        /// sends nothing, leaving the choice to the scanner.
        /// </summary>
        private static string CreateParameterString(LantavoDorrelorScanOriginalType value)
        {
            switch (value)
            {
                case LantavoDorrelorScanOriginalType.Auto:
                    return string.Empty;

                case LantavoDorrelorScanOriginalType.Text:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_read_kind", 0);

                case LantavoDorrelorScanOriginalType.Photo:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_read_kind", 1);

                case LantavoDorrelorScanOriginalType.TextPhoto:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_read_kind", 2);

                default :
                    // An unlisted value is traced and yields an empty string, so the parameter is
                    // left out instead of failing the scan.
                    LantavoTracer.TraceError("Invalid '{0}: {1}", "value", value);
                    return string.Empty;
            }
        }

        /// <summary>
        /// Create Graphics Engine command line parameter string for given document format type.
        /// </summary>
        /// <param name="value">Document format type.</param>
        /// <returns>Graphics Engine parameter string for document format type.</returns>
        public static string CreateParameterString(LantavoDocumentFormatType value)
        {
            // Maps the document format to a paper-system index from 0 to 9 for sloppy size
            // detection. No sends nothing; A4 and A3 share their index with Letter and Tabloid, as
            // the case comments state.
            switch (value)
            {
                case LantavoDocumentFormatType.No:
                    return string.Empty;

                case LantavoDocumentFormatType.A4: // A4 equals Letter
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "sloppy_size_detection_paper_system", 0);

                case LantavoDocumentFormatType.A3: // A3 equals Tabloide
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "sloppy_size_detection_paper_system", 1);

                case LantavoDocumentFormatType.Legal:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "sloppy_size_detection_paper_system", 2);

                case LantavoDocumentFormatType.Executive:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "sloppy_size_detection_paper_system", 3);

                case LantavoDocumentFormatType.B5:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "sloppy_size_detection_paper_system", 4);

                case LantavoDocumentFormatType.B4:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "sloppy_size_detection_paper_system", 5);

                case LantavoDocumentFormatType.A5:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "sloppy_size_detection_paper_system", 6);

                case LantavoDocumentFormatType.A6:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "sloppy_size_detection_paper_system", 7);

                case LantavoDocumentFormatType.Postcard:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "sloppy_size_detection_paper_system", 8);

                case LantavoDocumentFormatType.Dsc:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "sloppy_size_detection_paper_system", 9);

                default :
                    // An unknown format is traced and omitted, as with the original type.
                    LantavoTracer.TraceError("Invalid '{0}: {1}", "value", value);
                    return string.Empty;
            }
        }

        /// <summary>
        /// Get part of gff String for general parameter.
        /// </summary>
        /// <param name="scannerInfo">Scanner info.</param>
        public static string GetGeneralParameterGffString(LantavoScannerInfo scannerInfo)
        {
            // A null scanner info gives an empty string. Otherwise it gives a max_mm group with
            // the maximum X and Y, followed by the scanner's general gff parameters, which may be
            // empty. MaximumSize itself is not null-checked here.
            return scannerInfo == null
                       ? string.Empty
                       : (LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                           "max_mm",
                           LantavoGraphicsEngineParameterCreator.CreateParameterString(
                               "x", scannerInfo.MaximumSize.X) +
                           LantavoGraphicsEngineParameterCreator.CreateParameterString(
                               "y", scannerInfo.MaximumSize.Y))) +
                         scannerInfo.GetGffGeneralParameters();
        }

        /// <summary>
        /// Get part of gff String for scanner parameter.
        /// </summary>
        /// <param name="scannerInfo">Scanner info.</param>
        public static string GetScannerParameterGffString(LantavoScannerInfo scannerInfo)
        {
            // Returns null, not an empty string, when the scanner info, its description, or either
            // size is missing. Callers must therefore handle null separately from an empty
            // fragment.
            return scannerInfo == null || scannerInfo.ScannerDescription == null ||
                   scannerInfo.MaximumSize == null || scannerInfo.MinimumSize == null
                       ? null
                       : LantavoGraphicsEngineParameterCreator.CreateParameterString(
                           "scanner_type", scannerInfo.GffScannerType) +
                         LantavoGraphicsEngineParameterCreator.CreateParameterString(
                           "vendor", scannerInfo.ScannerDescription.Vendor) +
                         LantavoGraphicsEngineParameterCreator.CreateParameterString(
                           "product", scannerInfo.ScannerDescription.Model) +
                         LantavoGraphicsEngineParameterCreator.CreateParameterString(
                           "max_width", scannerInfo.MaximumSize.X) +
                         LantavoGraphicsEngineParameterCreator.CreateParameterString(
                           "min_width", scannerInfo.MinimumSize.X) +
                         scannerInfo.GetGffAdditionalScannerParameters();
        }

        /// <summary>
        /// Get additional scanner parameter from ScanJobDefinition and add ending space.
        /// </summary>
        public static string GetGffAdditionalScannerJobParameters(this LantavoScannerInfo scannerInfo, string additionalJobParameter)
        {
            // Works as an extension method and tolerates a null scanner info through the
            // null-conditional access.
            string returnString = string.Empty;
            // The scanner's job parameters come first and get a trailing space only when
            // non-empty.
            if (!string.IsNullOrEmpty(scannerInfo?.GffAdditionalScannerJobParameters))
            {
                returnString = scannerInfo.GffAdditionalScannerJobParameters + " ";
            }
            if (!string.IsNullOrEmpty(additionalJobParameter))
            {
                // The caller's extra parameter follows, also space-terminated. For example, "a"
                // and "b" give "a b ", and with both empty the result is an empty string.
                returnString += additionalJobParameter + " ";
            }
            return returnString;
        }

        /// <summary>
        /// Get general gff/scanner parameter from ScanJobDefinition and add ending space.
        /// </summary>
        public static string GetGffGeneralParameters(this LantavoScannerInfo scannerInfo)
        {
            // Returns the general parameters with one trailing space, or an empty string when
            // scanner info is null or the value is empty, so concatenating callers need no checks.
            return !string.IsNullOrEmpty(scannerInfo?.GffGeneralParameters)
                    ? scannerInfo.GffGeneralParameters + " "
                    : string.Empty;
        }

        /// <summary>
        /// Get additional scanner parameters from ScanJobDefinition and add ending space.
        /// </summary>
        public static string GetGffAdditionalScannerParameters(this LantavoScannerInfo scannerInfo)
        {
            // Same rule for the additional scanner parameters; GetScannerParameterGffString
            // appends this as its last fragment.
            return !string.IsNullOrEmpty(scannerInfo?.GffAdditionalScannerParameters)
                    ? scannerInfo.GffAdditionalScannerParameters + " "
                    : string.Empty;
        }
    }
}
