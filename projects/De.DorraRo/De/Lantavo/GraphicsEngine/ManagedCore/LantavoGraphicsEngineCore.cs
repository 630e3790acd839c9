namespace De.Lantavo.GraphicsEngine.ManagedCore
    {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using De.DorraRo;
    using De.DorraRo.Model;
    using De.Lantavo.Scanner;

    /// <summary>
    /// Managed front end to the native graphics engine: each public method builds an input and an
    /// output setup string, hands both to one engine call and throws LantavoGffCallFailedException
    /// when that call reports failure.
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1404:CodeAnalysisSuppressionMustHaveJustification", Justification = "Reviewed.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1405:DebugAssertMustProvideMessageText", Justification = "Reviewed.")]
    public class LantavoGraphicsEngineCore : LantavoManagedGffWrapper, ILantavoGraphicsEngineCore
        {
        /// <summary>
        /// Subfolder under the temp path where tile previews with relative file names are written.
        /// </summary>
        private const string PREVIEWS_SUBDIRECTORY_NAME = "ServerPreviews";

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoGraphicsEngineCore"/> class.
        /// </summary>
        /// <param name="graphicsEngineDirectory">The directory of the graphics engine (i.e. GFF).</param>
        /// <param name="graphicsEngineDataDirectory">The data directory for GFF.</param>
        /// <param name="graphicsEngineDebugPath">The path of the folder where log files shall be written.</param>
        /// <param name="verboseMode">If <c>true</c>, run GFF in verbose mode.</param>
        public LantavoGraphicsEngineCore(
            string graphicsEngineDirectory,
            string graphicsEngineDataDirectory,
            string graphicsEngineDebugPath,
            bool verboseMode)
            : base(graphicsEngineDirectory, graphicsEngineDataDirectory, graphicsEngineDebugPath, verboseMode)
            {
            // The engine is loaded in the constructor, so every instance is ready for calls once
            // constructed and construction fails if loading fails.
            this.LoadGraphicsEngine();
            }

        #region Printing
        /// <summary>
        /// Run print task with GFF and handling progress.
        /// </summary>
        /// <param name="commandParameter">The rundata of the gff print task.</param>
        /// <param name="costTrackingEventHandler">Tracks the number of copies already printed.</param>
        /// <param name="progressEventHandler">Triggers an async progress event.</param>
        /// <returns>
        /// Print result informations.
        /// </returns>
        /// <exception cref="ArgumentNullException">If <paramref name="commandParameter"/> is a <c>null</c> reference.</exception>
        /// <exception cref="LantavoGffCallFailedException">If GFF call has failed.</exception>
        [LantavoTraceEntryExit]
        public LantavoPrinterReturnInfo RunGraphicsEnginePrint(
            LantavoGffCommandParameterPrint commandParameter,
            EventHandler<LantavoCostTrackingEventArgs> costTrackingEventHandler,
            EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            {
            // Reject null before any engine work so nothing is allocated or started for an invalid
            // request.
            if (commandParameter == null)
                {
                throw new ArgumentNullException("commandParameter");
                }

            // The engine call fills this object in place; it is only returned when the call
            // succeeded.
            LantavoPrinterReturnInfo printInfo = new LantavoPrinterReturnInfo();

            // Cost tracking and progress handlers may be null; they are passed through unchanged
            // to the engine call.
            if (!this.EngineCallPrint(commandParameter, printInfo, costTrackingEventHandler, progressEventHandler))
                {
                MethodBase method = MethodBase.GetCurrentMethod();
                string exceptionMsg = LantavoNewToolsPortable.ExceptionFormat("Call to \"{0}()\" failed.", method);

                LantavoTracer.TraceError(exceptionMsg);
                throw new LantavoGffCallFailedException(exceptionMsg);
                }

            return printInfo;
            }

        /// <summary>
        /// Run GFF separator sheet print task with GFF and handling progress.
        /// </summary>
        /// <param name="commandParameter">The rundata of the gff print task.</param>
        /// <param name="progressEventHandler">Triggers an async progress event.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="commandParameter"/> is a <c>null</c> reference.</exception>
        /// <exception cref="LantavoGffCallFailedException">If GFF call has failed.</exception>
        [LantavoTraceEntryExit]
        public void RunGraphicsEngineSeparatorSheet(
            LantavoGffCommandParameterSeparatorSheet commandParameter,
            EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            {
            if (commandParameter == null)
                {
                throw new ArgumentNullException("commandParameter");
                }

            // Only the first print object is used for a separator sheet; First() throws if the
            // print task holds no print objects.
            LantavoPrintObject printObject = commandParameter.PrintTask.PrintObjects.First();

            string inputParameter = LantavoGraphicsEngineSetupCreatorPrint.GetGraphicsEngineSetupSeparatorSheet(
                commandParameter.Text,
                printObject.PrintResolution,
                commandParameter.Height);

            //// Dithering
            if (printObject.PrintQualitySetting.ColorMode == LantavoColorMode.Color)
                {
                //// Expand into a 24 bit RGB image.
                inputParameter += "/color_space=(output=rgb) /config=(/bits=24 /planes=1)";

                //// Apply the dithering values recommended for the print mode version.
                inputParameter += LantavoGraphicsEngineSetupCreatorPrint.GetDitheringGraphicsEngineSetup(printObject.MediaPrintModeVersionPath);
                }

            // An empty string is passed where other print paths pass a value, so the separator
            // sheet output setup is built without it.
            string outputParameter = LantavoGraphicsEngineSetupCreatorPrint.GetPrintSetupOutput(
                commandParameter.Printer,
                printObject,
                string.Empty,
                commandParameter.PrintModeSetup);

            // The setup strings are only sent once the dithering part has been appended, so the
            // colour branch above must stay before this call.
            if (!this.EngineCallProgress(inputParameter, outputParameter, commandParameter, progressEventHandler))
                {
                MethodBase method = MethodBase.GetCurrentMethod();
                string exceptionMsg = LantavoNewToolsPortable.ExceptionFormat("Call to \"{0}()\" failed.", method);
                LantavoTracer.TraceError(exceptionMsg);
                throw new LantavoGffCallFailedException(exceptionMsg);
                }
            }
        #endregion

        #region GffCall
        /// <summary>
        /// Run GFF call
        /// </summary>
        /// <param name="engineCallIn">
        /// The In-Parameter for the GFF (i.e. Input for E.g. GFF Aggregates Call)
        /// </param>
        /// <param name="engineCallOut">
        /// Out-Parameter for the GFF Call (i.e. Output for E.g. GFF Aggregates Call)
        /// </param>
        /// <param name="commandParameter">The command parameter.</param>
        /// <param name="progressEventHandler">Triggers an async progress event.</param>
        [LantavoTraceEntryExit]
        public void RunGraphicsEngineCallWithPreview(
            string engineCallIn,
            string engineCallOut,
            LantavoGffCommandParameter commandParameter,
            EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            {
            if (commandParameter == null)
                {
                throw new ArgumentNullException("commandParameter");
                }

            // The engine strings are passed through without any checks; callers own their syntax.
            if (!this.EngineCallProgress(engineCallIn, engineCallOut, commandParameter, progressEventHandler))
                {
                LantavoTracer.TraceError("Call to \"EngineCallProgress()\" failed.");
                throw new LantavoGffCallFailedException(LantavoNewToolsPortable.ExceptionFormat("Call to {0} failed.", "EngineCallProgress"));
                }
            }

        /// <summary>
        /// Run GFF call
        /// </summary>
        /// <param name="engineCallIn">
        /// The In-Parameter for the GFF (i.e. Input for E.g. GFF Aggregates Call)
        /// </param>
        /// <param name="engineCallOut">
        /// Out-Parameter for the GFF Call (i.e. Output for E.g. GFF Aggregates Call)
        /// </param>
        /// <param name="commandParameter">The command parameter.</param>
        /// <param name="progressEventHandler">Triggers an async progress event.</param>
        [LantavoTraceEntryExit]
        public void RunGraphicsEngineCall(
            string engineCallIn,
            string engineCallOut,
            LantavoGffCommandParameter commandParameter,
            EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            {
            if (commandParameter == null)
                {
                throw new ArgumentNullException("commandParameter");
                }

            // Same call as RunGraphicsEngineCallWithPreview; both methods only differ by name.
            if (!this.EngineCallProgress(engineCallIn, engineCallOut, commandParameter, progressEventHandler))
                {
                LantavoTracer.TraceError("Call to \"EngineCallProgress()\" failed.");
                throw new LantavoGffCallFailedException(LantavoNewToolsPortable.ExceptionFormat("Call to {0} failed.", "EngineCallProgress"));
                }
            }
        #endregion GffCall

        #region Separation

        /// <summary>
        /// Runs GFF call for multipage postscript separation.
        /// </summary>
        /// <param name="printObject">The print object for which the separation shall be performed.</param>
        /// <param name="iccContainer">Required dithering profiles.</param>
        /// <param name="commandParameter">The command parameter.</param>
        /// <param name="progressEventHandler">Triggers an async progress event.</param>
        /// <param name="multipagePsEventHandler">Triggers an async event for each page of a multipage postscript file.</param>
        [LantavoTraceEntryExit]
        public void RunGraphicsEngineCallMultipagePs(
            LantavoPrintObject printObject,
            LantavoIccContainer iccContainer,
            LantavoGffCommandParameter commandParameter,
            EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler,
            EventHandler<LantavoMultipagePsEventArgs> multipagePsEventHandler)
            {
            if (commandParameter == null)
                {
                throw new ArgumentNullException("commandParameter");
                }

            // Create input string
            string engineCallIn = LantavoGraphicsEngineSetupCreatorPrint.GetGraphicsEnginePostscriptSeparation(printObject, iccContainer);

            // Determine out parameter
            string engineCallOut = "/out_dummy";

            // The separation writes its pages through the per-page event, so the output setup is
            // only the dummy target.
            if (!this.EngineCallProcessMultipagePs(engineCallIn, engineCallOut, commandParameter, progressEventHandler, multipagePsEventHandler))
                {
                LantavoTracer.TraceError("Call to \"EngineCallProcessMultipagePs()\" failed.");
                // The message names EngineCallProgress even though EngineCallProcessMultipagePs
                // failed; search traces for both names.
                throw new LantavoGffCallFailedException(LantavoNewToolsPortable.ExceptionFormat("Call to {0} failed.", "EngineCallProgress"));
                }
            }
        #endregion Separation

        #region Histogram
        /// <summary>
        /// Creates a histogram based on the given command parameter.
        /// </summary>
        /// <param name="commandParameterHistogram">Defines how the histogram shall be created.</param>
        /// <param name="progressEventHandler">Triggers an async progress event.</param>
        /// <returns>
        /// A histogram for the given image.
        /// </returns>
        /// <exception cref="ArgumentNullException">If <paramref name="commandParameterHistogram"/> is a <c>null</c> reference.</exception>
        /// <exception cref="NotImplementedException">If the given color space is not supported.</exception>
        [LantavoTraceEntryExit]
        public unsafe LantavoHistogram CreateHistogram(LantavoGffCommandParameterHistogram commandParameterHistogram, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            {
            if (commandParameterHistogram == null)
                {
                throw new ArgumentNullException("commandParameterHistogram");
                }

            // Stays null if the unmanaged allocation returns a zero pointer, so callers must
            // handle a null result.
            LantavoHistogram histogram = null;
            LantavoHistogramStruct histogramStruct = new LantavoHistogramStruct();

            IntPtr structPointer = IntPtr.Zero;
            try
                {
                string engineCallIn = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadString(commandParameterHistogram);

                //// Allocate memory
                histogramStruct.Red = new int[256];
                // Each channel has 256 entries, one per 8-bit level, matching the 0..255 copy
                // loops below.
                histogramStruct.Green = new int[256];
                histogramStruct.Blue = new int[256];
                // The native engine writes the statistics straight into this unmanaged block; it
                // is released in the finally block on every path.
                structPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(histogramStruct));

                if (structPointer != IntPtr.Zero)
                    {
                    #region SectionInputParameter

                    // Only Win64 is accepted before the pointer is formatted into the setup
                    // string.
                    if (LantavoNewTools.GetPlatform() != LantavoPlatform.Win64)
                        {
                        throw new PlatformNotSupportedException("System architecture is not supported by GFF_DLL.");
                        }

                    // The address goes into the setup string as at least 8 hex digits, e.g.
                    // 0x1A2B3C40 becomes "1A2B3C40"; a 64-bit address keeps its higher digits.
                    string statisticsStructPtr = String.Format(CultureInfo.InvariantCulture, "{0:X8}", structPointer.ToInt64());

                    //// Add filtering string if applicable
                    engineCallIn = engineCallIn + LantavoGraphicsEngineParameterCreatorPreview.CreateFilteringGffString(commandParameterHistogram);

                    //// STATISTICS FOR RGB (or grayscale)
                    string engineCallOutFileStatsPart = string.Empty;
                    // For colour spaces other than Lab and RGB no statistics part is added, and
                    // the method throws NotImplementedException after the engine call has already
                    // run.
                    switch (commandParameterHistogram.ColorSpace)
                        {
                        case LantavoColorManagementColorSpace.CieLab:
                            //// as an example we use Lab (input) to generate Lab (output) preview, therefore the output for the Statistic Graphic is in LabU
                            engineCallIn = engineCallIn + "/color_space=(output=labu) /config=(/bits=24 /planes=1)";
                            // Lab is converted to LabU at 24 bits so the statistics can be
                            // collected in RGB mode with three 8-bit channels.
                            engineCallOutFileStatsPart = string.Format(
                                CultureInfo.InvariantCulture,
                                "/statistics=(/stat={0} /mode=rgb) ",
                                statisticsStructPtr);
                            break;
                        case LantavoColorManagementColorSpace.Rgb:
                            engineCallIn = engineCallIn + "/color_space=(output=rgb) /config=(/bits=24 /planes=1)";
                            engineCallOutFileStatsPart = string.Format(
                                CultureInfo.InvariantCulture,
                                "/statistics=(/stat={0} /mode=rgb) ",
                                statisticsStructPtr);
                            break;
                        }

                    string engineCallOutFile = engineCallOutFileStatsPart + "/out_dummy";
                    #endregion SectionInputParameter

                    #region SectionEngineCall
                    // The engine must finish before the struct is read back, otherwise the counts
                    // are still the zeroes copied in by the allocation.
                    if (!this.EngineCallProgress(engineCallIn, engineCallOutFile, commandParameterHistogram, progressEventHandler))
                        {
                        MethodBase method = MethodBase.GetCurrentMethod();
                        string exceptionMsg = LantavoNewToolsPortable.ExceptionFormat("Call to \"{0}()\" failed.", method);

                        LantavoTracer.TraceError(exceptionMsg);
                        throw new LantavoGffCallFailedException(exceptionMsg);
                        }
                    #endregion SectionEngineCall

                    #region SectionJobFileDetailStructFill
                    // Copies the unmanaged block back into managed arrays; the block is freed
                    // afterwards in finally.
                    histogramStruct = (LantavoHistogramStruct)System.Runtime.InteropServices.Marshal.PtrToStructure(
                        structPointer, typeof(LantavoHistogramStruct));

                    switch (commandParameterHistogram.ColorSpace)
                        {
                        case LantavoColorManagementColorSpace.Rgb:
                            var rgbHistogram = new LantavoHistogramRgb();

                            for (int index = 0; index <= 255; index++)
                                {
                                rgbHistogram.RedChannel.HistogramData[(byte)index] = histogramStruct.Red[index];
                                rgbHistogram.GreenChannel.HistogramData[(byte)index] = histogramStruct.Green[index];
                                rgbHistogram.BlueChannel.HistogramData[(byte)index] = histogramStruct.Blue[index];
                                }

                            histogram = rgbHistogram;

                            break;
                        case LantavoColorManagementColorSpace.CieLab:
                            var labHistogram = new LantavoHistogramLab();

                            for (int index = 0; index <= 255; index++)
                                {
                                // In Lab mode the L, a and b counts arrive in the Red, Green and
                                // Blue slots of the struct.
                                labHistogram.LChannel.HistogramData[(byte)index] = histogramStruct.Red[index];
                                labHistogram.AChannel.HistogramData[(byte)index] = histogramStruct.Green[index];
                                labHistogram.BChannel.HistogramData[(byte)index] = histogramStruct.Blue[index];
                                }

                            histogram = labHistogram;

                            break;
                        default:
                            throw new NotImplementedException(
                                LantavoNewToolsPortable.ExceptionFormat("Color space {0} not supported", commandParameterHistogram.ColorSpace));
                        }
                    #endregion SectionJobFileDetailStructFill
                    }
                }
            finally
                {
                // Free struct pointer
                if (structPointer != IntPtr.Zero)
                    {
                    // Runs even when the engine call or colour space check throws, so the
                    // unmanaged block never outlives the call.
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(structPointer);
                    }
                }

            return histogram;
            }

        /// <summary>
        /// Creates a preview based on the given parameters by writing the preview to a file and loading the resulting file afterwards.
        /// </summary>
        /// <param name="commandParameterPreview">Defines how the preview shall be created.</param>
        /// <param name="progressEventHandler">Triggers an async progress event.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="commandParameterPreview"/> is a <c>null</c> reference.</exception>
        [LantavoTraceEntryExit]
        public void CreatePreviewByFile(
            LantavoGffCommandParameterPreview commandParameterPreview,
            EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            {
            if (commandParameterPreview == null)
                {
                throw new ArgumentNullException("commandParameterPreview");
                }

            //// File preview is required e.g. for encapsulated postscript preview.

            string previewDimension = string.Empty;
            // Reassigned below from the file read string plus the optional scaling part.
            string engineCallInFile = string.Empty;

            // Always output the preview as RGB TIFF
            string engineCallOutFile = string.Format(
                CultureInfo.InvariantCulture,
                "/color_space=(output=rgb) /out_file=(/name=\"{0}\")",
                commandParameterPreview.OutputFile);

            // Read setup comes from the command parameter, e.g. source file and page.
            string engineCallInFileRead = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadString(commandParameterPreview);

            //// Only add the preview dimension parameters if a valid value for both was passed.
            if (commandParameterPreview.PreviewWidth != -1 && commandParameterPreview.PreviewHeight != -1)
                {
                // The preview only scales when both sizes are given; -1 in either one keeps the
                // source size. /prop keeps the aspect ratio within max_len by max_lin, e.g. 200 by
                // 100 limits.
                previewDimension = string.Format(
                    CultureInfo.InvariantCulture,
                    "/scale=(/max_len={0} /max_lin={1} /prop /bits=24 /median /make_isotropic=mean) ",
                    commandParameterPreview.PreviewWidth,
                    commandParameterPreview.PreviewHeight);
                }

            // The separating space keeps the read and scale parts as separate tokens even when no
            // scaling is added.
            engineCallInFile = engineCallInFileRead + " " + previewDimension;

            if (!this.EngineCallProgress(engineCallInFile, engineCallOutFile, commandParameterPreview, progressEventHandler))
                {
                MethodBase method = MethodBase.GetCurrentMethod();
                string exceptionMsg = LantavoNewToolsPortable.ExceptionFormat("Call to \"{0}()\" failed.", method);

                LantavoTracer.TraceError(exceptionMsg);
                throw new LantavoGffCallFailedException(exceptionMsg);
                }
            }

        /// <summary>
        /// Creates a preview based on the given parameters by writing the preview to a file and loading the resulting file afterwards.
        /// </summary>
        /// <param name="commandParameterPreview">Defines how the preview shall be created.</param>
        /// <param name="progressEventHandler">Triggers an async progress event.</param>
        /// <param name="dataWidth">The width of each data packet in bytes.</param>
        /// <param name="dataReceivedEventHandler">Triggers an async data received event.</param>
        /// <param name="dataInitEventHandler">Triggers an async data notification event.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="commandParameterPreview"/> is a <c>null</c> reference.</exception>
        [LantavoTraceEntryExit]
        public void CreatePreviewByFile(
            LantavoGffCommandParameterPreview commandParameterPreview,
            EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler,
            uint dataWidth,
            EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler,
            EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler)
            {
            if (commandParameterPreview == null)
                {
                throw new ArgumentNullException("commandParameterPreview");
                }

            //// File preview is required e.g. for encapsulated postscript preview.

            string previewDimension = string.Empty;
            string engineCallInFile = string.Empty;

            // Always output the preview as RGB TIFF
            string engineCallOutFile = string.Format(
                CultureInfo.InvariantCulture,
                "/color_space=(output=rgb) /out_file=(/name=\"{0}\")",
                commandParameterPreview.OutputFile);
            // Same setup as the overload above; only the engine call differs, streaming data
            // through the data events as well as writing the file.
            string engineCallInFileRead = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadString(commandParameterPreview);

            //// Only add the preview dimension parameters if a valid value for both was passed.
            if (commandParameterPreview.PreviewWidth != -1 && commandParameterPreview.PreviewHeight != -1)
                {
                previewDimension = string.Format(
                    CultureInfo.InvariantCulture,
                    "/scale=(/max_len={0} /max_lin={1} /prop /bits=24 /median /make_isotropic=mean) ",
                    commandParameterPreview.PreviewWidth,
                    commandParameterPreview.PreviewHeight);
                }

            engineCallInFile = engineCallInFileRead + " " + previewDimension;

            // dataWidth sets the packet size in bytes for dataReceivedEventHandler.
            if (!this.EngineCallProgressData(engineCallInFile, engineCallOutFile, commandParameterPreview, progressEventHandler, dataWidth, dataReceivedEventHandler, dataInitEventHandler))
                {
                MethodBase method = MethodBase.GetCurrentMethod();
                string exceptionMsg = LantavoNewToolsPortable.ExceptionFormat("Call to \"{0}()\" failed.", method);

                LantavoTracer.TraceError(exceptionMsg);
                throw new LantavoGffCallFailedException(exceptionMsg);
                }
            }

        /// <summary>
        /// Creates the preview tiles.
        /// </summary>
        /// <param name="commandParameterPreview">The command parameter preview.</param>
        /// <param name="progressEventHandler">The progress event handler.</param>
        public void CreatePreviewByFile(
            LantavoGffCommandParameterPreviewTiles commandParameterPreview,
            EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            {
            if (commandParameterPreview == null)
                {
                throw new ArgumentNullException("commandParameterPreview");
                }

            // File preview is required e.g. for encapsulated postscript preview.

            string previewDimension = string.Empty;
            string engineCallInFile = string.Empty;
            // Collects one tpipe group per tile, each on its own line, so a single engine pass
            // writes all tiles.
            var engineCallOutFile = new System.Text.StringBuilder();

            // Tile positions are absolute; converting the preview rectangle origin to pixels at
            // the output resolution lets each tile offset be made relative to it.
            long rectX = commandParameterPreview.Rectangle.Left.FromMillimeterToPixel(commandParameterPreview.OutputResolution.HorizontalDpi);
            long rectY = commandParameterPreview.Rectangle.Top.FromMillimeterToPixel(commandParameterPreview.OutputResolution.VerticalDpi);

            foreach (LantavoGffPreviewTile tile in commandParameterPreview.Tiles)
                {
                // Offsets relative to the preview origin, e.g. a tile at pixel 1200 with the
                // rectangle starting at 1000 gets offset 200.
                string tpipeParameterSkipX = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                                                                                                   "skip_x",
                                                                                                   LantavoGraphicsEngineParameterCreator.CreateParameterString("offset", (double)(tile.Rectangle.Position.Left - rectX)) + " " +
                                                                                                   LantavoGraphicsEngineParameterCreator.CreateParameterString("len", tile.Rectangle.Size.Width));

                string tpipeParameterSkipY = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                                                                                                   "skip_y",
                                                                                                   LantavoGraphicsEngineParameterCreator.CreateParameterString("offset", (double)(tile.Rectangle.Position.Top - rectY)) + " " +
                                                                                                   LantavoGraphicsEngineParameterCreator.CreateParameterString("lin", tile.Rectangle.Size.Height));

                // A scale group is only added when the tile is resized; factor 1 needs none.
                string tpipeParameterScale = tile.Scaling != 1d
                                                 ? LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                                                                                                          "scale",
                                                                                                          LantavoGraphicsEngineParameterCreator.CreateParameterString("factor", tile.Scaling) +
                                                                                                          " /bits=24 /median /make_isotropic=mean")
                                                 : string.Empty;

                string outputFileName;
                // Relative tile names are placed in the ServerPreviews folder under the temp path;
                // rooted paths are used as given.
                if (Path.IsPathRooted(tile.OutputFileName))
                    {
                    outputFileName = tile.OutputFileName;
                    }
                else
                    {
                    outputFileName = Path.Combine(LantavoNewTools.GetTempPath(), PREVIEWS_SUBDIRECTORY_NAME, tile.OutputFileName);
                    }

                string outputParam = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                                                                                            "out",
                                                                                            LantavoGraphicsEngineParameterCreator.CreateParameterString("name", outputFileName));

                // Tiles are written unpacked with motorola set to N.
                string writerParam = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                                                                                            "writer",
                                                                                            LantavoGraphicsEngineParameterCreator.CreateParameterString("type", tile.OutputFileExtension) + " " +
                                                                                            LantavoGraphicsEngineParameterCreator.CreateParameterString("pack", "0") + " " + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                                                                                                                                                                                                                                 "motorola",
                                                                                                                                                                                                                                 "N"));

                engineCallOutFile.AppendLine(
                                             LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                                                                                                    "tpipe",
                                                                                                    tpipeParameterSkipY + " " + tpipeParameterSkipX + " " + tpipeParameterScale + " /config=dpi=96 " + writerParam + " " + outputParam));
                }

            // The RGB colour space part must precede all tile pipes, so it is inserted at the
            // start after the loop.
            engineCallOutFile.Insert(0, "/color_space=(output=rgb)" + Environment.NewLine);
            // The main output goes to the dummy target; the tiles are written by the tpipes only.
            engineCallOutFile.Append("/out_dummy");

            string engineCallInFileRead = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadString(commandParameterPreview);

            //// Only add the preview dimension parameters if a valid value for both was passed.
            if (commandParameterPreview.PreviewWidth != -1 && commandParameterPreview.PreviewHeight != -1)
                {
                // Unlike the single-file previews this scale part has no /bits=24.
                previewDimension = string.Format(
                    CultureInfo.InvariantCulture,
                    "/scale=(/max_len={0} /max_lin={1} /prop /median /make_isotropic=mean) ",
                    commandParameterPreview.PreviewWidth,
                    commandParameterPreview.PreviewHeight);
                }

            //// Add filtering string if applicable
            string filterSetting = LantavoGraphicsEngineParameterCreatorPreview.CreateFilteringGffString(commandParameterPreview);
            // The filtering part sits between read and scaling, so filters are set before the
            // downscale.
            engineCallInFile = engineCallInFileRead + " " + filterSetting + " " + previewDimension;

            if (!this.EngineCallProgress(engineCallInFile, engineCallOutFile.ToString(), commandParameterPreview, progressEventHandler))
                {
                MethodBase method = MethodBase.GetCurrentMethod();
                string exceptionMsg = LantavoNewToolsPortable.ExceptionFormat("Call to \"{0}()\" failed.", method);

                LantavoTracer.TraceError(exceptionMsg);
                throw new LantavoGffCallFailedException(exceptionMsg);
                }
            }

        /// <summary>
        /// Gets the file details.
        /// </summary>
        /// <param name="commandParameterSizeDetect">The command parameter size detect.</param>
        /// <param name="sizeDetectInitEventHandler">The GFF_INFO_FILE_DETAIL_INIT event handler.</param>
        /// <param name="sizeDetectFinishedEventHandler">The GFF_INFO_FILE_DETAIL_FINISHED event handler.</param>
        /// <param name="sizeDetectPageFinishedEventHandler">The GFF_INFO_PAGE_DETAIL_FINISHED event handler.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="commandParameterSizeDetect"/> is a <c>null</c> reference.</exception>
        /// <returns>
        /// A JobFileDetail object which contains the file details.
        /// </returns>
        [LantavoTraceEntryExit]
        public LantavoFileDetail GetFileDetail(
            LantavoGffCommandParameterSizeDetect commandParameterSizeDetect,
            EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectInitEventHandler,
            EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectFinishedEventHandler,
            EventHandler<LantavoPageDetailDetectEventArgs> sizeDetectPageFinishedEventHandler)
            {
            if (commandParameterSizeDetect == null)
                {
                throw new ArgumentNullException("commandParameterSizeDetect");
                }

            // Replaced by the engine result on success; on failure this empty object is kept and
            // marked as FileException.
            LantavoFileDetail fileDetail = new LantavoFileDetail();

            try
                {
                fileDetail = this.EngineCallGetFileDetails(commandParameterSizeDetect, sizeDetectInitEventHandler, sizeDetectPageFinishedEventHandler);
                }
            catch (Exception exceptionValue)
                {
                // Exceptions are traced and not rethrown; callers see the failure only through
                // FileType.
                LantavoTracer.TraceException(exceptionValue);

                fileDetail.FileType = LantavoFileType.FileException;

                // Fire initial events
                if (sizeDetectInitEventHandler != null)
                    {
                    // The init event is raised here only on failure, in place of the one the
                    // engine call would raise.
                    sizeDetectInitEventHandler(this, new LantavoFileDetailDetectEventArgs(fileDetail, fileDetail, string.Empty));
                    }
                }

            // The finished event is raised on both success and failure, always after any init
            // event.
            if (sizeDetectFinishedEventHandler != null)
                {
                sizeDetectFinishedEventHandler(this, new LantavoFileDetailDetectEventArgs(fileDetail, null, commandParameterSizeDetect.LogFile));
                }

            return fileDetail;
            }
        #endregion

        #region Scan
        /// <summary>
        /// Runs GFF Engine Call for scanners.
        /// </summary>
        /// <param name="commandParameter">The command parameter containing the gff engine setup information.</param>
        /// <param name="progressEventHandler">Triggers an async progress event.</param>
        /// <param name="dataReceivedEventHandler">Triggers an async data received event.</param>
        /// <param name="dataInitEventHandler">Triggers an async data notification event.</param>
        [LantavoTraceEntryExit]
        public void RunGraphicsEngineScan(
            LantavoGffCommandParameterScan commandParameter,
            EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler,
            EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler,
            EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler)
            {
            if (commandParameter == null)
                {
                throw new ArgumentNullException("commandParameter");
                }

            // IsMainScan is taken from the command parameter itself.
            if (!this.EngineCallScan(commandParameter, progressEventHandler, dataReceivedEventHandler, dataInitEventHandler, commandParameter.IsMainScan))
                {
                MethodBase method = MethodBase.GetCurrentMethod();
                string exceptionMsg = LantavoNewToolsPortable.ExceptionFormat("Call to \"{0}()\" failed.", method);
                LantavoTracer.TraceError(exceptionMsg);
                throw new LantavoGffCallFailedException(exceptionMsg);
                }
            }

        /// <summary>
        /// Runs GFF InitScanner Call for scanners.
        /// </summary>
        /// <param name="scannerInfo">
        /// The command parameter containing the gff engine setup information.
        /// </param>
        [LantavoTraceEntryExit]
        public void RunInitScanner(LantavoScannerInfo scannerInfo)
            {
            if (scannerInfo == null)
                {
                throw new ArgumentNullException("scannerInfo");
                }

            string engineParameter = LantavoGraphicsEngineSetupCreatorScan.GetGeneralParameterGffString(scannerInfo);
            string scannerParameter = LantavoGraphicsEngineSetupCreatorScan.GetScannerParameterGffString(scannerInfo);
            // Null means no extra job parameters at init; RunUpdateScanner passes its caller's
            // value instead.
            string additionalJobParameters = LantavoGraphicsEngineSetupCreatorScan.GetGffAdditionalScannerJobParameters(scannerInfo, null);
            this.InitScanner(engineParameter, scannerParameter, additionalJobParameters);
            }

        /// <summary>
        /// Runs GFF UpdateScanner Call for scanners.
        /// </summary>
        /// <param name="scannerInfo">
        /// The scanner info parameter.
        /// </param>
        /// <param name="additionalJobParameter">
        /// The additional job parameter.
        /// </param>
        [LantavoTraceEntryExit]
        public void RunUpdateScanner(LantavoScannerInfo scannerInfo, string additionalJobParameter)
            {
            if (scannerInfo == null)
                {
                throw new ArgumentNullException("scannerInfo");
                }

            string engineParameter = LantavoGraphicsEngineSetupCreatorScan.GetGeneralParameterGffString(scannerInfo);
            string scannerParameter = LantavoGraphicsEngineSetupCreatorScan.GetScannerParameterGffString(scannerInfo);
            string scanAdditionalEngineParameter = LantavoGraphicsEngineSetupCreatorScan.GetGffAdditionalScannerJobParameters(scannerInfo, additionalJobParameter);
            this.UpdateScanner(engineParameter, scannerParameter, scanAdditionalEngineParameter);
            }
        
        /// <summary>
        /// Runs GFF ResetScanner Call for scanners.
        /// </summary>
        [LantavoTraceEntryExit]
        public void RunResetScanner()
            {
            this.ResetScanner();
            }

        /// <summary>
        /// Runs the stop scanner.
        /// </summary>
        [LantavoTraceEntryExit]
        public void RunStopScanner()
            {
            this.StopScanner();
            }

        /// <summary>
        /// Runs the scanner light normalization.
        /// </summary>
        [LantavoTraceEntryExit]
        public void RunLightNormalization()
            {
            this.LightNormalizationScanner();
            }

        /// <summary>
        /// Runs GFF engine call for scan processing.
        /// </summary>
        /// <param name="commandParameter">The scan processing command parameter.</param>
        /// <param name="progressEventHandler">A progress handler for the call.</param>
        /// <exception cref="ArgumentNullException">If a mandatory parameter is null.</exception>
        /// <exception cref="LantavoGffCallFailedException">If the Gff call fails.</exception>
        [LantavoTraceEntryExit]
        public void DoScanPostProcessing(LantavoGffCommandParameterScanProcessing commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
        {
            if (commandParameter == null)
            {
                throw new ArgumentNullException("commandParameter");
            }

            LantavoJobFile jobFile = commandParameter.JobFile;
            // Single() requires exactly one page, one page detail and one job area; otherwise it
            // throws.
            LantavoJobPage jobPage = jobFile.JobPages.Single();
            LantavoRasterPageDetail pageDetail = jobFile.FileDetail.PageDetails.Single() as LantavoRasterPageDetail;

            // The page detail must be a raster detail; otherwise the post-processing is skipped
            // without an exception.
            if (pageDetail == null)
            {
                LantavoTracer.TraceThisCannotHappen("Scan job file id {0} (Job id {1}) has no raster page detail", jobFile.Id, jobFile.JobItem.Id);
                return;
            }

            // read, crop and dither
            string engineCallInFile = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupReadDitheredFile(jobFile.FileDetail.FilePoolFileName, jobPage.JobAreas.Single().AbsoluteRectangle, pageDetail.Resolution, commandParameter.ExtractedIccProfileFileName);

            // The output resolution comes from the scan settings, not from the scanned page.
            string inInParams = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupResolutionString(new LantavoResolution(jobFile.ScanSetting.OutputResolution));

            // Filter color space depends solely on what we want to retrieve
            string sectionFilter = string.Empty;
            // Without a filter chain for the colour mode, no filter section is added.
            switch (jobFile.ScanSetting.ColorMode)
            {
                case LantavoColorMode.BlackWhite:
                    if (jobFile.ScanSetting.FilterChainMono != null)
                    {
                        sectionFilter = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(jobFile.ScanSetting.FilterChainMono, LantavoFilterChainColorSpace.Luminance);
                    }

                    break;
                case LantavoColorMode.GrayScale:
                    if (jobFile.ScanSetting.FilterChainMono != null)
                    {
                        sectionFilter = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(jobFile.ScanSetting.FilterChainMono, LantavoFilterChainColorSpace.Gray);
                    }

                    break;
                case LantavoColorMode.Color:
                    if (jobFile.ScanSetting.FilterChainColor != null)
                    {
                        sectionFilter = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(jobFile.ScanSetting.FilterChainColor, LantavoFilterChainColorSpace.Rgb);
                    }

                    break;
                default:
                    LantavoTracer.TraceThisCannotHappen("Invalid color mode {0}", jobFile.ScanSetting.ColorMode);
                    break;
            }

            string sectionBorder = string.Empty;

            if (commandParameter.AdditionalBorder != null)
            {
                sectionBorder = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupBorderString(commandParameter.AdditionalBorder, pageDetail.Resolution);
            }

            LantavoRotation rotate = jobFile.ScanSetting.Rotation;
            // Only the four fixed rotations are allowed; any other value is replaced by 0 degrees
            // and traced.
            if (rotate < LantavoRotation.Rotation0 || rotate > LantavoRotation.Rotation270)
            {
                rotate = LantavoRotation.Rotation0;
                LantavoTracer.TraceWarning("ScanSetting.Rotation is set to {0}. Only fixed rotation values are allowed. Fixed rotation by setting its value to {1}", jobFile.ScanSetting.Rotation, rotate);
            }

            string sectionRotate = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupRotate(rotate);

            LantavoFileFormatOutputSetting outputFormat = jobFile.ScanSetting.FileFormatOutputSetting;
            string outputFile = outputFormat.GetGraphicsEngineParameter(LantavoFileFormatOutputSetting.Convert(jobFile.ScanSetting.ColorMode));
            string sectionWriteFile = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupWriteFile(
                commandParameter.OutputFile,
                outputFormat.GraphicsEngineIdentifier,
                outputFile,
                commandParameter.DoAppend,
                commandParameter.ExtractedIccProfileFileName);

            LantavoMillimeterSize pageSize = pageDetail.Size;
            // Stamping is clipped to the whole page, with origin 0,0 and page size in millimetres.
            LantavoMillimeterRectangle verySimpleClipRectangle = new LantavoMillimeterRectangle(0, 0, pageSize.Width, pageSize.Height);
            string stampingInParams = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupStamping(commandParameter.StampSetting, verySimpleClipRectangle, 1, LantavoRotation.Rotation0, jobFile.ScanSetting.ColorMode, null);

            string evalStamp = string.Empty;
            if (commandParameter.DoDemoStamp)
            {
                evalStamp = LantavoGraphicsEngineParameterConverter.GetEvaluationStampGraphicsEngineSetup(jobFile.ScanSetting.OutputResolution);
            }

            // The sections are concatenated in this order: resolution, filter, stamp, rotate,
            // evaluation stamp, border, then write file, which must stay last.
            string engineCallInParams = inInParams + sectionFilter + stampingInParams + sectionRotate + evalStamp + sectionBorder + sectionWriteFile;

            // Here the second string holds both the processing sections and the write-file
            // section.
            if (!this.EngineCallProgress(engineCallInFile, engineCallInParams, commandParameter, progressEventHandler))
            {
                MethodBase method = MethodBase.GetCurrentMethod();
                string exceptionMsg = LantavoNewToolsPortable.ExceptionFormat("Call to \"{0}()\" failed.", method);

                LantavoTracer.TraceError(exceptionMsg);
                throw new LantavoGffCallFailedException(exceptionMsg);
            }
        }

        /// <summary>
        /// Creates a .pgf-file by conversion of the source file according to the dithering specified in an ICC profile for target media.
        /// </summary>
        /// <param name="commandParameter">The command parameter dither.</param>
        /// <param name="progressEventHandler">Triggers an async progress event.</param>
        /// <exception cref="ArgumentNullException">If at least one of the parameters is a <c>null</c> reference.</exception>
        [LantavoTraceEntryExit]
        public void DoDithering(LantavoGffCommandParameterDither commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            {
            if (commandParameter == null)
                {
                throw new ArgumentNullException("commandParameter");
                }

            string inInParams = LantavoGraphicsEngineSetupCreatorPrint.GetGraphicsEngineSetupDither(
                commandParameter.PrintObject,
                commandParameter.IccContainer);

            // An empty string is passed as the second PGF write argument.
            string sectionOutInParams = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupPgfWrite(
                commandParameter.OutputFile,
                string.Empty);

            if (!this.EngineCallProgress(inInParams, sectionOutInParams, commandParameter, progressEventHandler))
                {
                MethodBase method = MethodBase.GetCurrentMethod();
                string exceptionMsg = LantavoNewToolsPortable.ExceptionFormat("Call to \"{0}()\" failed.", method);
                LantavoTracer.TraceError(exceptionMsg);
                throw new LantavoGffCallFailedException(exceptionMsg);
                }
            }
        #endregion Scan
        }
    }
