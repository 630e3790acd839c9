namespace De.Lantavo.GraphicsEngine.ManagedCore
    {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using De.DorraRo;
    using De.DorraRo.Model;
    using Gff;

    /// <summary>
    /// Managed front end of the GFF engine library (GFF_DLL): loads an engine instance, hands it the setup strings of a
    /// call and turns its callbacks into the events of the command parameter.
    /// </summary>
    public class LantavoManagedGffWrapper : IDisposable
        {
        private readonly string _graphicsEngineDirectory;
        private readonly string _graphicsEngineDataDirectory;
        private readonly string _graphicsEngineDebugPath;
        private readonly bool _verboseMode;
        private GffEngine _engine;

        /// <summary>
        /// Raised for each status the scanner reports.
        /// </summary>
        public event EventHandler<LantavoScannerStatusEventArgs> ScannerStatusReceived;

        protected LantavoManagedGffWrapper(string graphicsEngineDirectory, string graphicsEngineDataDirectory, string graphicsEngineDebugPath, bool verboseMode)
            {
            this._graphicsEngineDirectory = graphicsEngineDirectory;
            this._graphicsEngineDataDirectory = graphicsEngineDataDirectory;
            this._graphicsEngineDebugPath = string.IsNullOrEmpty(graphicsEngineDebugPath) ? LantavoNewTools.GetTempPath() : graphicsEngineDebugPath;
            this._verboseMode = verboseMode;
            }

        /// <summary>
        /// Loads the engine; throws if it cannot be loaded.
        /// </summary>
        protected void LoadGraphicsEngine()
            {
            this._engine = new GffEngine(this._graphicsEngineDirectory, this._graphicsEngineDataDirectory, this._graphicsEngineDebugPath, this._verboseMode);
            this._engine.ScannerStatus += this.Engine_ScannerStatus;
            LantavoTracer.TraceInfo("Graphics engine loaded from {0}, log files in {1}", this._graphicsEngineDirectory, this._graphicsEngineDebugPath);
            }

        /// <summary>
        /// Interrupts the running engine call.
        /// </summary>
        public void InterruptCurrentAction()
            {
            this._engine?.Interrupt();
            }

        protected bool EngineCallProgress(string engineCallIn, string engineCallOut, LantavoGffCommandParameter commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            {
            return this.Call(engineCallIn, engineCallOut, commandParameter, this.Callbacks(commandParameter, progressEventHandler));
            }

        protected bool EngineCallProgressData(string engineCallIn, string engineCallOut, LantavoGffCommandParameter commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler,
            uint dataWidth, EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler, EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler)
            {
            var callbacks = this.Callbacks(commandParameter, progressEventHandler);
            this.AddDataCallbacks(callbacks, dataWidth, dataReceivedEventHandler, dataInitEventHandler);
            return this.Call(engineCallIn, engineCallOut, commandParameter, callbacks);
            }

        /// <summary>
        /// Fills the page callback into the setup ("{0}") and raises <paramref name="multipagePsEventHandler"/> per written page.
        /// </summary>
        protected bool EngineCallProcessMultipagePs(string engineCallIn, string engineCallOut, LantavoGffCommandParameter commandParameter,
            EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, EventHandler<LantavoMultipagePsEventArgs> multipagePsEventHandler)
            {
            var callbacks = this.Callbacks(commandParameter, progressEventHandler);
            callbacks.PageFinished = (file, index) => multipagePsEventHandler?.Invoke(this, new LantavoMultipagePsEventArgs(file, index));
            return this.Call(string.Format(CultureInfo.InvariantCulture, engineCallIn, "callback"), engineCallOut, commandParameter, callbacks);
            }

        /// <summary>
        /// Prints the print task with the printer's setup; <paramref name="printInfo"/> gets the printed length, cost tracking is raised per print object.
        /// </summary>
        protected bool EngineCallPrint(LantavoGffCommandParameterPrint commandParameter, LantavoPrinterReturnInfo printInfo,
            EventHandler<LantavoCostTrackingEventArgs> costTrackingEventHandler, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            {
            bool success = true;
            foreach (var printSetup in LantavoGraphicsEngineSetupCreatorPrint.GetPrintSetupInput(commandParameter.PrintTask))
                {
                var printObject = printSetup.Key;
                string engineCallIn = printSetup.Value;
                string engineCallOut = LantavoGraphicsEngineSetupCreatorPrint.GetPrintSetupOutput(commandParameter.Printer, printObject, string.Empty, commandParameter.PrintModeSetup);
                var callbacks = this.Callbacks(commandParameter, progressEventHandler);
                callbacks.Coverage = (page, coverage, black) =>
                    {
                    var costTracking = new LantavoCostTrackingData { Coverage = coverage * 100, NonwhiteCoverage = coverage * 100, LastPrintedAt = DateTime.Now };
                    costTracking.PlaneCoverages.Add(new LantavoPlaneCoverage(LantavoColorantColor.Black, black * 100));
                    costTrackingEventHandler?.Invoke(this, new LantavoCostTrackingEventArgs(costTracking, printObject.Id));
                    };
                success &= this.Call(engineCallIn, engineCallOut, commandParameter, callbacks);
                }
            return success;
            }

        /// <summary>
        /// Detects the pages of the input file; raises <paramref name="sizeDetectInitEventHandler"/> before and <paramref name="sizeDetectPageFinishedEventHandler"/> for each page.
        /// </summary>
        protected LantavoFileDetail EngineCallGetFileDetails(LantavoGffCommandParameterSizeDetect commandParameter,
            EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectInitEventHandler, EventHandler<LantavoPageDetailDetectEventArgs> sizeDetectPageFinishedEventHandler)
            {
            var pages = this._engine.GetFileDetails(commandParameter.InputFile, commandParameter.Extended, commandParameter.DetectColor);
            commandParameter.LogFile = this._engine.LastLogFile;

            var fileDetail = new LantavoFileDetail
                {
                FilePoolFileName = commandParameter.InputFile,
                OriginalFileName = Path.GetFileName(commandParameter.InputFile),
                FileSizeInBytes = File.Exists(commandParameter.InputFile) ? new FileInfo(commandParameter.InputFile).Length : 0,
                FileType = pages[0].Kind == GffPageInfo.KindRaster ? LantavoFileType.Raster : pages[0].Kind == GffPageInfo.KindPdf ? LantavoFileType.Pdf : pages[0].Kind == GffPageInfo.KindPostscript ? LantavoFileType.Ps : LantavoFileType.Corrupt
                };
            sizeDetectInitEventHandler?.Invoke(this, new LantavoFileDetailDetectEventArgs(fileDetail, commandParameter.Tag, string.Empty));

            for (int index = 0; index < pages.Count; index++)
                {
                var pageDetail = CreatePageDetail(pages[index], fileDetail.FileType, commandParameter.Extended, commandParameter.DetectColor);
                fileDetail.PageDetails.Add(pageDetail);
                sizeDetectPageFinishedEventHandler?.Invoke(this, new LantavoPageDetailDetectEventArgs(pageDetail, index, commandParameter.Tag));
                }
            return fileDetail;
            }

        private static LantavoPageDetail CreatePageDetail(GffPageInfo page, LantavoFileType fileType, bool extended, bool detectColor)
            {
            var info = new LantavoSizeDetectPageInfoReturnBase
                {
                StructureType = page.Kind,
                PageIndex = page.PageIndex,
                Size = new LantavoSizeDetectRectangle { Width = page.WidthMm, Height = page.HeightMm },
                InkedArea = new LantavoSizeDetectRectangle { Left = page.InkedLeftMm, Top = page.InkedTopMm, Width = page.InkedWidthMm, Height = page.InkedHeightMm },
                ColorMode = page.ColorMode,
                NumberOfCopies = 1,
                Coverage = page.Coverage,
                LegendPosition = -1,
                ColorSpaceInfo = new LantavoSizeDetectColorSpaceInfo[LantavoManagedGffWrapperTools.NumberOfColorSpaceInfo]
                };
            switch (page.Kind)
                {
                case GffPageInfo.KindRaster:
                    var raster = new LantavoRasterPageDetail();
                    LantavoManagedGffWrapperTools.CopyPageDetailsRaster(
                        new LantavoSizeDetectPageInfoReturnRaster
                            {
                            Base = info,
                            SizePixelX = page.PixelWidth,
                            SizePixelY = page.PixelHeight,
                            InkedOffsetPixelX = page.InkedPixelLeft,
                            InkedOffsetPixelY = page.InkedPixelTop,
                            InkedSizePixelX = page.InkedPixelWidth,
                            InkedSizePixelY = page.InkedPixelHeight,
                            BitsPerSample = page.BitsPerSample,
                            AspectRatio = page.DpiX > 0 ? page.DpiY / page.DpiX : 0,
                            ResolutionX = page.DpiX,
                            ResolutionY = page.DpiY
                            },
                        raster, fileType, extended, detectColor);
                    return raster;
                case GffPageInfo.KindPdf:
                    var pdf = new LantavoPdfPageDetail();
                    LantavoManagedGffWrapperTools.CopyPageDetailsPdf(new LantavoSizeDetectPageInfoReturnPostscript { Base = info, DocumentSize = info.Size }, pdf, fileType, extended, detectColor);
                    return pdf;
                case GffPageInfo.KindPostscript:
                    var postscript = new LantavoPostscriptPageDetail();
                    LantavoManagedGffWrapperTools.CopyPageDetailsPostscript(new LantavoSizeDetectPageInfoReturnPostscript { Base = info, DocumentSize = info.Size }, postscript, fileType, extended, detectColor);
                    return postscript;
                default:
                    var error = new LantavoPageDetail();
                    LantavoManagedGffWrapperTools.CopyPageDetailsError(new LantavoSizeDetectPageInfoReturnError { Base = info, ExceptionNumber = page.ErrorNumber, ExceptionMessage = page.ErrorMessage }, error, fileType, extended, detectColor);
                    return error;
                }
            }

        /// <summary>
        /// Scans with the scan setup of the request; a main scan is written to the parameter's output file as the scan
        /// processing setup says.
        /// </summary>
        protected bool EngineCallScan(LantavoGffCommandParameterScan commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler,
            EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler, EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler, bool isMainScan)
            {
            string setup = LantavoGraphicsEngineSetupCreatorScan.GetGraphicsEngineScanParameter(commandParameter.ScanParameter, commandParameter.ScannerInfo, null);
            var callbacks = this.Callbacks(commandParameter, progressEventHandler);
            this.AddDataCallbacks(callbacks, 0, dataReceivedEventHandler, dataInitEventHandler);
            string processing = isMainScan ? LantavoGraphicsEngineSetupCreatorScan.GetGraphicsEngineSetupScanProcessing(commandParameter.ScanParameter, commandParameter.ScannerInfo, commandParameter.OutputFileName) : "/out_dummy";
            int result = this._engine.Scan(setup, processing, callbacks);
            commandParameter.LogFile = this._engine.LastLogFile;
            return result == GffEngine.Ok;
            }

        protected bool InitScanner(string engineParameter, string scannerParameter, string additionalJobParameters)
            {
            return this._engine.ScannerInit(engineParameter, scannerParameter, additionalJobParameters) == GffEngine.Ok;
            }

        protected bool UpdateScanner(string engineParameter, string scannerParameter, string additionalJobParameters)
            {
            return this._engine.ScannerUpdate(engineParameter, scannerParameter, additionalJobParameters) == GffEngine.Ok;
            }

        protected bool StopScanner()
            {
            return this._engine.ScannerStop() == GffEngine.Ok;
            }

        protected bool ResetScanner()
            {
            return this._engine.ScannerReset() == GffEngine.Ok;
            }

        protected bool LightNormalizationScanner()
            {
            return this._engine.ScannerLightNormalization() == GffEngine.Ok;
            }

        private bool Call(string engineCallIn, string engineCallOut, LantavoGffCommandParameter commandParameter, GffCallbacks callbacks)
            {
            int result = this._engine.Call(engineCallIn, engineCallOut, callbacks);
            commandParameter.LogFile = this._engine.LastLogFile;
            if (result != GffEngine.Ok)
                {
                LantavoTracer.TraceWarning("Graphics engine call ended with {0}, see {1}", result, commandParameter.LogFile);
                }
            return result == GffEngine.Ok;
            }

        /// <summary>
        /// Progress goes to the handler; a handler that sets DoInterrupt stops the call.
        /// </summary>
        private GffCallbacks Callbacks(LantavoGffCommandParameter commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            {
            return new GffCallbacks
                {
                Progress = progress =>
                    {
                    if (progressEventHandler == null) return true;
                    var args = new LantavoExecutingCommandProgressEventArgs(commandParameter, progress);
                    progressEventHandler(this, args);
                    return !args.DoInterrupt;
                    }
                };
            }

        private void AddDataCallbacks(GffCallbacks callbacks, uint dataWidth, EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler, EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler)
            {
            callbacks.DataWidth = dataWidth;
            callbacks.DataInit = (width, height, bits, bytesPerLine, dpiX, dpiY) => dataInitEventHandler?.Invoke(this, new LantavoGraphicDataInitEventArgs(new LantavoGraphicsDataFormat
                {
                IsColor = bits >= 24,
                Resolution = new LantavoResolution(dpiX, dpiY),
                Size = new LantavoPixelSize(width, height),
                BytesPerLine = bytesPerLine
                }));
            if (dataReceivedEventHandler != null)
                {
                callbacks.Data = (data, endOfData) => dataReceivedEventHandler(this, new LantavoGraphicDataReceivedEventArgs(data, endOfData));
                }
            }

        private void Engine_ScannerStatus(int state, int paper, int button, string firmware, string serialNumber)
            {
            var status = new LantavoScannerStatus();
            var statusReturn = new LantavoScannerStatusReturn
                {
                Version = 3,
                Status = state,
                PaperStatus = paper,
                ButtonStatus = button,
                FirmwareVersion = firmware.ToCharArray(),
                SerialNumber = serialNumber.ToCharArray()
                };
            LantavoManagedGffWrapperTools.CopyScannerStatus(statusReturn, status);
            this.ScannerStatusReceived?.Invoke(this, new LantavoScannerStatusEventArgs(status));
            }

        public void Dispose()
            {
            if (this._engine != null)
                {
                this._engine.ScannerStatus -= this.Engine_ScannerStatus;
                this._engine.Interrupt();
                this._engine = null;
                }
            GC.SuppressFinalize(this);
            }
        }
    }
