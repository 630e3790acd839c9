/*
 * Builds the multi-line parameter text that tells the graphics engine which filters to apply when
 * previewing a scanned image. CreateFilteringGffString unpacks a command parameter object and
 * hands its fields to CreatePreviewFilteringGffString. That method appends its sections in a fixed
 * order: the scan filter chain for the colour mode, a raster ICC filter for some file types,
 * printer or bit-depth configuration, text stamping, and finally the preview colour-management
 * chain from GetIccFilterStringForPreview. The class keeps no state, and each call builds its text
 * in a fresh StringBuilder.
 */
namespace De.Lantavo.GraphicsEngine
{
    using System;
    using System.Globalization;
    using System.Text;

    using De.DorraRo;
    using De.DorraRo.Model;

    public static class LantavoGraphicsEngineParameterCreatorPreview
    {
        /// <summary>
        /// Joins the raster ICC parameter with a second part. With a print quality setting whose
        /// colour space is Icc, that part converts towards the display, optionally through the
        /// printer profile. With a print quality setting in any other colour space, the second part
        /// stays empty and only the raster parameter is returned. With no print quality setting, a
        /// scanner-to-display conversion is appended instead. A null container throws before
        /// anything is built.
        /// </summary>
        public static string GetIccFilterStringForPreview(LantavoColorMode colorMode, LantavoPrintQualitySetting printQualitySetting, LantavoIccContainer iccContainer)
        {
            if (iccContainer == null)
            {
                throw new ArgumentNullException("iccContainer");
            }

            // Starts empty so that the final concatenation still works when neither printer branch
            // assigns it.
            var outputToPrinter = string.Empty;
            var filterForEpsRaster = string.Empty;

            filterForEpsRaster = LantavoGraphicsEngineParameterConverter.GetIccParameterForRaster(iccContainer.ColorSpace, iccContainer.RenderingIntent, iccContainer.RgbUseEmbeddedProfile, iccContainer.CmykUseEmbeddedProfile, iccContainer.CompensateGrey, iccContainer.FindDarkestBlack, iccContainer.RgbInputIccProfileFileName, iccContainer.CmykInputIccProfileFileName, iccContainer.ScannerIcc, iccContainer.ExtractedIccProfileFileName);
            // When this is null, the else branch appends a scanner-RGB-to-display conversion with
            // a fixed relative colorimetric intent and gamut warning off.
            if (printQualitySetting != null)
            {
                if (printQualitySetting.ColorManagementColorSpace == LantavoColorManagementColorSpace.Icc)
                {
                    // Proofing needs a real printer profile, so a null, empty or whitespace-only
                    // CurrentPrinterIcc falls through to the direct display conversion. The two
                    // steps, input to printer then printer to display, are joined by a newline.
                    // Only the first step receives the gamut warning flag.
                    if ((iccContainer.GamutWarning || iccContainer.SoftProof) && !string.IsNullOrWhiteSpace(iccContainer.CurrentPrinterIcc))
                    {
                        outputToPrinter = LantavoGraphicsEngineParameterConverter.GetIccParameterInputToOutput(printQualitySetting.ColorManagementColorSpace, null, LantavoColorManagementColorSpace.CustomIcc, iccContainer.CurrentPrinterIcc, printQualitySetting.IccSetting, iccContainer.CompensateGrey, iccContainer.FindDarkestBlack, iccContainer.GamutWarning) + Environment.NewLine
                            + LantavoGraphicsEngineParameterConverter.GetIccParameterInputToOutput(LantavoColorManagementColorSpace.CustomIcc, iccContainer.CurrentPrinterIcc, LantavoColorManagementColorSpace.Display, iccContainer.DisplayProfileName, printQualitySetting.IccSetting, iccContainer.CompensateGrey, iccContainer.FindDarkestBlack, false);
                    }
                    else
                    {
                        // With no proofing, the input colour space goes straight to the display
                        // profile, and gamut warning is forced off.
                        outputToPrinter = LantavoGraphicsEngineParameterConverter.GetIccParameterInputToOutput(printQualitySetting.ColorManagementColorSpace, null, LantavoColorManagementColorSpace.Display, iccContainer.DisplayProfileName, printQualitySetting.IccSetting, iccContainer.CompensateGrey, iccContainer.FindDarkestBlack, false);
                    }
                }
            }
            else
            {
                // create filter file for scanner profile to display profile
                filterForEpsRaster = filterForEpsRaster + LantavoGraphicsEngineParameterConverter.GetIccParameterScannerRgbToDisplayRgb(colorMode, iccContainer.ScannerIcc, iccContainer.DisplayProfileName, LantavoRenderingIntent.RelativeColorimetric, iccContainer.CompensateGrey, iccContainer.FindDarkestBlack, false);
            }

            return filterForEpsRaster + outputToPrinter;
        }

        /// <summary>
        /// Each section is added with AppendLine, so every chunk ends in a newline. Only resolution
        /// is checked up front. panelRectangle and stampExtraOffset are checked only when a stamp
        /// setting is given.
        /// </summary>
        public static string CreatePreviewFilteringGffString(LantavoFileType fileType, LantavoColorMode colorMode, LantavoScanQualitySetting scanQualitySetting, LantavoPrintQualitySetting printQualitySetting, LantavoResolution resolution, LantavoMillimeterSize stampExtraOffset, LantavoStampSetting stampSetting, LantavoIccContainer iccContainer, LantavoMillimeterRectangle panelRectangle, double scaling)
        {
            if (resolution == null)
            {
                throw new ArgumentNullException("resolution");
            }

            var fileFilter = new StringBuilder();

            // Filter for filtering the scanned material
            if (scanQualitySetting != null)
            {
                // Only these three modes add a scan filter. Monochrome and Grayscale share the
                // mono chain but pass different filter colour spaces. Any other mode value adds
                // nothing here.
                switch (colorMode)
                {
                    case LantavoColorMode.FullColor:
                        fileFilter.AppendLine(
                            LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(
                                scanQualitySetting.FilterChainColor, LantavoFilterChainColorSpace.ScannerRgb));
                        break;
                    case LantavoColorMode.Monochrome:
                        fileFilter.AppendLine(
                            LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(
                                scanQualitySetting.FilterChainMono, LantavoFilterChainColorSpace.Monochrome));
                        break;
                    case LantavoColorMode.Grayscale:
                        fileFilter.AppendLine(
                            LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(
                                scanQualitySetting.FilterChainMono, LantavoFilterChainColorSpace.UvMonochrome));
                        break;
                }
            }

            // The raster ICC filter is added only for Eps, EpsRaster, Html and EmfId, and only
            // when the container has UseIcc set. EmfRaster and ProFile add nothing. Any other type
            // is traced as a warning and building continues.
            switch (fileType)
            {
                case LantavoFileType.Eps:
                case LantavoFileType.EpsRaster:
                case LantavoFileType.Html:
                case LantavoFileType.EmfId:
                    if (iccContainer != null && iccContainer.UseIcc)
                    {
                        var iccFilter = LantavoGraphicsEngineParameterConverter.GetIccParameterForRaster(iccContainer);
                        fileFilter.AppendLine(iccFilter);
                    }
                    break;
                case LantavoFileType.EmfRaster:
                    break;
                case LantavoFileType.ProFile:
                    break;
                default:
                    LantavoTracer.TraceWarning("Unexpected file type {0}", fileType);
                    break;
            }

            // create filter item for printer
            if (printQualitySetting != null)
            {
                fileFilter.AppendLine(LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupPrintQualitySetting(printQualitySetting, true));
            }
            else
            {
                // With no print quality setting, only grayscale gets an explicit configuration: 8
                // bits on one plane.
                if (colorMode == LantavoColorMode.Grayscale)
                {
                    // save to pdf must be 8 bit configuration for stamping
                    fileFilter.AppendLine("/config=(/bits=8 /planes=1)");
                }
            }
            
            // create filter item for text stamping
            if (stampSetting != null)
            {
                try
                {
                    // A 32-bit single-plane CMYK configuration is chosen only for a printed,
                    // non-full-colour job whose stamp text colour components differ. Otherwise
                    // only the dpi is set, using the horizontal value alone; for example, 300 dpi
                    // gives "/config=dpi=300".
                    if (printQualitySetting != null && colorMode != LantavoColorMode.FullColor && !stampSetting.TextFontColor.IsAllTheSame)
                    {
                        fileFilter.AppendLine(
                             string.Format(CultureInfo.InvariantCulture,
                                           "/config=(/bits=32 /planes=1 /color_space=cmyk /config=dpi={0})", 
                                           resolution.HorizontalDpi));
                    }
                    else
                    {
                        fileFilter.AppendLine(
                            string.Format(CultureInfo.InvariantCulture,
                                          "/config=dpi={0}",
                                          resolution.HorizontalDpi));
                    }


                    // This check runs after the dpi line has been appended. If it fails, the
                    // output keeps that configuration line but gets no stamping line.
                    if (panelRectangle == null)
                    {
                        throw new ArgumentNullException("panelRectangle");
                    }

                    if (stampExtraOffset == null)
                    {
                        throw new ArgumentNullException("stampExtraOffset");
                    }

                    // The stamp is scaled by the reciprocal of the preview scaling, so a scaling
                    // of 0.5 gives a factor of 2. Rotation is fixed to counterclockwise.
                    string stampingLine = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupStamping(stampSetting,
                                                                                                             panelRectangle,
                                                                                                             1 / scaling,
                                                                                                             LantavoRotation.CounterClockwise,
                                                                                                             colorMode,
                                                                                                             stampExtraOffset);
                    fileFilter.AppendLine(stampingLine);
                }
                catch (ArgumentNullException exc)
                {
                    // Any ArgumentNullException in the stamping block, including one from the
                    // converter call, is only traced. Building then carries on with the ICC
                    // section.
                    LantavoTracer.TraceException(exc);
                }
            }

            // create filter file for scanner profile to display profile
            if (iccContainer != null && iccContainer.UseIcc)
            {
                // Guarded by the same null and UseIcc test as the raster filter, so the null check
                // inside GetIccFilterStringForPreview is never reached from here.
                var iccPrinterFilter = GetIccFilterStringForPreview(colorMode, printQualitySetting, iccContainer);
                fileFilter.AppendLine(iccPrinterFilter);
            }

            // Returns an empty string if no section was added, for example a ProFile with no scan,
            // print, stamp or ICC settings and a non-grayscale mode.
            return fileFilter.ToString();
        }

        public static string CreateFilteringGffString(LantavoGffCommandParameterExtended commandParameter)
        {
            if (commandParameter == null)
            {
                throw new ArgumentNullException("commandParameter");
            }

            // The command's Rectangle is passed on as the panel rectangle. Every other field maps
            // to the parameter of the same name.
            return CreatePreviewFilteringGffString(commandParameter.FileType, commandParameter.ColorMode, commandParameter.ScanQualitySetting, commandParameter.PrintQualitySetting, commandParameter.Resolution, commandParameter.StampExtraOffset, commandParameter.StampSetting, commandParameter.IccContainer, commandParameter.Rectangle, commandParameter.Scaling);
        }
        
    }
}
