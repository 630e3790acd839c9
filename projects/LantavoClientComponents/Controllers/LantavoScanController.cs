namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using De.DorraRo;
    using De.DorraRo.Model;
    using De.Lantavo.Scanner;
    using De.Lantavo.ScanService;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Scans with the active scanner of the scanner controller through the scan service (the client's local scan core)
    /// and keeps the scanner's state, read from the scan service at a fixed interval; while a scan runs, the rows read so
    /// far from the scan service's preview stream are shown by the scan preview manager.
    /// </summary>
    public class LantavoScanController : LantavoControllerBase, ILantavoScanController, IDisposable
    {
        #region Fields

        private const int StatusPollingInterval = 1000;
        private const int ScanStatePollingInterval = 100;

        private readonly ILantavoScanService _scanService;
        private readonly ILantavoScannerController _scannerController;
        private readonly ILantavoScanPreviewManager<BitmapSource> _scanPreviewManager;
        private readonly Timer _statusTimer;
        private ConnectionStatus _scanServiceConnectionStatus = ConnectionStatus.Unconnected;
        private LantavoScannerDocumentStatus _scannerDocumentStatus = LantavoScannerDocumentStatus.Unknown;
        private LantavoScannerHardwareStatus _scannerHardwareStatus = LantavoScannerHardwareStatus.Unknown;
        private LantavoScannerButtonStatus _scannerButtonStatus;
        private bool _scanInProgress;
        private bool _disposed;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoScanController"/> class; the scan service gets the scanner
        /// controller's active scanner now and whenever it changes; the preview manager shows the running scan.
        /// </summary>
        public LantavoScanController(ILantavoScanService scanService, ILantavoScannerController scannerController, ILantavoScanPreviewManager<BitmapSource> scanPreviewManager)
            : base(true)
        {
            this._scanService = scanService ?? throw new ArgumentNullException(nameof(scanService));
            this._scannerController = scannerController ?? throw new ArgumentNullException(nameof(scannerController));
            this._scanPreviewManager = scanPreviewManager ?? throw new ArgumentNullException(nameof(scanPreviewManager));
            this.ScannerInformation = new LantavoScannerInformation();
            this.ScannerStateInfo = new LantavoScannerStateInfo();
            this._scannerController.PropertyChanged += this.ScannerController_PropertyChanged;
            this._scanService.SetActiveScanner(this._scannerController.ActiveScanner);
            this._statusTimer = new Timer(this.StatusTimer_Elapsed);
            this._statusTimer.Change(0, Timeout.Infinite);
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public ConnectionStatus ScanServiceConnectionStatus
        {
            get { return this._scanServiceConnectionStatus; }
            private set { this.SetField(ref this._scanServiceConnectionStatus, value, nameof(this.ScanServiceConnectionStatus)); }
        }

        /// <inheritdoc />
        public LantavoScannerInformation ScannerInformation { get; }

        /// <inheritdoc />
        public LantavoScannerStateInfo ScannerStateInfo { get; }

        /// <inheritdoc />
        public LantavoScannerDocumentStatus ScannerDocumentStatus
        {
            get { return this._scannerDocumentStatus; }
            private set { this.SetField(ref this._scannerDocumentStatus, value, nameof(this.ScannerDocumentStatus)); }
        }

        /// <inheritdoc />
        public LantavoScannerHardwareStatus ScannerHardwareStatus
        {
            get { return this._scannerHardwareStatus; }
            private set { this.SetField(ref this._scannerHardwareStatus, value, nameof(this.ScannerHardwareStatus)); }
        }

        /// <inheritdoc />
        public LantavoScannerButtonStatus ScannerButtonStatus
        {
            get { return this._scannerButtonStatus; }
            private set { this.SetField(ref this._scannerButtonStatus, value, nameof(this.ScannerButtonStatus)); }
        }

        /// <inheritdoc />
        public bool ScanInProgress
        {
            get { return this._scanInProgress; }
            private set { this.SetField(ref this._scanInProgress, value, nameof(this.ScanInProgress)); }
        }

        #endregion

        #region Public methods

        /// <inheritdoc />
        public async Task<LantavoScanResult> StartScanAsync(LantavoScanSetting scanSetting, bool isPreviewScan, LantavoDocumentFormatType documentFormat, LantavoScanSpeed scanSpeed, double resolutionFactor)
        {
            if (scanSetting == null) throw new ArgumentNullException(nameof(scanSetting));

            // The scanner scans with the output resolution times the factor; the result keeps the output resolution.
            var scanRequest = new LantavoScanRequest
            {
                OutputResolution = scanSetting.OutputResolution,
                ScalingFactor = scanSetting.ScalingFactor * resolutionFactor,
                ColorMode = scanSetting.ColorMode,
                IsPreviewScan = isPreviewScan,
                ScanSize = scanSetting.ScanSize,
                AutomaticWidth = scanSetting.AutomaticWidth,
                AutomaticHeight = scanSetting.AutomaticHeight,
                ScanSpeed = scanSpeed,
                DocumentFormatType = documentFormat,
                Mirroring = scanSetting.Mirroring,
                Margins = new LantavoMillimeterBorder(0),
                DoInvert = scanSetting.DoInvert,
                DoDeskew = scanSetting.DoDeskew,
                TopLabel = scanSetting.TopLabel
            };

            this.ScanInProgress = true;
            try
            {
                return await Task.Run(() => this.Scan(scanRequest));
            }
            finally
            {
                this.ScanInProgress = false;
            }
        }

        /// <inheritdoc />
        public bool ResetScanner()
        {
            return this._scanService.ResetScanner();
        }

        /// <inheritdoc />
        public bool LightNormalization()
        {
            return this._scanService.LightNormalization();
        }

        /// <inheritdoc />
        public bool UpdateWidthDetection(LantavoCutMode cutMode)
        {
            return this._scanService.SetWidthDetection(cutMode);
        }

        /// <summary>
        /// Stops reading the scanner's state.
        /// </summary>
        public void Dispose()
        {
            lock (this._statusTimer)
            {
                if (!this._disposed)
                {
                    this._disposed = true;
                    this._scannerController.PropertyChanged -= this.ScannerController_PropertyChanged;
                    this._statusTimer.Dispose();
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Hands the request to the scan service, waits until it has finished or failed and returns its result; the rows
        /// the scan service has sent meanwhile go to the preview.
        /// </summary>
        private LantavoScanResult Scan(LantavoScanRequest scanRequest)
        {
            this._scanService.SetScanRequest(scanRequest);
            var previewRows = new MemoryStream();
            LantavoScanState state;
            while ((state = this._scanService.RetrieveState()) != LantavoScanState.Finished && state != LantavoScanState.Error)
            {
                this.UpdatePreview(state, previewRows);
                Thread.Sleep(ScanStatePollingInterval);
            }

            this.UpdatePreview(state, previewRows);
            var scanResult = this._scanService.RetrieveScanResult();
            this._scanService.CloseScan();
            return scanResult;
        }

        /// <summary>
        /// Once the scan's format is known, reads the rows the preview stream holds now (without waiting) and shows all rows
        /// read so far; a preview that fails is traced, the scan goes on.
        /// </summary>
        private void UpdatePreview(LantavoScanState state, MemoryStream previewRows)
        {
            try
            {
                var previewStream = state == LantavoScanState.ReadyToSend || state == LantavoScanState.Finished ? this._scanService.RetrievePreviewStream() : null;
                var available = previewStream != null ? (int)previewStream.Length : 0;
                if (available > 0)
                {
                    var buffer = new byte[available];
                    previewRows.Write(buffer, 0, previewStream.Read(buffer, 0, available));
                    var previewInfo = this._scanService.RetrievePreviewInfo();
                    this._scanPreviewManager.UpdatePreview(previewRows.ToArray(), previewInfo, previewInfo.SamplesPerRow / previewInfo.DpiX * 25.4,
                                                           previewInfo.RowsPerImage / previewInfo.DpiY * 25.4);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ScannerController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(ILantavoScannerController.ActiveScanner))
                {
                    this._scanService.SetActiveScanner(this._scannerController.ActiveScanner);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Reads the scanner's status and information; without an answer the scan service counts as disconnected.
        /// </summary>
        private void StatusTimer_Elapsed(object state)
        {
            try
            {
                var scannerStatus = this._scanService.RetrieveScannerStatus();
                if (scannerStatus != null)
                {
                    var scannerInformation = this._scanService.RetrieveScannerInformation();
                    this.ScannerInformation.DisplayName = scannerInformation.DisplayName;
                    this.ScannerInformation.ColorDepths = scannerInformation.ColorDepths;
                    this.ScannerInformation.IsAdvancedPaperSizeDetectionSystem = scannerInformation.IsAdvancedPaperSizeDetectionSystem;
                    this.ScannerInformation.MaximumLength = scannerInformation.MaximumLength;
                    this.ScannerInformation.MaximumWidth = scannerInformation.MaximumWidth;
                    this.ScannerInformation.FirmwareVersion = scannerInformation.FirmwareVersion;
                    this.ScannerInformation.SerialNumber = scannerInformation.SerialNumber;
                    this.ScannerDocumentStatus = scannerStatus.DocumentStatus;
                    this.ScannerHardwareStatus = scannerStatus.HardwareStatus;
                    this.ScannerButtonStatus = scannerStatus.ButtonStatus;
                }
                this.ScanServiceConnectionStatus = scannerStatus != null ? ConnectionStatus.Connected : ConnectionStatus.Disconnected;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
            finally
            {
                lock (this._statusTimer)
                {
                    if (!this._disposed)
                    {
                        this._statusTimer.Change(StatusPollingInterval, Timeout.Infinite);
                    }
                }
            }
        }

        private void SetField<T>(ref T field, T value, string propertyName)
        {
            if (!Equals(field, value))
            {
                field = value;
                this.OnPropertyChanged(propertyName);
            }
        }

        #endregion
    }
}
