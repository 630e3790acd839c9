/*
 * Builds the two text command sets a graphics engine receives for one scan: a scan parameter
 * string for the scan hardware and a newline-separated processing setup for after the scan, plus
 * scanner description strings. Both scan methods ask the scanner's resolution table for the used
 * resolution from the same request inputs, so the processing scale starts from the dpi the scan
 * was made at. Paper format and original type enums are mapped to numeric engine indices by the
 * local overloads. All output text is made through the engine's parameter creator and converter
 * helpers.
 */
using System;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Scanner
{
    public static class LantavoGraphicsEngineSetupCreatorScan
    {

        /// <summary>
        /// Appends processing steps in a fixed order: deskew, colour config, optional axis
        /// equalising, scale and resolution, invert, mirror, border, optional label. It then either
        /// replaces everything with the preview dummy output or appends the file write step. Only
        /// scanRequest and scanner are null-checked; outputFileName is passed on as given.
        /// </summary>
        public static string GetGraphicsEngineSetupScanProcessing(LantavoScanRequest scanRequest,
            LantavoScannerInfo scanner, string outputFileName)
        {
            if (scanRequest == null) throw new ArgumentNullException(nameof(scanRequest));
            if (scanner == null) throw new ArgumentNullException(nameof(scanner));


            // Accumulates one engine command per line; each step adds its own Environment.NewLine.
            var setup = String.Empty;

            // Only ArgumentOutOfRangeException from the helpers is caught and rewrapped. The
            // ArgumentException thrown for a bad ScalingFactor is not caught here because it is
            // the base type, so it propagates unchanged.
            try
            {
                if (scanRequest.DoDeskew)
                {
                    setup += "/auto_deskew" + Environment.NewLine;
                }

                var colorSettings = LantavoGraphicsEngineParameterCreator.CreateParameterString("bits",
                    LantavoGraphicsEngineParameterConverter.ConvertColorModeToRenderBits(scanRequest.ColorMode)) + " /planes=1";
                setup += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("config", colorSettings) + Environment.NewLine;

                // Checked before the resolution maths because a zero or negative factor would
                // request a zero or negative scan resolution.
                if (scanRequest.ScalingFactor <= 0)
                {
                    throw new ArgumentException("ScalingFactor null or negative", nameof(scanRequest));
                }

                // The scanner picks a supported resolution near OutputResolution times
                // ScalingFactor. Example: output 600, factor 1 and a used resolution of 300x300
                // give maximumDpi 300 and scaleFactor 600/300*1 = 2, so the image is doubled to
                // reach 600 dpi.
                var resolution = scanner.Resolution.CalculateUsedResolution(scanRequest.OutputResolution * scanRequest.ScalingFactor);
                var maximumDpi = Math.Max(resolution.X, resolution.Y);
                var scaleFactor = scanRequest.OutputResolution/maximumDpi * scanRequest.ScalingFactor;

                // With unequal axes, the lower axis is stretched first so both match maximumDpi.
                // Example: used 300x600 gives factors 600/300 = 2 and 600/600 = 1, and the image
                // is then declared as 600 dpi before the uniform scale.
                if (resolution.X != resolution.Y)
                {
                    setup += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupScaleByFactor(maximumDpi / resolution.X, maximumDpi / resolution.Y) + Environment.NewLine;
                    setup += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupResolutionString(new LantavoResolution(maximumDpi)) + Environment.NewLine;
                }
                // The uniform scale then takes the square image to the output resolution, and the
                // following resolution entry labels the result with OutputResolution rather than
                // the scanned dpi.
                setup += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupScaleByFactor(scaleFactor) + Environment.NewLine;
                setup += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupResolutionString(new LantavoResolution(scanRequest.OutputResolution)) + Environment.NewLine;

                if (scanRequest.DoInvert)
                {
                    setup += "/invert" + Environment.NewLine;
                }

                setup += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupMirror(scanRequest.Mirroring) + Environment.NewLine;
                // Border and label are placed after scaling, so they are given OutputResolution
                // instead of the scan resolution.
                setup += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupBorderString(scanRequest.Margins, new LantavoResolution(scanRequest.OutputResolution)) + Environment.NewLine;

                if (!String.IsNullOrEmpty(scanRequest.TopLabel))
                {
                    setup += GetGraphicsEngineSetupLabel(scanRequest.TopLabel, scanRequest.OutputResolution) + Environment.NewLine;
                }
            }
            catch (ArgumentOutOfRangeException exception)
            {
                // Keeps the helper's range error as the inner exception while reporting the whole
                // request as the invalid argument.
                throw new ArgumentException("scanRequest invalid", nameof(scanRequest), exception);
            }

            // A preview discards everything built above and emits only the dummy output, so no
            // file or ICC profile is written. The full build still runs first, so an invalid
            // preview request still throws.
            if (scanRequest.IsPreviewScan)
            {
                setup = "/out_dummy";
            }
            else
            {
                // The write step is the last entry and gets no trailing newline.
                setup += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupPgfWrite(outputFileName, scanner.IccFile);
            }

            return setup;
        }



        /// <summary>
        /// Wraps the label text and fixed placement options in one group. Scale and image offset
        /// grow with the output resolution: at 700 dpi the scale is 700/70 = 10 and the offset is
        /// 700/10 = 70.
        /// </summary>
        private static string GetGraphicsEngineSetupLabel(string text, double outputResolution)
        {
            var labelPart = LantavoGraphicsEngineParameterCreator.CreateParameterString("text", text)
                          + "/text_border=top /text_foot_out=all=N /xalign=left /render_size=50 "
                          + LantavoGraphicsEngineParameterCreator.CreateParameterString("scale", outputResolution/70)
                          + LantavoGraphicsEngineParameterCreator.CreateParameterString("image_ofs", outputResolution/10);
            return LantavoGraphicsEngineParameterCreator.CreateParameterGroup("win_label_border", labelPart);
        }



        /// <summary>
        /// Concatenates the hardware scan options directly, without separators between helper
        /// results. The literal entries at the end carry their own trailing spaces.
        /// </summary>
        public static string GetGraphicsEngineScanParameter(LantavoScanRequest scanRequest,
            LantavoScannerInfo scanner, LantavoScannerSpecificSetting scannerSpecific)
        {
            if (scanRequest == null) throw new ArgumentNullException(nameof(scanRequest));
            if (scanner == null) throw new ArgumentNullException(nameof(scanner));

            // The same call as in the processing setup, so given the same request and scanner both
            // methods derive the same used resolution.
            var usedResolution = scanner.Resolution.CalculateUsedResolution(scanRequest.OutputResolution * scanRequest.ScalingFactor);
            if (usedResolution.X != usedResolution.Y)
            {
                // Unlike the processing setup, which equalises unequal axes, this method rejects
                // them, so an anisotropic used resolution fails here.
                throw new NotImplementedException("Anisotropic scan resolution not supported yet.");
            }
            var resolution = new LantavoResolution(usedResolution.X, usedResolution.Y);
            // The pixel size is measured at the scan resolution, not the output resolution,
            // because it describes the area the hardware reads.
            var pixelSize = LantavoGraphicsEngineParameterConverter.ConvertMillimeterToPixel(scanRequest.ScanSize, resolution);
            // Only the Slow speed value maps to true; every other speed maps to false.
            var isSlowScan = scanRequest.ScanSpeed == LantavoScanSpeed.Slow;

            var parameter = LantavoGraphicsEngineParameterCreator.CreateParameterString("bits", 
                    LantavoGraphicsEngineParameterConverter.ConvertColorModeToRenderBits(scanRequest.ColorMode)) 
                + LantavoGraphicsEngineParameterCreator.CreateParameterString("auto_x", scanRequest.AutomaticWidth)
                + LantavoGraphicsEngineParameterCreator.CreateParameterString("slow_scan", isSlowScan)
                + LantavoGraphicsEngineParameterCreator.CreateParameterString("lin_uncertain", scanRequest.AutomaticHeight)
                + LantavoGraphicsEngineParameterCreator.CreateParameterString("force_lin", scanRequest.EnsureScanLength)
                + CreateParameterString(scanRequest.DocumentFormatType) 
                + LantavoGraphicsEngineParameterCreator.CreateParameterString("dpi", usedResolution.X);

            // An explicit height is sent only when the height is not detected automatically. Width
            // follows the same rule, and when fixed it fills both xsize and xsize_full with the
            // same value.
            if (!scanRequest.AutomaticHeight)
            {
                parameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("ysize", (double)pixelSize.Height);
            }
            if (!scanRequest.AutomaticWidth)
            {
                parameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("xsize", (double)pixelSize.Width);
                parameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("xsize_full", (double)pixelSize.Width);
            }

            // Scanner-specific settings are optional; null omits every hw_ entry. hw_read_kind is
            // written from ReadKind and, unless the original type maps to an empty string, written
            // again from the original type mapping. Threshold is sent as hw_brightness.
            if (scannerSpecific != null)
            {
                parameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_automatic_threshold_mode", scannerSpecific.AutomaticThresholdMode) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_remove_background", scannerSpecific.RemoveBackground) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_despeckle", scannerSpecific.Despeckle) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_sharpness", (int)scannerSpecific.Sharpness) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_read_kind", (int)scannerSpecific.ReadKind) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_brightness", (int)scannerSpecific.Threshold) +
                             CreateParameterString(scannerSpecific.DorrelorScanOriginalType) +
                             LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_contrast", (int)scannerSpecific.Contrast);
            }

            // Caching is disabled in every branch. Only a black-and-white preview keeps the medium
            // loaded; all other scans eject it and rewind.
            if (scanRequest.ColorMode == LantavoColorMode.BlackAndWhite)
            {
                parameter += "/cache_enabled=N ";

                if (scanRequest.IsPreviewScan)
                {
                    parameter += "/position_after_scan=load ";
                }
                else
                {
                    parameter += "/position_after_scan=eject /rewind=2 ";
                }
            }
            else
            {
                parameter += "/cache_enabled=N /position_after_scan=eject /rewind=2 ";
            }
            return (parameter);
        }


        /// <summary>
        /// Maps the original type to a read-kind index from 0 to 2. None, and any value outside the
        /// enum, give an empty string so no entry is added; the outside values are also traced as
        /// errors.
        /// </summary>
        static string CreateParameterString(LantavoDorrelorScanOriginalType value)
        {
            switch (value)
            {
                case LantavoDorrelorScanOriginalType.None:
                    return String.Empty;
                case LantavoDorrelorScanOriginalType.Text:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_read_kind", 0);
                case LantavoDorrelorScanOriginalType.TextPicture:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_read_kind", 1);
                case LantavoDorrelorScanOriginalType.Picture:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString("hw_read_kind", 2);
                default:
                    LantavoTracer.TraceError("Invalid DorrelorScanOriginalType {0}", value);
                    return String.Empty;
            }
        }

        /// <summary>
        /// Maps the paper format to a size-detection index from 0 to 9. None and undefined enum
        /// values give an empty string, and the undefined ones are also traced.
        /// </summary>
        public static string CreateParameterString(LantavoDocumentFormatType value)
        {
            switch (value)
            {
                case LantavoDocumentFormatType.None:
                    return String.Empty;
                case LantavoDocumentFormatType.DinA4:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString("sloppy_size_detection_paper_system", 0);
                case LantavoDocumentFormatType.Letter:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString("sloppy_size_detection_paper_system", 1);
                case LantavoDocumentFormatType.DinA5:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString("sloppy_size_detection_paper_system", 2);
                case LantavoDocumentFormatType.Receipt:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString("sloppy_size_detection_paper_system", 3);
                case LantavoDocumentFormatType.DinA6:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString("sloppy_size_detection_paper_system", 4);
                case LantavoDocumentFormatType.DinA3:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString("sloppy_size_detection_paper_system", 5);
                case LantavoDocumentFormatType.Ledger:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString("sloppy_size_detection_paper_system", 6);
                case LantavoDocumentFormatType.Legal:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString("sloppy_size_detection_paper_system", 7);
                case LantavoDocumentFormatType.UsTabloid:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString("sloppy_size_detection_paper_system", 8);
                case LantavoDocumentFormatType.Card:
                    return LantavoGraphicsEngineParameterCreator.CreateParameterString("sloppy_size_detection_paper_system", 9);
                default:
                    LantavoTracer.TraceError("Invalid DocumentFormatType {0}", value);
                    return String.Empty;
            }
        }

        /// <summary>
        /// All additional parameter from definition file and the maximum_scan_size for graphic engine (/gff=???)
        /// Scanner capabilities given by the scanner itself (maximum -and minimum size)
        /// </summary>
        public static string GetGeneralParameterGffString(LantavoScannerInfo scannerInfo)
        {
            // Null info yields null rather than an empty string. Otherwise the result is the
            // max_mm group with x and y, a space, and the general parameters, where null general
            // parameters become empty and leave a trailing space.
            return scannerInfo == null
                ? null
                : LantavoGraphicsEngineParameterCreator.CreateParameterGroup("max_mm",
                      LantavoGraphicsEngineParameterCreator.CreateParameterString("x", scannerInfo.MaximumSize.X) + " " +
                      LantavoGraphicsEngineParameterCreator.CreateParameterString("y", scannerInfo.MaximumSize.Y)) + " " +
                  (scannerInfo.GffGeneralParameters ?? String.Empty);
        }


        /// <summary>
        /// Scanner-specific------------------
        /// scanner_type=vendor_imager
        /// vendor=FUJITSU
        /// product=fi-4120C
        /// max_width=304.8
        /// min_width=53.975
        /// </summary>
        public static string GetScannerParameterGffString(LantavoScannerInfo scannerInfo)
        {
            // All four references are checked because each is dereferenced below; if any is null
            // the result is null. A null GffAdditionalScannerParameters just adds nothing after
            // the final space, since string concatenation treats null as empty.
            return scannerInfo != null && scannerInfo.ScannerDescription != null && scannerInfo.MaximumSize != null && scannerInfo.MinimumSize != null
                ? LantavoGraphicsEngineParameterCreator.CreateParameterString("scanner_type", scannerInfo.GffScannerType)
                  + " " + LantavoGraphicsEngineParameterCreator.CreateParameterString("vendor", scannerInfo.ScannerDescription.Vendor)
                  + " " + LantavoGraphicsEngineParameterCreator.CreateParameterString("product", scannerInfo.ScannerDescription.Model)
                  + " " + LantavoGraphicsEngineParameterCreator.CreateParameterString("max_width", scannerInfo.MaximumSize.X)
                  + " " + LantavoGraphicsEngineParameterCreator.CreateParameterString("min_width", scannerInfo.MinimumSize.X)
                  + " " + scannerInfo.GffAdditionalScannerParameters
                : null;
        }

        /// <summary>
        /// Null info gives null. Info without job parameters gives an empty string, so callers can
        /// tell a missing scanner from one with no extra job options.
        /// </summary>
        public static string GetScannerJobParameterGffString(LantavoScannerInfo scannerInfo)
        {
            return scannerInfo == null ? null : scannerInfo.GffAdditionalScannerJobParameters ?? String.Empty;
        }

    }
}
