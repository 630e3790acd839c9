namespace De.Lantavo.Client.Common.Controllers
{
    using System.Collections.ObjectModel;
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// The scanners the client can use, the active one and its settings.
    /// </summary>
    public interface ILantavoScannerController : ILantavoController
    {
        /// <summary>Gets the type of the server the client works with.</summary>
        LantavoServerType ServerType { get; }

        /// <summary>Gets the active scanner.</summary>
        LantavoScannerInfo ActiveScanner { get; }

        /// <summary>Gets the firmware version of the active scanner.</summary>
        string ScannerFirmware { get; }

        /// <summary>Gets the serial number of the active scanner.</summary>
        string ScannerSerialNumber { get; }

        /// <summary>Gets the scanners found.</summary>
        ObservableCollection<LantavoScannerInfo> AvailableScanners { get; }

        /// <summary>Gets the scan counter of the active scanner.</summary>
        LantavoScanCounter ScanCounter { get; }

        /// <summary>Gets whether the scanner's start button starts a scan.</summary>
        bool StartButtonEnabled { get; }

        /// <summary>Gets the scan speed.</summary>
        LantavoScanSpeed ScanSpeed { get; }

        void SetScannerFirmware(string firmwareVersion);

        void SetScannerSerialNumber(string serialNumber);

        void SetScanCounter(LantavoScanCounter scanCounter);

        void SetActiveScanner(LantavoScannerInfo newActiveScanner);

        void SetScanSpeed(LantavoScanSpeed newScanSpeed, bool store = true);

        void SetStartButtonEnabled(bool newStartButtonEnabled);
    }
}
