namespace De.Lantavo.GraphicsEngine.ManagedCore
    {
    using System;
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// The jobs of a graphics engine instance, as the helper process runs them.
    /// </summary>
    public interface ILantavoGraphicsEngineCore
        {
        /// <summary>
        /// Raised for each status the scanner reports.
        /// </summary>
        event EventHandler<LantavoScannerStatusEventArgs> ScannerStatusReceived;

        /// <summary>
        /// Interrupts the running engine call.
        /// </summary>
        void InterruptCurrentAction();

        LantavoFileDetail GetFileDetail(LantavoGffCommandParameterSizeDetect commandParameterSizeDetect, EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectInitEventHandler, EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectFinishedEventHandler, EventHandler<LantavoPageDetailDetectEventArgs> sizeDetectPageFinishedEventHandler);

        LantavoPrinterReturnInfo RunGraphicsEnginePrint(LantavoGffCommandParameterPrint commandParameter, EventHandler<LantavoCostTrackingEventArgs> costTrackingEventHandler, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

        void RunGraphicsEngineSeparatorSheet(LantavoGffCommandParameterSeparatorSheet commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

        void RunGraphicsEngineCallMultipagePs(LantavoPrintObject printObject, LantavoIccContainer iccContainer, LantavoGffCommandParameter commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, EventHandler<LantavoMultipagePsEventArgs> multipagePsEventHandler);

        void RunGraphicsEngineScan(LantavoGffCommandParameterScan commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler, EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler);

        void RunInitScanner(LantavoScannerInfo scannerInfo);

        void RunUpdateScanner(LantavoScannerInfo scannerInfo, string additionalJobParameter);

        void RunStopScanner();

        void RunResetScanner();

        void RunLightNormalization();

        LantavoHistogram CreateHistogram(LantavoGffCommandParameterHistogram commandParameterHistogram, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

        void CreatePreviewByFile(LantavoGffCommandParameterPreviewTiles commandParameterPreview, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

        void CreatePreviewByFile(LantavoGffCommandParameterPreview commandParameterPreview, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, uint dataWidth, EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler, EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler);

        void DoScanPostProcessing(LantavoGffCommandParameterScanProcessing commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

        void DoDithering(LantavoGffCommandParameterDither commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);
        }
    }
