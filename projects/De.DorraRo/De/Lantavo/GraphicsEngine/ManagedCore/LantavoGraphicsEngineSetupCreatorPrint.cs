/*
 * Builds the text setups that drive a graphics engine through a print job. The render stage reads
 * the source file (TIFF, DWF, PDF/PostScript or HPGL), then adds colour management, scaling to
 * print resolution, stamping and dithering. The read-back stage crops the dithered pgf file, adds
 * mirroring, an optional technical label and the white border. The output stage adds printer,
 * feeder and connection parameters. GetGraphicsEngineSetupDither,
 * GetGraphicsEngineSetupPrint/GetPrintSetupInput and GetGraphicsEngineSetupPrinter each build one
 * stage by concatenating fragments from private helpers; a helper returns empty text when its
 * condition does not apply. The class keeps no state of its own, though the raster reader stores
 * the extracted ICC profile name on the print object.
 */
using De.DorraRo;
using De.DorraRo.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace De.Lantavo.GraphicsEngine.ManagedCore
{
	/// <summary>
	/// Every fragment is plain text built with the parameter creator and converter helpers, so the
	/// order of concatenation in each method is the order the parameters appear in the finished
	/// setup.
	/// </summary>
	public static class LantavoGraphicsEngineSetupCreatorPrint
	{
		#region Constants

		/// <summary>
		/// Placeholder inside the printer's GffSetup text. It is replaced by the printer template's
		/// resource path only when that path is not blank; otherwise it stays in the text.
		/// </summary>
		private const string ALIAS_RESOURCEPATH = "%RESOURCEPATH%";

		/// <summary>
		/// Written as a config dpi for raster input whose page detail reports a horizontal
		/// resolution of exactly zero.
		/// </summary>
		private const int DEFAULT_RESOLUTION_VALUE = 400;

		/// <summary>
		/// Used as the Lab input profile in every filled icc group, and also as the output profile
		/// when the colour space is Lab.
		/// </summary>
		private const string ICC_PROFILE_LAB = "lab.icm";

		#endregion Constants

		/// <summary>
		/// Builds only the PostScript/PDF read step in separation mode, passing true so the whole
		/// multipage file is split into a newly named temporary pgf file instead of one page being
		/// read. No rotation is appended here, unlike the read dispatched from
		/// GetGraphicsEngineSetupFileRead.
		/// </summary>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEnginePostscriptSeparation(LantavoPrintObject printObject, LantavoIccContainer iccContainer)
		{
			return GetGraphicsEngineSetupFileReadPostscript(printObject, iccContainer, true);
		}

		/// <summary>
		/// Builds a standalone setup for a text-only separator sheet. It has a 1-bit dummy input, a
		/// text label, the resolution, a fixed 90-degree rotation and a 20 mm border. A null
		/// resolution or blank text throws before anything is built.
		/// </summary>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupSeparatorSheet(string sheetContent, LantavoResolution resolution, double pageHeight)
		{
			if (resolution == null)
			{
				throw new ArgumentNullException("resolution");
			}

			if (string.IsNullOrWhiteSpace(sheetContent))
			{
				throw new ArgumentException("empty sheet text", "sheetContent");
			}

			// A newline is appended here and another one when joining below, so the resolution
			// fragment is followed by an empty line.
			string resolutionText = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupResolutionString(resolution) + Environment.NewLine;
			// The dummy input has one bit and one line; its length is pageHeight - 40 converted
			// with the horizontal DPI, so a page height under 40 mm gives a negative length.
			string inGroup = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
				"in_dummy",
				LantavoGraphicsEngineParameterCreator.CreateParameterString("bits", 1) + " " +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("lin", 1) + " " +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("len", (pageHeight - 40).FromMillimeterToPixel(resolution.HorizontalDpi)));
			// Text size follows the resolution, size = HorizontalDpi / 7, so 700 dpi gives 100.
			// Newlines in the text are replaced by the bell character '\a', and line_break is set
			// to its byte value 7, so the label breaks lines where the text had
			// Environment.NewLine.
			string winLabel = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
				"win_label",
				LantavoGraphicsEngineParameterCreator.CreateParameterString("size", resolution.HorizontalDpi / 7) + " " +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("xpos", 0) + " " +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("render_size", 100) + " " +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("word_wrap", false) + " " +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("recalc_height", true) + " " +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("line_break", Convert.ToByte('\a')) + " " +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("text", sheetContent.Replace(Environment.NewLine, '\a'.ToString())));

			// The fixed 20 mm border is converted with the same resolution as the rest of the
			// sheet.
			string borderScaling = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupBorderString(new LantavoMillimeterBorder(20), resolution);

			// Input and label come first, then resolution, rotation and border, each separated by
			// a newline.
			string result =
				inGroup + Environment.NewLine +
				winLabel + Environment.NewLine +
				resolutionText + Environment.NewLine +
				LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupRotate(LantavoRotation.Deg90) + Environment.NewLine +
				borderScaling;

			return result;
		}

		/// <summary>
		/// Output setup for exactly one copy; delegates with requestedCopies fixed at 1.
		/// </summary>
		[LantavoTraceEntryExit]
		public static string GetPrintSetupOutput(LantavoPrinterInfo printer, LantavoPrintObject referencePrintObject, string printerReturnInfoFileName, string printModeSetup)
		{
			return GetGraphicsEngineSetupPrinter(printer, referencePrintObject, printerReturnInfoFileName, printModeSetup, 1);
		}

		/// <summary>
		/// Builds the printer output setup: a config group, an optional colour space and colorant
		/// text, and one plotter group collecting the output path, feeder table, plotter options,
		/// print mode text, return-info file, justification and job data. printModeSetup is the
		/// caller's print mode text; this method appends image enhancement, medium, feeder and
		/// OpenAPI media parameters to its local copy. A null printer or print object, or fewer
		/// than 1 copy, throws.
		/// </summary>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupPrinter(LantavoPrinterInfo printer, LantavoPrintObject printObject, string printerReturnInfoFileName, string printModeSetup, int requestedCopies)
		{
			if (printer == null)
			{
				throw new ArgumentNullException("printer");
			}
			if (printObject == null)
			{
				throw new ArgumentNullException("printObject");
			}

			if (requestedCopies < 1)
			{
				throw new ArgumentException("Number must be at least 1", "requestedCopies");
			}

			// Print mode resolution and copy count; requestedCopies 3 writes try_copies with 3.
			// MediaPrintModeVersionPath and its PrintModeVersion are read without checks.
			string config =
				LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"config",
					LantavoGraphicsEngineParameterCreator.CreateParameterString("x_dpi", printObject.MediaPrintModeVersionPath.PrintModeVersion.ResolutionX) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("y_dpi", printObject.MediaPrintModeVersionPath.PrintModeVersion.ResolutionY) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("try_copies", requestedCopies)) + Environment.NewLine;
			string columnColorSpace;

			// The plane count picks the output colour space: 3 planes write rgb, 4 write cmyk, any
			// other count writes nothing.
			switch (printObject.MediaPrintModeVersionPath.PrintModeVersion.Planes)
			{
				case 3:
					columnColorSpace = "/color_space=output=rgb ";
					break;

				case 4:
					columnColorSpace =
						"/color_space=output=cmyk ";
					break;

				default:
					columnColorSpace = string.Empty;
					break;
			}

			string columnColorant = string.Empty;

			// Extended GFF setup text is normalised and placed before the plotter group, not
			// inside it.
			if (!string.IsNullOrEmpty(printer.GffSetupEx))
			{
				columnColorant =
					LantavoGraphicsEngineParameterCreator.NormalizeString(printer.GffSetupEx);
			}

			string columnGff = string.Empty;

			// The printer GFF setup goes inside the plotter group. printer.Template is read
			// without a null check whenever GffSetup is non-empty.
			if (!string.IsNullOrEmpty(printer.GffSetup))
			{
				string tmp;
				if (!string.IsNullOrWhiteSpace(printer.Template.ResourcePath))
					tmp = printer.GffSetup.Replace(ALIAS_RESOURCEPATH, printer.Template.ResourcePath);
				else
					tmp = printer.GffSetup;

				columnGff = LantavoGraphicsEngineParameterCreator.NormalizeString(tmp);
			}
			// Output target and feeder table depend only on the printer and job identity; see
			// GetOutPath and GetRollSettingForGff.
			string columnOutPath = GetOutPath(printer.ActiveConnection, printObject.JobTitle, printObject.JobOwner);
			string columnRollSetting = GetRollSettingForGff(printer);
			
			string columnPlotterSetting = string.Empty;
			// The monochrome colorant override is added for GreyScale and Color jobs only;
			// ColorCmyk and other modes skip it.
			if (printObject.PrintQualitySetting.ColorMode == LantavoColorMode.GreyScale ||
				printObject.PrintQualitySetting.ColorMode == LantavoColorMode.Color)
			{
				// Appends a planes override for C, M or Y; K and Unknown add nothing.
				columnPlotterSetting += GetMonochromeColorantSetup(printObject.MonochromeColorant);
			}
			
			// The exit tray is written only when the requested index is in the printer's reported
			// tray list and is not -1.
			LantavoExitTray exitTray= printer.PrinterStateInfo.ExitTray.FirstOrDefault(x => x.Index == printObject.ExitTray);
			if (exitTray != null
				&& printObject.ExitTray != -1)
			{
				columnPlotterSetting += LantavoGraphicsEngineParameterCreator.CreateParameterString("out_tray", exitTray.Index);
			}
			
			// -1 in FoldingProgram and DelayForNextPage means not set; any other value is written
			// unchanged.
			if (printObject.FoldingProgram != -1)
			{
				columnPlotterSetting += LantavoGraphicsEngineParameterCreator.CreateParameterString("fold_program_nr", printObject.FoldingProgram);
			}

			if (printObject.DelayForNextPage != -1)
			{
				columnPlotterSetting += LantavoGraphicsEngineParameterCreator.CreateParameterString("delay_for_prev_page", printObject.DelayForNextPage);
			}

			// Only the density entry whose Mode equals ActiveDensity is used. It is written as a
			// parenthesised K C M Y list with invariant formatting, for example (50 40 40 40).
			// With no matching entry nothing is added.
			if (printObject.PrintDensity != null)
			{
				LantavoOpenApiPrintDensityAssignment currentPrintDensityAssignment =
					printObject.PrintDensity.Density.FirstOrDefault(x => x.Mode == printObject.PrintDensity.ActiveDensity);

				if (currentPrintDensityAssignment != null)
				{
					columnPlotterSetting +=
						LantavoGraphicsEngineParameterCreator.CreateParameterString(
							"print_density",
							string.Format(CultureInfo.InvariantCulture, "({0} {1} {2} {3})", currentPrintDensityAssignment.ValueK, currentPrintDensityAssignment.ValueC, currentPrintDensityAssignment.ValueM, currentPrintDensityAssignment.ValueY));
				}
			}

            if (printObject != null &&
                printObject.MediaPrintModeVersionPath != null &&
                printObject.MediaPrintModeVersionPath.PrintModeVersion != null &&
                printObject.MediaPrintModeVersionPath.PrintModeVersion.ImageEnhancementSpecified)
            {
                // The print object's own enhancement value wins when it is above -1; otherwise the
                // print mode version's value is used. When both are -1 or lower nothing is added.
                // The whole block runs only when the print mode version marks the value as
                // specified.
                int setting = -1;

                if (printObject.ImageEnhancement > -1)
                {
                    setting = printObject.ImageEnhancement;
                }
                else if (printObject.MediaPrintModeVersionPath.PrintModeVersion.ImageEnhancement > -1)
                {
                    setting = printObject.MediaPrintModeVersionPath.PrintModeVersion.ImageEnhancement;
                }

                if (setting > -1)
                {
                    printModeSetup +=
                        LantavoGraphicsEngineParameterCreator.CreateParameterString(
                            "write_opt=image_enhancement",
                            setting);
                }
            }

			string columnPrinterReturnInfoFileName = string.Empty;
			if (!string.IsNullOrEmpty(printerReturnInfoFileName))
			{
				// return_info_file is added only for a non-empty file name.
				columnPrinterReturnInfoFileName = LantavoGraphicsEngineParameterCreator.CreateParameterString("return_info_file", printerReturnInfoFileName);
			}

			// The media id is formatted invariantly and always appended to the print mode text.
			string columnMedium = printObject.MediaId.ToString(CultureInfo.InvariantCulture);
			printModeSetup +=
				LantavoGraphicsEngineParameterCreator.CreateParameterString("medium", columnMedium);
			// The feeder is looked up by UsedFeederIndex; an index missing from the printer's
			// feeder list adds no feeder parameter.
			LantavoFeeder feeder = printer.PrinterStateInfo.Feeders.FirstOrDefault(x => x.Index == printObject.UsedFeederIndex);
			if (feeder != null)
			{
				string feederOutput = string.Empty;
				switch (feeder.Type)
				{
					case LantavoFeederType.Roll:
						feederOutput = LantavoGraphicsEngineParameterCreator.CreateParameterString("roll", feeder.Index);
						break;

					case LantavoFeederType.Tray:
						// For OpenAPI connections a tray is addressed with the roll parameter,
						// matching the roll_ naming GetRollSettingForGff uses for OpenAPI trays.
						if (printer.ActiveConnection is LantavoConnectionOpenApi)
						{
							feederOutput = LantavoGraphicsEngineParameterCreator.CreateParameterString("roll", feeder.Index);
						}
						else
						{
							feederOutput = LantavoGraphicsEngineParameterCreator.CreateParameterString("tray", feeder.Index);
						}
						break;

					case LantavoFeederType.Manual:
						// Manual feed is a fixed literal instead of an indexed parameter.
						feederOutput = "tray_manual ";
						break;
				}

				printModeSetup += feederOutput;
			}

			// needed for media guid if openapi
			if (printer.ActiveConnection is LantavoConnectionOpenApi)
			{
				string mediaSize = string.Empty;

				// make 128 bit number from media type (GUID) and media id -> this is the guid of the media

				string mediaType = printObject.MediaPrintModeVersionPath.MediaInfoVersion.MediaType.MediaTypeParameter;
				string mediaId = printObject.MediaPrintModeVersionPath.MediaId.ToString(CultureInfo.InvariantCulture);
				// The GUID is built from the media type parameter and the media id of the print
				// mode path, not from printObject.MediaId.
				Guid idGuid = LantavoPrinterStatePrinterSpecificOpenApi.MediaTypeAndIdToMediaGuid(mediaType, mediaId);
				
				string hex = string.Empty;
				// Guid.ToByteArray stores its first three fields little-endian. The resulting 32
				// uppercase hex digits therefore differ in byte order from Guid.ToString for those
				// fields.
				foreach (var part in idGuid.ToByteArray())
				{
					hex += String.Format(CultureInfo.InvariantCulture, "{0:X2}", part);
				}

				printModeSetup += LantavoGraphicsEngineParameterCreator.CreateParameterString("media_guid", hex);

				// send code media size: if media is actual loaded in printer
				if (printObject.MediaSizeId != -1)
				{
					// If MediaSizeId is -1 or not found, mediaSize stays empty, and
					// code_paper_width and deck are then skipped.
					LantavoMediaSize ms = printer.PrinterStateInfo.MediaSizes.MediaSizes.FirstOrDefault(x => x.Id == printObject.MediaSizeId);
					if (ms != null)
					{
						mediaSize = ms.PrinterSpecificId;
					}
				}

				// smart speed only for monochrome jobs
				if (printObject.IsMonochrome && printObject.PrintTask.OverrideMonochromePrinting)
				{
					printModeSetup += LantavoGraphicsEngineParameterCreator.CreateParameterString("smart_speed", true);
				}

				if (!string.IsNullOrEmpty(mediaSize))
				{
					// The size id is parsed as hex when it starts with 0x in either case,
					// otherwise as decimal: "0x1A" gives 26 and "26" gives 26. Convert.ToInt32
					// accepts the 0x prefix for base 16. Non-numeric text throws FormatException
					// out of this method.
					int radix = 10;
					if (mediaSize.ToUpperInvariant().StartsWith("0X", StringComparison.OrdinalIgnoreCase))
					{
						radix = 16;
					}

					int mediaNumber = Convert.ToInt32(mediaSize, radix);
					printModeSetup += LantavoGraphicsEngineParameterCreator.CreateParameterString("code_paper_width", mediaNumber);

					// deck 0 is added only together with a paper width code, and only when the
					// requested feeder type is Manual.
					if (printObject.RequestedFeederType == LantavoFeederType.Manual)
					{
						printModeSetup += LantavoGraphicsEngineParameterCreator.CreateParameterString("deck", 0);
					}
				}
			}

			string columnFolding = string.Empty;
			// Job owner and title close the plotter group.
			string columnJob =
				LantavoGraphicsEngineParameterCreator.CreateParameterString("job_owner", printObject.JobOwner) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("job_name", printObject.JobTitle);

			string columnJustification;

			// Left, Center and Right map to left, middle and right; any other anchor writes no
			// justification.
			switch (printObject.AnchorRoll)
			{
				case LantavoAnchorRoll.Left:
					columnJustification =
						LantavoGraphicsEngineParameterCreator.CreateParameterString("justification", "left");
					break;

				case LantavoAnchorRoll.Center:
					columnJustification =
						LantavoGraphicsEngineParameterCreator.CreateParameterString("justification", "middle");
					break;

				case LantavoAnchorRoll.Right:
					columnJustification =
						LantavoGraphicsEngineParameterCreator.CreateParameterString("justification", "right");
					break;

				default:
					columnJustification = "";
					break;
			}

			// Final order: config line, colour space, colorant, then one plotter group. Inside the
			// group: GFF setup, output path, feeder table, folding, plotter options, print mode
			// text, return-info file, justification and job.
			string result =
				config + columnColorSpace +
				columnColorant +
				LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"plotter",
					columnGff +
					columnOutPath +
					columnRollSetting +
					columnFolding +
					columnPlotterSetting +
					printModeSetup +
					columnPrinterReturnInfoFileName +
					columnJustification +
					columnJob);

			return result;
		}

		/// <summary>
		/// Builds the read-back setup for every print object of a task, keyed by print object.
		/// Adding the same print object twice throws from Dictionary.Add, and an empty PgfFileName
		/// throws from GetGraphicsEngineSetupPrint.
		/// </summary>
		[LantavoTraceEntryExit]
		public static Dictionary<LantavoPrintObject, string> GetPrintSetupInput(LantavoPrintTask printTask)
		{
			if (printTask == null)
			{
				throw new ArgumentNullException("printTask");
			}

			Dictionary<LantavoPrintObject, string> result = new Dictionary<LantavoPrintObject, string>();

			foreach (LantavoPrintObject po in printTask.PrintObjects)
			{
				string pgfFileName = string.Empty;
				pgfFileName = po.CoreDetail.PgfFileName;

				// A null setup is stored as empty text so Replace never runs on null.
				String printSetup = GetGraphicsEngineSetupPrint(po, pgfFileName);
				if (printSetup == null)
				{
					printSetup = string.Empty;
				}
				// Newlines become spaces so each stored setup is a single line.
				printSetup = printSetup.Replace(Environment.NewLine, " ");

				result.Add(po, printSetup);
			}

			return result;
		}

		/// <summary>
		/// Builds the setup that reads the dithered pgf file back. The panel is mapped into the
		/// rotated, scaled area and cropped in print-resolution pixels, then mirroring, an optional
		/// technical label and the white border follow. A null print object or empty file name
		/// throws.
		/// </summary>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupPrint(LantavoPrintObject printObject, string pgfFileName)
		{
			if (printObject == null)
			{
				throw new ArgumentNullException("printObject");
			}
			if (string.IsNullOrEmpty(pgfFileName))
			{
				throw new ArgumentException("Invalid file name (IsNullOrEmpty).", "pgfFileName");
			}

			// The area is copied and scaled by Scaling around its own position, so the rotation
			// below uses the scaled area size.
			LantavoMillimeterRectangle areaRectangle = new LantavoMillimeterRectangle(printObject.AreaRectangle);
			areaRectangle.Scale(printObject.Scaling, areaRectangle.Position);

			LantavoMillimeterRectangle panelRectangle =
				RotatePanelRectangle(
				new LantavoMillimeterRectangle(printObject.PanelRectangle),
				areaRectangle,
				printObject.EffectiveRotation);

			// The additional scale factors stretch the panel's size and position. There is no > 0
			// test here, unlike in GetGraphicsEngineSetupScaling, so the factors are applied as
			// given.
			panelRectangle.Size.Width = panelRectangle.Size.Width * printObject.AdditionalScaleFactorX;
			panelRectangle.Size.Height = panelRectangle.Size.Height * printObject.AdditionalScaleFactorY;
			panelRectangle.Position.Left = panelRectangle.Position.Left * printObject.AdditionalScaleFactorX;
			panelRectangle.Position.Top = panelRectangle.Position.Top * printObject.AdditionalScaleFactorY;

			string plotterSetup = GetGraphicsEngineSetupReadDitheredFile(
				pgfFileName,
				panelRectangle,
				printObject.PrintResolution);

			// Mirroring is converted together with the effective rotation, since the mirror axis
			// depends on how the image was turned.
			plotterSetup += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupMirror(
				printObject.Mirroring,
				printObject.EffectiveRotation);

			// A label is added only when a label object exists, has at least one field and
			// UseLabel is set.
			if (printObject.TechnicalLabel != null && printObject.TechnicalLabel.LabelFields != LantavoTechnicalLabelFields.None && printObject.TechnicalLabel.UseLabel)
			{
				plotterSetup += GetGraphicsEngineTechnicalLabel(printObject);
			}

			// The white border is converted with the print resolution and closes the setup.
			plotterSetup += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupBorderString(
				printObject.WhiteBorder,
				printObject.PrintResolution);

			return plotterSetup;
		}

		/// <summary>
		/// Builds the render-and-dither setup as newline-separated fragments in a fixed order: file
		/// read with rotation, print quality, scaling, optional evaluation stamp, calibration,
		/// optional 32-bit CMYK config, stamping and dithering config. Empty fragments still leave
		/// an empty line. A null ICC container makes calibration throw.
		/// </summary>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupDither(LantavoPrintObject printObject, LantavoIccContainer iccContainer)
		{
			if (printObject == null)
			{
				throw new ArgumentNullException("printObject");
			}

			StringBuilder returnValue = new StringBuilder();

			string filteringBeforeIcc = string.Empty;

			// The scan-to-file filter chain is converted for the page's colour mode; other modes
			// leave it empty. Only the raster reader uses it, and it appends the chain before its
			// ICC filtering.
			if (printObject.ScanToFileFilterChain != null)
			{
				switch (printObject.PageDetail.ColorMode)
				{
					case LantavoColorMode.GreyScale:
						filteringBeforeIcc = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(printObject.ScanToFileFilterChain, LantavoFilterChainColorSpace.Grayscale);
						break;

					case LantavoColorMode.Color:
						filteringBeforeIcc = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(printObject.ScanToFileFilterChain, LantavoFilterChainColorSpace.ColorRgb);
						break;

					case LantavoColorMode.ColorCmyk:
						filteringBeforeIcc = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(printObject.ScanToFileFilterChain, LantavoFilterChainColorSpace.ColorCmyk);
						break;
				}
			}

			// needed because of total area setting must be evaluated and scaled before
			returnValue.AppendLine(GetGraphicsEngineSetupFileRead(printObject, filteringBeforeIcc, iccContainer));

			// EffectivePrintQualitySetting takes precedence; when both settings are null no
			// quality line is written.
			if (printObject.EffectivePrintQualitySetting != null)
			{
				returnValue.AppendLine(LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupPrintQualitySetting(printObject.EffectivePrintQualitySetting));
			}
			else if (printObject.PrintQualitySetting != null)
			{
				returnValue.AppendLine(LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupPrintQualitySetting(printObject.PrintQualitySetting));
			}

			// Scaling from render to print resolution comes after the read, which has already
			// applied rotation and area.
			returnValue.AppendLine(GetGraphicsEngineSetupScaling(printObject));

			if (printObject.UseSpecialDemoStamp)
			{
				// The evaluation stamp is sized from the horizontal print DPI.
				returnValue.AppendLine(LantavoGraphicsEngineParameterConverter.GetEvaluationStampGraphicsEngineSetup(printObject.PrintResolution.HorizontalDpi));
			}

			returnValue.AppendLine(GetGraphicsEngineSetupCalibration(printObject, iccContainer));

            // If the job is not CMYK and the stamp's text colour is not uniform, the pipeline
            // switches to 32-bit single-plane CMYK just before stamping.
            if( printObject.PrintQualitySetting != null && 
                printObject.PrintQualitySetting.ColorMode != LantavoColorMode.ColorCmyk && 
				printObject.Stamp != null && printObject.Stamp.TextFontColor.IsAllTheSame == false)
            {
				returnValue.AppendLine("/config=(/bits=32 /planes=1 /color_space=cmyk)");
			}

			returnValue.AppendLine(GetGraphicsEngineSetupStamping(printObject));
			// Dithering config is always last and reads PrintModeVersion from the media path.
			returnValue.AppendLine(GetDitheringGraphicsEngineSetup(printObject.MediaPrintModeVersionPath));
			
			return returnValue.ToString();
		}

		/// <summary>
		/// Dispatches on file type to the matching reader and appends a rotation. TIFF, DWF and
		/// PostScript/PDF get the effective rotation; HPGL gets Rotation.None, while its reader is
		/// itself given the effective rotation. Any other file type throws ArgumentException.
		/// </summary>
		[LantavoTraceEntryExit]
		private static string GetGraphicsEngineSetupFileRead(LantavoPrintObject printObject, string filteringBeforeIcc, LantavoIccContainer iccContainer)
		{
			if (printObject == null)
			{
				throw new ArgumentNullException("printObject");
			}

			string result = string.Empty;

			switch (printObject.FileType)
			{
				case LantavoFileType.Tiff:
				case LantavoFileType.TiffInMemory:
					result = GetGraphicsEngineSetupFileReadRaster(printObject, filteringBeforeIcc, iccContainer);
					result += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupRotate(printObject.EffectiveRotation);
					break;

				case LantavoFileType.Dwf:
					result = GetGraphicsEngineSetupFileReadDwf(printObject, iccContainer);
					result += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupRotate(printObject.EffectiveRotation);
					break;

				case LantavoFileType.Pdf:
				case LantavoFileType.Ps:
					result = GetGraphicsEngineSetupFileReadPostscript(printObject, iccContainer, false);
					result += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupRotate(printObject.EffectiveRotation);
					break;

				case LantavoFileType.Hpgl:
					result = GetGraphicsEngineSetupFileReadHpgl(printObject, iccContainer);
					result += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupRotate(LantavoRotation.None);
					break;

				default:
					throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Filetype {0} not supported", printObject.FileType), "printObject");
			}

			return result;
		}

		/// <summary>
		/// HPGL is read at the render resolution derived from the print mode and Scaling; ICC
		/// filtering is appended only for CMYK jobs.
		/// </summary>
		[LantavoTraceEntryExit]
		private static string GetGraphicsEngineSetupFileReadHpgl(LantavoPrintObject printObject, LantavoIccContainer iccContainer)
		{
			string setup = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadHpglString(
				printObject.CoreDetail.LocalFileName,
				printObject.PageDetail.PageIndex,
				printObject.PrintQualitySetting.ColorMode,
				GetEffectiveRenderResolution(printObject),
				printObject.HpglSetting,
				printObject.AreaRectangle,
				printObject.EffectiveRotation,
				printObject.HpglMinimumLineWidth,
				printObject.HpglMinimumGrayscale,
				printObject.HpglMinimumDitheredLineWidth,
				printObject.IsInkedArea);

			if (printObject.PrintQualitySetting.ColorMode == LantavoColorMode.ColorCmyk)
			{
				setup += GetIccFilteringIfNeeded(iccContainer) + Environment.NewLine;
			}

			return setup;
		}

		/// <summary>
		/// Collects PostScript import options, then either reads a single page or, when
		/// separateMultipagePsOnly is set, splits the whole file. A ScanPassCache adds get_sizes=N
		/// and the cache path; CMYK adds the container's ICC parameters.
		/// </summary>
		[LantavoTraceEntryExit]
		private static string GetGraphicsEngineSetupFileReadPostscript(LantavoPrintObject printObject, LantavoIccContainer iccContainer, bool separateMultipagePsOnly)
		{
			LantavoPrintQualitySetting effectivePrintQualitySetting = printObject.PrintQualitySetting;
			string renderPsSetup = string.Empty;

			if (!string.IsNullOrEmpty(printObject.PageDetail.ScanPassCache))
			{
				renderPsSetup += LantavoGraphicsEngineParameterCreator.CreateParameterString("get_sizes", "N");
				renderPsSetup += LantavoGraphicsEngineParameterCreator.CreateParameterString("scan_pass_cache", printObject.PageDetail.ScanPassCache);
			}

			if (effectivePrintQualitySetting.ColorMode == LantavoColorMode.ColorCmyk)
			{
				renderPsSetup += LantavoGraphicsEngineParameterConverter.GetIccParameterForPostscript(iccContainer);
			}

			LantavoResolution effectiveRenderResolution = GetEffectiveRenderResolution(printObject);
			renderPsSetup += LantavoGraphicsEngineParameterConverter.GetAdditionalParameterForPostscriptImport(
				effectivePrintQualitySetting.ColorMode,
				printObject.PsSetting,
				effectiveRenderResolution);

			string result;
			if (separateMultipagePsOnly)
			{
				// Each call names a fresh $ps_<guid>.pgf in the temp directory, so separate calls
				// do not reuse an output file name.
				string psOutFileName = String.Format(CultureInfo.InvariantCulture, "$ps_{0}.pgf", Guid.NewGuid().ToString());

				result = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileSeparatePostscriptMultipageString(
							printObject.CoreDetail.LocalFileName,
							Path.Combine(LantavoNewTools.GetTempPath(), psOutFileName),
							printObject.PrintQualitySetting.ColorMode,
							printObject.PrintQualitySetting.ColorManagementColorSpace,
							effectiveRenderResolution,
							printObject.AreaRectangle,
							renderPsSetup);
			}
			else
			{
				// first file is ICM enabled
				result = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadPostscriptString(
					printObject.CoreDetail.LocalFileName,
					printObject.PageDetail.PageIndex,
					printObject.PrintQualitySetting.ColorMode,
					printObject.PrintQualitySetting.ColorManagementColorSpace,
					effectiveRenderResolution,
					printObject.AreaRectangle,
					renderPsSetup);

				// Greyscale single-page reads get black/white enhancement from PsSetting and
				// Scaling; separation mode never adds it.
				if (effectivePrintQualitySetting.ColorMode == LantavoColorMode.GreyScale)
				{
					result += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupEnhanceBlackWhiteString(printObject.PsSetting, printObject.Scaling);
				}
			}

			return result;
		}

		/// <summary>
		/// Reads a DWF page at the render resolution. The ICC step tests the requested colour mode,
		/// not the substituted one, so a greyscale job read as colour gets no ICC group.
		/// </summary>
		[LantavoTraceEntryExit]
		private static string GetGraphicsEngineSetupFileReadDwf(LantavoPrintObject printObject, LantavoIccContainer iccContainer)
		{
			LantavoColorMode columnColorMode = printObject.PrintQualitySetting.ColorMode;

			// DWF is always rendered in color. The dithering in PGF dither will convert it back
			if (columnColorMode == LantavoColorMode.GreyScale)
			{
				columnColorMode = LantavoColorMode.Color;
			}

			string fileRead = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadDwfString(
				printObject.CoreDetail.LocalFileName,
				printObject.PageDetail.PageIndex,
				columnColorMode,
				printObject.PrintQualitySetting.ColorManagementColorSpace,
				GetEffectiveRenderResolution(printObject),
				printObject.DwfMinimumLineWeight,
				printObject.AreaRectangle);

			if (printObject.PrintQualitySetting.ColorMode == LantavoColorMode.ColorCmyk)
			{
				fileRead += GetIccFilteringIfNeeded(iccContainer) + Environment.NewLine;
			}

			return fileRead;
		}

		/// <summary>
		/// Builds the TIFF read with page index, data format, crop area and embedded profile. It
		/// then appends, in order: the pre-ICC filter chain, ICC filtering, greyscale enhancement,
		/// a bits/planes config on colour mode mismatch, and a default dpi. Non-raster page detail
		/// throws ArgumentException.
		/// </summary>
		[LantavoTraceEntryExit]
		private static string GetGraphicsEngineSetupFileReadRaster(LantavoPrintObject printObject, string filteringBeforeIcc, LantavoIccContainer iccContainer)
		{
			string result = string.Empty;
			LantavoRasterPageDetail rasterDetail = printObject.PageDetail as LantavoRasterPageDetail;

			if (rasterDetail != null)
			{
				// The extracted ICC profile name is stored on the print object (null without a
				// container), and that stored value is what the reader receives.
				printObject.ExtractedIccProfileFileName = iccContainer?.ExtractedIccProfileFileName;

				result = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadRasterString(
					printObject.CoreDetail.LocalFileName,
					printObject.PageIndex,
					printObject.ImageDataFormat,
					rasterDetail.Resolution,
					printObject.AreaRectangle,
					printObject.ExtractedIccProfileFileName);

				if (!string.IsNullOrEmpty(filteringBeforeIcc))
				{
					result += filteringBeforeIcc + Environment.NewLine;
				}

				// ICC filtering needs a CMYK source page, 8 bits per sample and a CMYK target. An
				// ArgumentException raised inside is rethrown naming printObject, with the
				// original as inner exception.
				if (rasterDetail.ColorMode == LantavoColorMode.ColorCmyk)
				{
					try
					{
						// ICC fails with high precision cmyk in current FW release 15
						if (rasterDetail.BitsPerSample == 8 && printObject.PrintQualitySetting.ColorMode == LantavoColorMode.ColorCmyk)
						{
							result += GetIccFilteringIfNeeded(iccContainer) + Environment.NewLine;
						}
					}
					catch (ArgumentException e)
					{
						throw new ArgumentException("Invalid setting", "printObject", e);
					}
				}

				// Enhancement applies only to greyscale pages whose resolution was guessed.
				if (rasterDetail.ResolutionIsGuessed && rasterDetail.ColorMode == LantavoColorMode.GreyScale)
				{
					result += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupEnhanceBlackWhiteString(printObject.PsSetting, printObject.Scaling);
				}

				// When the page's colour mode differs from the requested one, a config with the
				// target's bits and one plane is added. For example, a greyscale page printed as
				// Color gets the bits the converter returns for Color.
				if (printObject.PrintQualitySetting != null && rasterDetail.ColorMode != printObject.PrintQualitySetting.ColorMode)
				{
					string config = LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"bits", LantavoGraphicsEngineParameterConverter.ConvertColorModeToRenderBits(printObject.PrintQualitySetting.ColorMode, printObject.PrintQualitySetting.ColorManagementColorSpace))
						+ " /planes=1";

					result += LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
						"config",
						config);
				}

				// A horizontal resolution of exactly 0 means none is known, and 400 dpi is written
				// instead.
				if (rasterDetail.Resolution.HorizontalDpi == 0d)
				{
					result += LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
						"config",
						LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"dpi",
						DEFAULT_RESOLUTION_VALUE));
				}
			}
			else
			{
				throw new ArgumentException("No raster page details", "printObject");
			}

			return result;
		}

		/// <summary>
		/// Returns an icc group for CMYK conversion, or empty text. Only Lab mode, or OutputProfile
		/// mode with a non-empty profile, fills the group. NoneCmyk only writes a trace; every
		/// other colour space returns empty without a trace. iccContainer is dereferenced without a
		/// null check.
		/// </summary>
		[LantavoTraceEntryExit]
		private static string GetIccFilteringIfNeeded(LantavoIccContainer iccContainer)
		{
			string plotterSetup = string.Empty;
			string iccIn = string.Empty;
			string colorManagement = string.Empty;
			string iccCmyk = string.Empty;
			string iccRgb = string.Empty;
			string extractedIccProfileFileName = string.Empty;

			if (iccContainer.ColorSpace == LantavoColorManagementColorSpace.Lab ||
				(iccContainer.ColorSpace == LantavoColorManagementColorSpace.OutputProfile && !string.IsNullOrEmpty(iccContainer.OutputProfile)))
			{
				iccCmyk = iccContainer.CmykInputIccProfileFileName;
				iccRgb = iccContainer.RgbInputIccProfileFileName;
				extractedIccProfileFileName = iccContainer.ExtractedIccProfileFileName;

				// An enabled, extracted embedded profile is listed before the default CMYK
				// profile, and the default is listed as well; RGB follows the same pattern.
				if (!string.IsNullOrEmpty(extractedIccProfileFileName) && iccContainer.CmykUseEmbeddedProfile)
				{
					iccIn += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk", extractedIccProfileFileName);
				}
				iccIn += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk", iccCmyk);

				if (!string.IsNullOrEmpty(extractedIccProfileFileName) && iccContainer.RgbUseEmbeddedProfile)
				{
					iccIn += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", extractedIccProfileFileName);
				}
				iccIn += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", iccRgb);

				iccIn += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_lab", ICC_PROFILE_LAB);

				// Lab mode outputs labu through lab.icm; OutputProfile mode outputs cmyk through
				// the configured profile.
				if (iccContainer.ColorSpace == LantavoColorManagementColorSpace.Lab)
				{
					iccIn += LantavoGraphicsEngineParameterCreator.CreateParameterString("output", "labu");
					iccIn += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_out", ICC_PROFILE_LAB);
				}
				else
				{
					iccIn += LantavoGraphicsEngineParameterCreator.CreateParameterString("output", "cmyk");
					iccIn += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_out", iccContainer.OutputProfile);
				}

				iccIn += LantavoGraphicsEngineParameterConverter.CreateParameterString("intent", iccContainer.RenderingIntent, false, false);
			}
			else if (iccContainer.ColorSpace == LantavoColorManagementColorSpace.NoneCmyk)
			{
				LantavoTracer.TraceInfo("The CMYK mode was used without color management.");
			}

			// The common flags and /ignore_missing are added only when the group has content,
			// which only the Lab/OutputProfile branch produces.
			if (!string.IsNullOrEmpty(iccIn))
			{
				iccIn += LantavoGraphicsEngineParameterCreator.CreateParameterString("find_darkest_black", iccContainer.FindDarkestBlack);
				iccIn += LantavoGraphicsEngineParameterCreator.CreateParameterString("compensate_grey", iccContainer.CompensateGrey);
				iccIn += LantavoGraphicsEngineParameterCreator.CreateParameterString("render_intent_by_icm", true);
                iccIn += "/ignore_missing ";

				plotterSetup = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("icc", iccIn);
			}

			return plotterSetup;
		}

		/// <summary>
		/// Dithering config: optional normalised extra parameters from the print mode version in
		/// their own config group, followed by a config group with dpi_x and dpi_y from the print
		/// mode resolution. A null path throws; PrintModeVersion must be set.
		/// </summary>
		[LantavoTraceEntryExit]
		public static string GetDitheringGraphicsEngineSetup(LantavoMediaPrintModeVersionPath mediaPrintModeVersionPath)
		{
			if (mediaPrintModeVersionPath == null)
			{
				throw new ArgumentNullException("mediaPrintModeVersionPath");
			}

			string additionalDitherParameters = string.Empty;
			string extraDitherParameter = LantavoGraphicsEngineParameterCreator.NormalizeString(mediaPrintModeVersionPath.PrintModeVersion.DitherParameter);

			if (!string.IsNullOrEmpty(extraDitherParameter))
			{
				additionalDitherParameters = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("config", extraDitherParameter);
			}

			string resolution = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
				"config",
				LantavoGraphicsEngineParameterCreator.CreateParameterString("dpi_x", mediaPrintModeVersionPath.PrintModeVersion.ResolutionX) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("dpi_y", mediaPrintModeVersionPath.PrintModeVersion.ResolutionY));

			return additionalDitherParameters + resolution;
		}

		/// <summary>
		/// Only CMYK jobs in Lab colour management produce output; all other combinations return
		/// empty. The default is the literal rgb output colour space. It is replaced by a flt
		/// filter group when the page is non-raster or 8-bit raster, the intent is defined and the
		/// output profile file exists. A named but missing profile is traced and throws
		/// FileNotFoundException.
		/// </summary>
		[LantavoTraceEntryExit]
		private static string GetGraphicsEngineSetupCalibration(LantavoPrintObject printObject, LantavoIccContainer iccSetting)
		{
			if (printObject == null)
			{
				throw new ArgumentNullException("printObject");
			}
			if (iccSetting == null)
			{
				throw new ArgumentNullException("iccSetting");
			}

			string returnValue = string.Empty;
			string iccProfileFullFileName = iccSetting.OutputProfile;

			if (printObject.PrintQualitySetting.ColorMode == LantavoColorMode.ColorCmyk
				&& printObject.PrintQualitySetting.ColorManagementColorSpace == LantavoColorManagementColorSpace.Lab)
			{
				returnValue = "/color_space=output=rgb";

				// only do if CMYK is 8 Bit or CMYK is high resolution
				LantavoRasterPageDetail rasterpageDetail = printObject.PageDetail as LantavoRasterPageDetail;
				if (rasterpageDetail == null ||
					(rasterpageDetail.BitsPerSample == 8))
				{
					if (iccSetting.RenderingIntent != LantavoRenderingIntent.Undefined &&
						!string.IsNullOrEmpty(iccProfileFullFileName))
					{
						if (File.Exists(iccProfileFullFileName))
						{
							// white_pure is true for every intent except Colorimetric;
							// achromatic_pure follows KeepBlack.
							returnValue = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"flt",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("filter", iccProfileFullFileName) +
								LantavoGraphicsEngineParameterConverter.CreateParameterString("intent", iccSetting.RenderingIntent, false, false) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("compensate_grey", iccSetting.CompensateGrey) +
								LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
									"opt",
									LantavoGraphicsEngineParameterCreator.CreateParameterString("achromatic_pure", iccSetting.KeepBlack) +
									LantavoGraphicsEngineParameterCreator.CreateParameterString("white_pure", iccSetting.RenderingIntent != LantavoRenderingIntent.Colorimetric)));
						}
						else
						{
							LantavoTracer.TraceError("Requested dithering with non-existing calibration {0}", iccProfileFullFileName);
							throw new FileNotFoundException("Calibration file missing {0}", iccProfileFullFileName);
						}
					}
				}
			}

			return returnValue;
		}

		/// <summary>
		/// TIFF input uses the page's own resolution and ignores Scaling. Other types take the
		/// print mode's render DPI times Scaling, so 300 dpi at Scaling 0.5 gives 150. The TIFF
		/// cast throws InvalidCastException if PageDetail is another type.
		/// </summary>
		[LantavoTraceEntryExit]
		private static LantavoResolution GetEffectiveRenderResolution(LantavoPrintObject printObject)
		{
			LantavoResolution effectiveRenderResolution = null;

			if (printObject.FileType == LantavoFileType.Tiff || printObject.FileType == LantavoFileType.TiffInMemory)
			{
				effectiveRenderResolution = ((LantavoRasterPageDetail)printObject.PageDetail).Resolution;
			}
			else
			{
				effectiveRenderResolution = new LantavoResolution(printObject.MediaPrintModeVersionPath.PrintModeVersion.RenderDpi);
				effectiveRenderResolution.HorizontalDpi = effectiveRenderResolution.HorizontalDpi * printObject.Scaling;
				effectiveRenderResolution.VerticalDpi = effectiveRenderResolution.VerticalDpi * printObject.Scaling;
			}

			return effectiveRenderResolution;
		}

		/// <summary>
		/// Computes per-axis factors from render to print resolution, times Scaling and any
		/// positive additional factor, and writes them with the print resolution. Example: render
		/// DPI 300 at Scaling 0.5 gives 150; with print 600 the factor is 600 / 150 * 0.5 = 2 on
		/// each axis.
		/// </summary>
		[LantavoTraceEntryExit]
		private static string GetGraphicsEngineSetupScaling(LantavoPrintObject printObject)
		{
			if (printObject == null)
			{
				throw new ArgumentNullException("printObject");
			}

			LantavoResolution effectiveRenderResolution = GetEffectiveRenderResolution(printObject);
			LantavoResolution printResolution = printObject.PrintResolution;

			bool rotated90Or270 = printObject.EffectiveRotation == LantavoRotation.Deg90 || printObject.EffectiveRotation == LantavoRotation.Deg270;

			// At 90 or 270 degrees non-square resolutions swap axes before dividing; print 600x300
			// rotated 90 degrees becomes 300x600. Square resolutions are left as they are.
			if (effectiveRenderResolution.AspectRatio != 1.0d)
			{
				if (rotated90Or270)
				{
					effectiveRenderResolution = new LantavoResolution(effectiveRenderResolution.VerticalDpi, effectiveRenderResolution.HorizontalDpi);
				}
			}

			if (printResolution.AspectRatio != 1.0d)
			{
				if (rotated90Or270)
				{
					printResolution = new LantavoResolution(printResolution.VerticalDpi, printResolution.HorizontalDpi);
				}
			}

			double scalingX = (printResolution.HorizontalDpi / effectiveRenderResolution.HorizontalDpi) * printObject.Scaling;
			double scalingY = (printResolution.VerticalDpi / effectiveRenderResolution.VerticalDpi) * printObject.Scaling;

			// additional scalings from other sources, like roll orintaion in additional scaling tag of printObject

			if (printObject.AdditionalScaleFactorX > 0)
			{
				scalingX *= printObject.AdditionalScaleFactorX;
			}
			if (printObject.AdditionalScaleFactorY > 0)
			{
				scalingY *= printObject.AdditionalScaleFactorY;
			}

			// The resolution is rebuilt from the possibly swapped print values, so the written
			// resolution matches the rotated axes.
			string scaleFactor = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupScaleByFactor(scalingX, scalingY);
			string res = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupResolutionString(new LantavoResolution(printResolution.HorizontalDpi, printResolution.VerticalDpi));

			return scaleFactor + res;
		}

		/// <summary>
		/// Stamp setup is produced only when a stamp exists. It uses the unrotated panel rectangle,
		/// Scaling, rotation and requested colour mode, with null as the last argument.
		/// </summary>
		[LantavoTraceEntryExit]
		private static string GetGraphicsEngineSetupStamping(LantavoPrintObject printObject)
		{
			if (printObject == null)
			{
				throw new ArgumentNullException("printObject");
			}

			string returnValue = string.Empty;

			if (printObject.Stamp != null)
			{
				returnValue = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupStamping(
					printObject.Stamp,
					printObject.PanelRectangle,
					printObject.Scaling,
					printObject.EffectiveRotation,
					printObject.PrintQualitySetting.ColorMode,
					null);
			}

			return returnValue;
		}

		/// <summary>
		/// Maps one colorant to a planes override: C to 2, M to 4, Y to 8. K and Unknown produce
		/// nothing, and any other value is traced as an error and also produces nothing.
		/// </summary>
		private static string GetMonochromeColorantSetup(LantavoColorantColor monochromeColorant)
		{
			string returnValue = string.Empty;
			switch (monochromeColorant)
			{
				case LantavoColorantColor.C:
					returnValue = "/planes_override=2";
					break;

				case LantavoColorantColor.M:
					returnValue = "/planes_override=4";
					break;

				case LantavoColorantColor.Y:
					returnValue = "/planes_override=8";
					break;

				case LantavoColorantColor.K:
				case LantavoColorantColor.Unknown:
					// nothing to do
					break;

				default:
					LantavoTracer.TraceError("Monochrome colorant {0} not supported", monochromeColorant);
					break;
			}
			return returnValue;
		}

		/// <summary>
		/// Returns a parameter list, which describe the way to print/plot the rendered file
		/// </summary>
		/// <param name="connectionEntry">
		/// Connection detail (Port discription which is needed for the print)
		/// </param>
		/// <param name="jobTitle">
		/// Title of the print job
		/// </param>
		/// <param name="userName">
		/// Owner of the print job
		/// </param>
		/// <returns>
		/// String with all settigs for print
		/// </returns>
		[LantavoTraceEntryExit]
		private static string GetOutPath(LantavoConnectionBase connectionEntry, string jobTitle, string userName)
		{
			string outputSetup = string.Empty;

			// Each connection type is tried with as, and a later matching block would overwrite an
			// earlier result. A null or unmatched connection returns empty text.
			LantavoConnectionLpt connectionLpt = connectionEntry as LantavoConnectionLpt;
			LantavoConnectionIp connectionIp = connectionEntry as LantavoConnectionIp;
			LantavoConnectionWindowsPrinter connectionWindowsPrinter = connectionEntry as LantavoConnectionWindowsPrinter;
			LantavoConnectionLpr connectionLpr = connectionEntry as LantavoConnectionLpr;
			LantavoConnectionDorrelor connectionDorrelor = connectionEntry as LantavoConnectionDorrelor;
			LantavoConnectionFolder connectionFolder = connectionEntry as LantavoConnectionFolder;
			LantavoConnectionOpenApi connectionOpenApi = connectionEntry as LantavoConnectionOpenApi;

			if (connectionLpt != null)
			{
				// LPT: device name lpt plus port number, with write_timeout 2000.
				outputSetup =
					LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
						"out",
						LantavoGraphicsEngineParameterCreator.CreateParameterString("name", "lpt" + connectionLpt.Port.ToString(CultureInfo.InvariantCulture)) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("write_timeout", 2000));
			}

			if (connectionIp != null)
			{
				// TCP/IP: keep-alive socket to host and port, with cache 15000.
				outputSetup =
					LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
						"out",
						LantavoGraphicsEngineParameterCreator.CreateParameterString("name", "tcpip_keep_alive:" + connectionIp.Hostname) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("socket", connectionIp.Port) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("cache", 15000) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("keep_alive", true));
			}

			if (connectionWindowsPrinter != null)
			{
				// Windows printer: queue and job title are nested inside the name value; write_opt
				// max_copies=1 is added.
				outputSetup =
					LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
						"out",
						LantavoGraphicsEngineParameterCreator.CreateParameterString("name", "printer:(" +
							LantavoGraphicsEngineParameterCreator.CreateParameterString("queue", connectionWindowsPrinter.PrinterName) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString("title", jobTitle) + ")"));

				outputSetup += LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"write_opt",
					LantavoGraphicsEngineParameterCreator.CreateParameterString("max_copies", 1));
			}

			if (connectionLpr != null)
			{
				// The LPR user is the connection's own user name when set, otherwise the job
				// owner.
				string userNameTemp = userName;
				if (!string.IsNullOrEmpty(connectionLpr.UserName))
				{
					userNameTemp = connectionLpr.UserName;
				}

				string lprSetup =
						LantavoGraphicsEngineParameterCreator.CreateParameterString("name", "lpr://" + connectionLpr.Hostname) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("jobtitle", jobTitle) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("user", userNameTemp) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("queue", connectionLpr.Queue) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("cache", 2048) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("keep_alive", true);

				// size is sent only when positive.
				if (connectionLpr.Size > 0)
				{
					lprSetup += LantavoGraphicsEngineParameterCreator.CreateParameterString("size", connectionLpr.Size);
				}

				outputSetup = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"out",
					lprSetup);

				// LPR returns here, so no later check can replace its result.
				return outputSetup;
			}

			if (connectionDorrelor != null)
			{
				// These connection types write bare parameters with no out group.
				outputSetup =
					LantavoGraphicsEngineParameterCreator.CreateParameterString("hostname", connectionDorrelor.Hostname) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("controller", "powerprint");
			}

			if (connectionFolder != null)
			{
				outputSetup =
					LantavoGraphicsEngineParameterCreator.CreateParameterString("directory", connectionFolder.FolderName);
			}

			if (connectionOpenApi != null)
			{
				// OpenAPI connections get no output path.
				outputSetup = String.Empty;
			}

			return outputSetup;
		}

		/// <summary>
		/// Builds the feeder table: maximum printable size in mm, then four
		/// size/medium/availability entries for each installed feeder whose loaded media has a bidi
		/// media id. Example: installed roll index 1 without ParameterName gives roll_1_size,
		/// roll_1_ysize, roll_1_medium and roll_1_avail. A null printer throws.
		/// </summary>
		[LantavoTraceEntryExit]
		private static string GetRollSettingForGff(LantavoPrinterInfo printerInfo)
		{
			if (printerInfo == null)
			{
				throw new ArgumentNullException("printerInfo");
			}

			string result = string.Empty;

			result = LantavoGraphicsEngineParameterCreator.CreateParameterString("max_x_mm", printerInfo.MaximumSize.X) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("max_y_mm", printerInfo.MaximumSize.Y);

			foreach (LantavoFeeder feeder in printerInfo.PrinterStateInfo.Feeders)
			{
				if (feeder.Installed.Installed)
				{
					string feederName = string.Empty;
					// An explicit ParameterName wins; otherwise the name comes from type and
					// index, with OpenAPI trays named roll_ like rolls. A type not listed leaves
					// the name empty, giving keys like _size.
					if (string.IsNullOrEmpty(feeder.ParameterName))
					{
						switch (feeder.Type)
						{
							case LantavoFeederType.Roll:
								feederName = "roll_" + feeder.Index.ToString(CultureInfo.InvariantCulture);
								break;

							case LantavoFeederType.Tray:
								if (printerInfo.ActiveConnection is LantavoConnectionOpenApi)
								{
									feederName = "roll_" + feeder.Index.ToString(CultureInfo.InvariantCulture);
									
								}
								else
								{
									feederName = "tray_" + feeder.Index.ToString(CultureInfo.InvariantCulture);
								}
								break;

							case LantavoFeederType.Manual:
								feederName = "tray_manual";
								break;
						}
					}
					else
					{
						feederName = feeder.ParameterName;
					}

					// Installed feeders without loaded media or without a bidi media id add
					// nothing.
					if (feeder.LoadedMedia != null && feeder.LoadedMedia.MediaIdBidi != null && feeder.LoadedMedia.MediaIdBidi.MediaId != null)
					{
						result += LantavoGraphicsEngineParameterCreator.CreateParameterString(feederName + "_size", feeder.LoadedMedia.MediaSize.X) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString(feederName + "_ysize", feeder.LoadedMedia.MediaSize.Y) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString(feederName + "_medium", feeder.LoadedMedia.MediaIdBidi.MediaId) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString(feederName + "_avail", "available");
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Picks the label style: ng_label when DoCropOnPrinterMargins is set, else
		/// win_label_border. Returns empty when the label is missing, has no fields or is disabled.
		/// </summary>
		private static string GetGraphicsEngineTechnicalLabel(LantavoPrintObject printObject)
		{
			string returnValue;
			if (printObject.TechnicalLabel != null && printObject.TechnicalLabel.LabelFields != LantavoTechnicalLabelFields.None && printObject.TechnicalLabel.UseLabel)
			{
				string technicalLabelText = GetTechnicalLabelText(printObject);

				if (printObject.DoCropOnPrinterMargins)
				{
					returnValue = GetGraphicsEngineTechnicalLabel_NgLabel(printObject, technicalLabelText);
				}
				else
				{
					returnValue = GetGraphicsEngineTechnicalLabel_WinLabelBorder(printObject, technicalLabelText);
				}
			}
			else
			{
				returnValue = string.Empty;
			}

			return returnValue;
		}

		/// <summary>
		/// Builds a win_label_border group. The side comes from the first word of the position.
		/// max_width is the panel width for top and bottom or its height for left and right,
		/// converted with the horizontal print DPI. An unknown position is traced, falls back to
		/// top and keeps max_width 0.
		/// </summary>
		private static string GetGraphicsEngineTechnicalLabel_WinLabelBorder(LantavoPrintObject printObject, string technicalLabelText)
		{
			string position = string.Empty;
			double winLabelBorderMaxWidth = 0;
			switch (printObject.TechnicalLabel.Position)
			{
				case LantavoLabelPosition.TopLeft:
				case LantavoLabelPosition.TopCenter:
				case LantavoLabelPosition.TopRight:
					position = "top";
					winLabelBorderMaxWidth = printObject.PanelRectangle.Size.Width;
					break;

				case LantavoLabelPosition.BottomLeft:
				case LantavoLabelPosition.BottomCenter:
				case LantavoLabelPosition.BottomRight:
					position = "bottom";
					winLabelBorderMaxWidth = printObject.PanelRectangle.Size.Width;
					break;

				case LantavoLabelPosition.LeftBottom:
				case LantavoLabelPosition.LeftCenter:
				case LantavoLabelPosition.LeftTop:
					position = "left";
					winLabelBorderMaxWidth = printObject.PanelRectangle.Size.Height;
					break;

				case LantavoLabelPosition.RightBottom:
				case LantavoLabelPosition.RightCenter:
				case LantavoLabelPosition.RightTop:
					position = "right";
					winLabelBorderMaxWidth = printObject.PanelRectangle.Size.Height;
					break;

				default:
					LantavoTracer.TraceError("Invalid label position {0}", printObject.TechnicalLabel.Position);
					position = "top";
					break;
			}

			// scale is VerticalDpi * 0.01, so 600 dpi gives 6; text wraps to at most four lines.
			string parameter =
				LantavoGraphicsEngineParameterCreator.CreateParameterString("text", technicalLabelText) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("text_border", position) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("scale", printObject.PrintResolution.VerticalDpi * 0.01d) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("max_width", winLabelBorderMaxWidth.FromMillimeterToPixel(printObject.PrintResolution.HorizontalDpi)) +
				"/word_wrap /max_lines=4 /render_size=50 ";

			// TopLeft, RightBottom, BottomRight and LeftTop align right; the four Center positions
			// centre; TopRight, RightTop, BottomLeft and LeftBottom align left. An unknown
			// position adds no alignment.
			switch (printObject.TechnicalLabel.Position)
			{
				case LantavoLabelPosition.TopLeft:
				case LantavoLabelPosition.RightBottom:
				case LantavoLabelPosition.BottomRight:
				case LantavoLabelPosition.LeftTop:
					parameter += "/xalign=right";
					break;
				case LantavoLabelPosition.TopCenter:
				case LantavoLabelPosition.RightCenter:
				case LantavoLabelPosition.BottomCenter:
				case LantavoLabelPosition.LeftCenter:
					parameter += "/xalign=center";
					break;
				case LantavoLabelPosition.TopRight:
				case LantavoLabelPosition.RightTop:
				case LantavoLabelPosition.BottomLeft:
				case LantavoLabelPosition.LeftBottom:
					parameter += "/xalign=left";
					break;
			}

			return LantavoGraphicsEngineParameterCreator.CreateParameterGroup("win_label_border", parameter);
		}

		/// <summary>
		/// Builds an ng_label group placed by relative x/y and an angle. Top positions use 180
		/// degrees at y 0, bottom 0 degrees at y 1, left 270 at x 0, right 90 at x 1. Along the
		/// edge the second word chooses 0, 0.5 or 1. Each margin starts at 0.1 mm; the printer
		/// border is added on the label's side and the two adjacent sides, not the opposite one.
		/// </summary>
		private static string GetGraphicsEngineTechnicalLabel_NgLabel(LantavoPrintObject printObject, string technicalLabelText)
		{
			double xMultiplier, yMultiplier, rotation;
			// Example: TopCenter with printer border top 5, left 3, right 3 gives t 5.1, l 3.1, r
			// 3.1, b 0.1, x 0.5, y 0 and angle 180.
			LantavoMillimeterBorderPlain totalMargin = new LantavoMillimeterBorderPlain(0.1d);

			switch (printObject.TechnicalLabel.Position)
			{
				case LantavoLabelPosition.TopLeft:
					rotation = 180;
					xMultiplier = 0;
					yMultiplier = 0;

					if (printObject.PrinterBorder != null)
					{
						totalMargin.Top += printObject.PrinterBorder.Top;
						totalMargin.Left += printObject.PrinterBorder.Left;
						totalMargin.Right += printObject.PrinterBorder.Right;
					}
					break;

				case LantavoLabelPosition.TopCenter:
					rotation = 180;
					xMultiplier = 0.5d;
					yMultiplier = 0;

					if (printObject.PrinterBorder != null)
					{
						totalMargin.Top += printObject.PrinterBorder.Top;
						totalMargin.Left += printObject.PrinterBorder.Left;
						totalMargin.Right += printObject.PrinterBorder.Right;
					}
					break;

				case LantavoLabelPosition.TopRight:
					rotation = 180;
					xMultiplier = 1;
					yMultiplier = 0;

					if (printObject.PrinterBorder != null)
					{
						totalMargin.Top += printObject.PrinterBorder.Top;
						totalMargin.Left += printObject.PrinterBorder.Left;
						totalMargin.Right += printObject.PrinterBorder.Right;
					}
					break;

				case LantavoLabelPosition.BottomLeft:
					rotation = 0;
					xMultiplier = 0;
					yMultiplier = 1;

					if (printObject.PrinterBorder != null)
					{
						totalMargin.Bottom += printObject.PrinterBorder.Bottom;
						totalMargin.Left += printObject.PrinterBorder.Left;
						totalMargin.Right += printObject.PrinterBorder.Right;
					}
					break;

				case LantavoLabelPosition.BottomCenter:
					rotation = 0;
					xMultiplier = 0.5d;
					yMultiplier = 1;

					if (printObject.PrinterBorder != null)
					{
						totalMargin.Bottom += printObject.PrinterBorder.Bottom;
						totalMargin.Left += printObject.PrinterBorder.Left;
						totalMargin.Right += printObject.PrinterBorder.Right;
					}
					break;

				case LantavoLabelPosition.BottomRight:
					rotation = 0;
					xMultiplier = 1;
					yMultiplier = 1;

					if (printObject.PrinterBorder != null)
					{
						totalMargin.Bottom += printObject.PrinterBorder.Bottom;
						totalMargin.Left += printObject.PrinterBorder.Left;
						totalMargin.Right += printObject.PrinterBorder.Right;
					}
					break;

				case LantavoLabelPosition.LeftBottom:
					rotation = 270;
					xMultiplier = 0;
					yMultiplier = 0;

					if (printObject.PrinterBorder != null)
					{
						totalMargin.Left += printObject.PrinterBorder.Left;
						totalMargin.Top += printObject.PrinterBorder.Top;
						totalMargin.Bottom += printObject.PrinterBorder.Bottom;
					}
					break;

				case LantavoLabelPosition.LeftCenter:
					rotation = 270;
					xMultiplier = 0;
					yMultiplier = 0.5d;

					if (printObject.PrinterBorder != null)
					{
						totalMargin.Left += printObject.PrinterBorder.Left;
						totalMargin.Top += printObject.PrinterBorder.Top;
						totalMargin.Bottom += printObject.PrinterBorder.Bottom;
					}
					break;

				case LantavoLabelPosition.LeftTop:
					rotation = 270;
					xMultiplier = 0;
					yMultiplier = 1;

					if (printObject.PrinterBorder != null)
					{
						totalMargin.Left += printObject.PrinterBorder.Left;
						totalMargin.Top += printObject.PrinterBorder.Top;
						totalMargin.Bottom += printObject.PrinterBorder.Bottom;
					}
					break;

				case LantavoLabelPosition.RightBottom:
					rotation = 90;
					xMultiplier = 1;
					yMultiplier = 0;

					if (printObject.PrinterBorder != null)
					{
						totalMargin.Right += printObject.PrinterBorder.Right;
						totalMargin.Top += printObject.PrinterBorder.Top;
						totalMargin.Bottom += printObject.PrinterBorder.Bottom;
					}
					break;

				case LantavoLabelPosition.RightCenter:
					rotation = 90;
					xMultiplier = 1;
					yMultiplier = 0.5d;

					if (printObject.PrinterBorder != null)
					{
						totalMargin.Right += printObject.PrinterBorder.Right;
						totalMargin.Top += printObject.PrinterBorder.Top;
						totalMargin.Bottom += printObject.PrinterBorder.Bottom;
					}
					break;

				case LantavoLabelPosition.RightTop:
					rotation = 90;
					xMultiplier = 1;
					yMultiplier = 1;

					if (printObject.PrinterBorder != null)
					{
						totalMargin.Right += printObject.PrinterBorder.Right;
						totalMargin.Top += printObject.PrinterBorder.Top;
						totalMargin.Bottom += printObject.PrinterBorder.Bottom;
					}
					break;

				// Unknown positions are placed exactly like TopCenter, with a trace.
				default:
					rotation = 180;
					xMultiplier = 0.5d;
					yMultiplier = 0;

					if (printObject.PrinterBorder != null)
					{
						totalMargin.Top += printObject.PrinterBorder.Top;
						totalMargin.Left += printObject.PrinterBorder.Left;
						totalMargin.Right += printObject.PrinterBorder.Right;
					}
					LantavoTracer.TraceError("Invalid label position {0}; use {1} instead", printObject.TechnicalLabel.Position, LantavoLabelPosition.TopCenter);
					break;
			}

			// Text height is fixed at 3 mm and word wrap is on.
			string parameter =
				LantavoGraphicsEngineParameterCreator.CreateParameterString("text", technicalLabelText) +
				LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
						"border_mm",
						LantavoGraphicsEngineParameterCreator.CreateParameterString("l", totalMargin.Left) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("t", totalMargin.Top) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("r", totalMargin.Right) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("b", totalMargin.Bottom)) +
				LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
						"rel_placement",
						LantavoGraphicsEngineParameterCreator.CreateParameterString("x", xMultiplier) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("y", yMultiplier)) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("text_height_mm", 3) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("angle", rotation) +
						LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
						"text_opt",
						LantavoGraphicsEngineParameterCreator.CreateParameterString("word_wrap", true));

			return LantavoGraphicsEngineParameterCreator.CreateParameterGroup("ng_label", parameter);
		}

		/// <summary>
		/// Collects the enabled label fields in a fixed order, each only when its text is present,
		/// and joins them with " | "; no present fields gives empty text. The date is the current
		/// local time in invariant format. ColorManagement and Scale test IsNullOrEmpty, so
		/// whitespace-only text is kept for those two.
		/// </summary>
		private static string GetTechnicalLabelText(LantavoPrintObject printObject)
		{
			List<string> textElements = new List<string>();

			LantavoTechnicalLabelFields field = printObject.TechnicalLabel.LabelFields;

			if (field.HasFlag(LantavoTechnicalLabelFields.Date))
			{
				textElements.Add(DateTime.Now.ToString(CultureInfo.InvariantCulture));
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.ProgramName) && !string.IsNullOrWhiteSpace(printObject.ProgramNameHint))
			{
				textElements.Add(printObject.ProgramNameHint);
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.ProgramVersionHint) && !string.IsNullOrWhiteSpace(printObject.ProgramVersionHint))
			{
				textElements.Add(printObject.ProgramVersionHint);
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.DpiScan) && !string.IsNullOrWhiteSpace(printObject.SourceDpiHint))
			{
				textElements.Add(printObject.SourceDpiHint);
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.DpiPrint) && !string.IsNullOrWhiteSpace(printObject.OutputDpiHint))
			{
				textElements.Add(printObject.OutputDpiHint);
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.DeviceScan) && !string.IsNullOrWhiteSpace(printObject.ScannerHint))
			{
				textElements.Add(printObject.ScannerHint);
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.DevicePrint) && !string.IsNullOrWhiteSpace(printObject.PrinterHint))
			{
				textElements.Add(printObject.PrinterHint);
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.AppliedFilter) && !string.IsNullOrWhiteSpace(printObject.FilterHint))
			{
				textElements.Add(printObject.FilterHint);
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.ColorManagement) && !string.IsNullOrEmpty(printObject.ColorManagementHint))
			{
				textElements.Add(printObject.ColorManagementHint);
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.Scale) && !string.IsNullOrEmpty(printObject.ScaleHint))
			{
				textElements.Add(printObject.ScaleHint);
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.WorkstationName) && !string.IsNullOrWhiteSpace(printObject.WorkstationHint))
			{
				textElements.Add(printObject.WorkstationHint);
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.JobNumber) && !string.IsNullOrWhiteSpace(printObject.JobNumberHint))
			{
				textElements.Add(printObject.JobNumberHint);
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.JobOwner) && !string.IsNullOrWhiteSpace(printObject.JobOwnerHint))
			{
				textElements.Add(printObject.JobOwnerHint);
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.JobTitle) && !string.IsNullOrWhiteSpace(printObject.JobTitleHint))
			{
				textElements.Add(printObject.JobTitleHint);
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.Preset) && !string.IsNullOrWhiteSpace(printObject.FileSpecificPresetHint))
			{
				textElements.Add(printObject.FileSpecificPresetHint);
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.Cost) && !string.IsNullOrWhiteSpace(printObject.AccountingHint))
			{
				textElements.Add(printObject.AccountingHint);
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.PageSetCopyNumber) && !string.IsNullOrWhiteSpace(printObject.PageSetCopyNumberHint))
			{
				textElements.Add(printObject.PageSetCopyNumberHint);
			}
			if (field.HasFlag(LantavoTechnicalLabelFields.FileName) && !string.IsNullOrWhiteSpace(printObject.FileNameHint))
			{
				textElements.Add(printObject.FileNameHint);
			}
			return string.Join(" | ", textElements);
		}

		/// <summary>
		/// Builds the pgf read step: the input file, a reader cropped to the area in pixels at the
		/// given resolution, and a skip group forcing the output to that same width and height. A
		/// null area or resolution, or an empty file name, throws.
		/// </summary>
		[LantavoTraceEntryExit]
		private static string GetGraphicsEngineSetupReadDitheredFile(string fileName, LantavoMillimeterRectangle area, LantavoResolution resolution)
		{
			if (area == null)
			{
				throw new ArgumentNullException("area");
			}

			if (resolution == null)
			{
				throw new ArgumentNullException("resolution");
			}

			if (string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentException("Invalid file name", "fileName");
			}

			// The reader type is the extension without its dot, so "page.pgf" gives "pgf". A name
			// without an extension gives an empty extension, and Remove(0, 1) then throws
			// ArgumentOutOfRangeException.
			string extension = Path.GetExtension(fileName).Remove(0, 1);

			string fileInputParameter = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
				"in",
				LantavoGraphicsEngineParameterCreator.CreateParameterString("name", fileName)) + Environment.NewLine;

			var areaPixel = area.ToPixelRectangle(resolution);

			string cutting =
				LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"reader",
					LantavoGraphicsEngineParameterCreator.CreateParameterString("type", extension) +
					"/use_first_index " +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("cut_len", areaPixel.Size.Width) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("cut_lin", areaPixel.Size.Height) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("cut_x", areaPixel.Position.Left) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("cut_y", areaPixel.Position.Top));

			string skip =
				LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"skip",
					LantavoGraphicsEngineParameterCreator.CreateParameterString("len", areaPixel.Size.Width) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("lin", areaPixel.Size.Height) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("force_len", true) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("force_lin", true));

			return fileInputParameter + cutting + skip;
		}

		/// <summary>
		/// Maps the panel into the frame of the rotated area. With area 100 x 200 and a panel at
		/// left 10, top 20, size 30 x 40: Deg180 builds (60, 140, 30, 40), Deg90 builds (20, 60,
		/// 40, 30) and Deg270 builds (140, 10, 40, 30). None and unknown values return the panel
		/// unchanged, the latter with a trace.
		/// </summary>
		[LantavoTraceEntryExit]
		private static LantavoMillimeterRectangle RotatePanelRectangle(LantavoMillimeterRectangle panelRectangle, LantavoMillimeterRectangle areaRectangle, LantavoRotation rotation)
		{
			switch (rotation)
			{
				case LantavoRotation.None:
					return panelRectangle;

				case LantavoRotation.Deg180:
					return new LantavoMillimeterRectangle(
						areaRectangle.Size.Width - panelRectangle.Position.Left - panelRectangle.Size.Width,
						areaRectangle.Size.Height - panelRectangle.Position.Top - panelRectangle.Size.Height,
						panelRectangle.Size.Width,
						panelRectangle.Size.Height);

				case LantavoRotation.Deg270:
					return new LantavoMillimeterRectangle(
						areaRectangle.Size.Height - panelRectangle.Position.Top - panelRectangle.Size.Height,
						panelRectangle.Position.Left,
						panelRectangle.Size.Height,
						panelRectangle.Size.Width);

				case LantavoRotation.Deg90:
					return new LantavoMillimeterRectangle(
						panelRectangle.Position.Top,
						areaRectangle.Size.Width - panelRectangle.Position.Left - panelRectangle.Size.Width,
						panelRectangle.Size.Height,
						panelRectangle.Size.Width);

				default:
					LantavoTracer.TraceThisCannotHappen("Invalid rotation {0}", rotation);
					return panelRectangle;
			}
		}
	}
}
