/*
 * Exposes the locally attached scanners and the scanner state to the client through
 * change-notifying properties. The constructor takes the persisted scan speed and start-button
 * state from the client setting. It then hands InitializeAsync to FinalizeConstructor.
 * InitializeAsync loads the scanner list on a worker and afterwards fills AvailableScanners and
 * restores the active scanner by its stored index. The Set methods change a property only when the
 * value differs. Most of them also write the new value back into the shared client setting object,
 * so it is kept for later runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.DorraRo;
using De.DalnoVel;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Der LOCAL ScannerController.
    /// </summary>
    public class LantavoScannerControllerLocal : LantavoController, ILantavoScannerController
    {
        /// <summary>
        /// Names passed to OnPropertyChanged. Bindings that listen by name must use these exact
        /// strings.
        /// </summary>
        public const string ActiveScannerPropertyName = "ActiveScanner";
        public const string ScannerFirmwarePropertyName = "ScannerFirmware";
        public const string ScannerSerialNumberPropertyName = "ScannerSerialNumber";
        public const string StartButtonEnabledPropertyName = "StartButtonEnabled";
        public const string ScanSpeedPropertyName = "ScanSpeed";

        private readonly ILantavoScannerListManager _scannerListManager;
        private readonly LantavoImageProClientSetting _clientSetting;
        private LantavoScannerInfo _activeScanner;
        private string _scannerFirmware;
        private string _scannerSerialNumber;

        /// <summary>
        /// Defaults that apply until the constructor overwrites them from the client setting.
        /// </summary>
        private bool _startButtonEnabled = true;
        private LantavoScanSpeed _scanSpeed = LantavoScanSpeed.Normal;

        #region Properties

        /// <summary>
        /// Der aktuell aktive Scanner
        /// </summary>
        public LantavoScannerInfo ActiveScanner
        {
            get
            {
                return _activeScanner;
            }
            private set
            {
                if (value != _activeScanner)
                {
                    _activeScanner = value;
                    OnPropertyChanged(ActiveScannerPropertyName);
                }
            }
        }

        /// <summary>
        /// Die Scanner Firmware
        /// </summary>
        public string ScannerFirmware
        {
            get
            {
                return _scannerFirmware;
            }
            private set
            {
                // Strings compare by value here, so assigning an equal string raises no
                // notification.
                if (value != _scannerFirmware)
                {
                    _scannerFirmware = value;
                    OnPropertyChanged(ScannerFirmwarePropertyName);
                }
            }
        }

        /// <summary>
        /// Die Scanner Seriennummer
        /// </summary>
        public string ScannerSerialNumber
        {
            get
            {
                return _scannerSerialNumber;
            }
            private set
            {
                if (value != _scannerSerialNumber)
                {
                    _scannerSerialNumber = value;
                    OnPropertyChanged(ScannerSerialNumberPropertyName);
                }
            }
        }

        /// <summary>
        /// Liste der verfügbaren Scanner
        /// </summary>
        public ObservableCollection<LantavoScannerInfo> AvailableScanners { get; private set; }

        /// <summary>
        /// Zähler für gescannte Seiten und Bilder
        /// </summary>
        public LantavoScanCounter ScanCounter { get; private set; }

        public bool StartButtonEnabled
        {
            get
            {
                return _startButtonEnabled;
            }
            private set
            {
                if (value != _startButtonEnabled)
                {
                    _startButtonEnabled = value;
                    OnPropertyChanged(StartButtonEnabledPropertyName);
                }
            }
        }
        public LantavoScanSpeed ScanSpeed
        {
            get
            {
                return _scanSpeed;
            }
            private set
            {
                if (value != _scanSpeed)
                {
                    _scanSpeed = value;
                    OnPropertyChanged(ScanSpeedPropertyName);
                }
            }
        }

        #endregion Properties

        #region CTOR, INIT

        public LantavoScannerControllerLocal(ILantavoCommunicationContext communicationContext, ILantavoScannerListManager scannerListManager, ILantavoClientSettingController<LantavoImageProClientSetting> clientSettingController)
            : base(communicationContext)
        {
            if (scannerListManager == null)
            {
                throw new ArgumentNullException("scannerListManager");
            }
            if (clientSettingController == null)
            {
                throw new ArgumentNullException("clientSettingController");
            }
            _scannerListManager = scannerListManager;
            _clientSetting = clientSettingController.ClientSetting;
            AvailableScanners = new ObservableCollection<LantavoScannerInfo>();
            ScanCounter = new LantavoScanCounter();
            // Assigned to the backing fields directly, so no change notification fires during
            // construction.
            _scanSpeed = _clientSetting.ScanSpeed;
            _startButtonEnabled = _clientSetting.StartButtonEnabled;
            // Scanner loading is passed to FinalizeConstructor instead of being awaited in the
            // constructor.
            FinalizeConstructor(async () => await InitializeAsync(), null);
        }

        #endregion CTOR, INIT

        public void SetScannerFirmware(string firmwareVersion)
        {
            ScannerFirmware = firmwareVersion;
        }

        public void SetScannerSerialNumber(string serialNumber)
        {
            ScannerSerialNumber = serialNumber;
        }

        public void SetScanCounter(LantavoScanCounter scanCounter)
        {
            if (scanCounter == null)
            {
                throw new ArgumentNullException("scanCounter");
            }
            // Merged into the existing counter instance, so anything bound to ScanCounter keeps
            // the same object.
            ScanCounter.Merge(scanCounter);
        }

        public void SetActiveScanner(LantavoScannerInfo newActiveScanner)
        {
            if (ActiveScanner != newActiveScanner)
            {
                // A null scanner is stored as index 0. For example, selecting a scanner with
                // ScannerIndex 3 stores 3, and clearing the selection stores 0.
                _clientSetting.ActiveScannerId = newActiveScanner == null ? 0 : newActiveScanner.ScannerIndex;
                ActiveScanner = newActiveScanner;
            }
        }

        public void SetScanSpeed(LantavoScanSpeed newScanSpeed, bool store)
        {
            // With an unchanged speed nothing is stored, even when store is true. With store false
            // the new speed only lasts for this instance.
            if (ScanSpeed != newScanSpeed)
            {
                if (store)
                {
                    _clientSetting.ScanSpeed = newScanSpeed;
                }
                ScanSpeed = newScanSpeed;
            }
        }

        public void SetStartButtonEnabled(bool newStartButtonEnabled)
        {
            if (StartButtonEnabled != newStartButtonEnabled)
            {
                // Unlike SetScanSpeed, every change is persisted.
                _clientSetting.StartButtonEnabled = newStartButtonEnabled;
                StartButtonEnabled = newStartButtonEnabled;
            }
        }

        private async Task InitializeAsync()
        {
            // The scanner list is loaded on the thread pool, so directory scanning does not block
            // the caller.
            await Task.Run(() => Initialize());
            // These collections are filled on the calling context after the worker has loaded the list.
            AvailableScanners.ClearAndAdd(_scannerListManager.AvailableScanners);
            // The property setter is used rather than SetActiveScanner, so the stored id is not
            // rewritten. If no scanner matches the stored id, ActiveScanner stays null.
            ActiveScanner = AvailableScanners.FirstOrDefault(x => x.ScannerIndex == _clientSetting.ActiveScannerId);
        }

        private void Initialize()
        {
            string staticScannerDirectory = _clientSetting.StaticScannerDirectory;
            try
            {
                _scannerListManager.Initialize(staticScannerDirectory);
            }
            catch (ArgumentException ex)
            {
                // An invalid directory surfaces as an InvalidOperationException naming the path.
                // Other exception types from the list manager pass through unchanged.
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not a valid path", staticScannerDirectory), ex);
            }
        }
    }
}
