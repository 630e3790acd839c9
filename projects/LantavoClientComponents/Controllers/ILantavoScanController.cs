namespace De.Lantavo.Client.Common.Controllers
{
    using System.ComponentModel;
    using System.Threading.Tasks;
    using De.DorraRo;
    using De.DorraRo.Model;
    using De.Lantavo.Scanner;

    /// <summary>
    /// Scans with the active scanner through the scan service and reports the scanner's state.
    /// </summary>
    public interface ILantavoScanController : INotifyPropertyChanged
    {
        /// <summary>Gets the state of the connection to the scan service.</summary>
        ConnectionStatus ScanServiceConnectionStatus { get; }

        /// <summary>Gets the information (firmware, serial number) of the active scanner.</summary>
        LantavoScannerInformation ScannerInformation { get; }

        /// <summary>Gets the state of the active scanner.</summary>
        LantavoScannerStateInfo ScannerStateInfo { get; }

        /// <summary>Gets the document status of the active scanner.</summary>
        LantavoScannerDocumentStatus ScannerDocumentStatus { get; }

        /// <summary>Gets the hardware status of the active scanner.</summary>
        LantavoScannerHardwareStatus ScannerHardwareStatus { get; }

        /// <summary>Gets the status of the scanner's buttons.</summary>
        LantavoScannerButtonStatus ScannerButtonStatus { get; }

        /// <summary>Gets whether a scan runs.</summary>
        bool ScanInProgress { get; }

        /// <summary>Scans with the given setting; the result names the scanned file.</summary>
        Task<LantavoScanResult> StartScanAsync(LantavoScanSetting scanSetting, bool isPreviewScan, LantavoDocumentFormatType documentFormat, LantavoScanSpeed scanSpeed, double resolutionFactor);

        /// <summary>Resets the scanner.</summary>
        bool ResetScanner();

        /// <summary>Normalizes the scanner's light (white balance).</summary>
        bool LightNormalization();

        /// <summary>Sets the scanner's width detection for the cut mode.</summary>
        bool UpdateWidthDetection(LantavoCutMode cutMode);
    }
}
