namespace De.Lantavo.ScanService
{
    using System;
    using System.IO;
    using De.DorraRo;
    using De.DorraRo.Model;
    using De.Lantavo.Scanner;

    /// <summary>
    /// Drives one scanner: choose it, scan, and hand out the preview stream and the result.
    /// </summary>
    public interface ILantavoScanService
    {
        bool SetActiveScanner(LantavoScannerInfo scanner);

        bool SetScannerSetting(LantavoScannerSetting scannerSetting);

        /// <summary>
        /// Starts a scan; only allowed while the service is idle.
        /// </summary>
        bool SetScanRequest(LantavoScanRequest scanRequest);

        bool LightNormalization();

        bool SetWidthDetection(LantavoCutMode cutMode);

        bool ResetScanner();

        bool CloseScan();

        LantavoScanState RetrieveState();

        Exception RetrieveStateException();

        LantavoScannerStatus RetrieveScannerStatus();

        LantavoScannerInformation RetrieveScannerInformation();

        LantavoPreviewInfoResponse RetrievePreviewInfo();

        Stream RetrievePreviewStream();

        LantavoScanResult RetrieveScanResult();
    }
}
