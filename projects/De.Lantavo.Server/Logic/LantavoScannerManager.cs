/*
 * Keeps the list of scanners that the current host printer supports by intersecting the scanners
 * known to the scanner list manager with the scanner IDs in the printer's OpenApi-specific state.
 * Initialize must run once before the list is filled: it loads the static scanner directory,
 * subscribes to target changes and builds the first list. Later target events rebuild the list,
 * and a reader-writer lock lets readers take copies while a rebuild replaces the contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DalnoVel;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using Ninject;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// Provides the scanner and offers scanner information
    /// </summary>
    public sealed class LantavoScannerManager : IDisposable, ILantavoScannerManager
    {
        /// <summary>
        /// Set only after every step of Initialize has succeeded; a second Initialize call then
        /// throws.
        /// </summary>
        private bool _initialized;
        public bool Initialized
        {
            get { return _initialized; }
        }

        #region AvailableScanners

        public IEnumerable<LantavoScannerInfo> AvailableScanners
        {
            get
            {
                _availableScannersReaderWriterLock.EnterReadLock();
                try
                {
                    // Returns a copy taken under the read lock, so callers can enumerate it while
                    // a rebuild runs.
                    return _filteredScannerInfos.ToList();
                }
                finally
                {
                    _availableScannersReaderWriterLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Guarded by the lock below and written only by FilterAvailableScanner.
        /// </summary>
        private readonly List<LantavoScannerInfo> _filteredScannerInfos = new List<LantavoScannerInfo>();
        private readonly ReaderWriterLockSlim _availableScannersReaderWriterLock = new ReaderWriterLockSlim();

        #endregion

        private readonly LantavoServerSetting _serverSetting;
        private readonly ILantavoTargetManager _targetManager;
        private readonly ILantavoScannerListManager _scannerListManager;

        [Inject]
        [LantavoTraceEntryExit]
        public LantavoScannerManager(ILantavoSettingManager settingManager, ILantavoTargetManager targetManager, ILantavoScannerListManager scannerListManager)
        {
            if (settingManager == null) throw new ArgumentNullException("settingManager");
            if (targetManager == null) throw new ArgumentNullException("targetManager");
            if (scannerListManager == null) throw new ArgumentNullException("scannerListManager");

            _serverSetting = settingManager.ServerSetting;
            _targetManager = targetManager;
            _scannerListManager = scannerListManager;
        }

        #region Initialize/Dispose

        /// <summary>
        /// Initializes the Singleton instance
        /// </summary>
        [LantavoTraceEntryExit]
        public void Initialize()
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (_initialized) throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonAlreadyInitialized, GetType().FullName));

            try
            {
                // An ArgumentException from loading the directory is rethrown as an
                // InvalidOperationException naming the path. This happens before the event
                // subscription, so a failure here leaves no handler attached.
                _scannerListManager.Initialize(_serverSetting.StaticScannerDirectory);
            }
            catch (ArgumentException exception)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat("{0} not a valid path",
                    _serverSetting.StaticScannerDirectory), exception);
            }

            //handle events
            _targetManager.TargetChanged += TargetManager_TargetChanged;

            // The list is built once here; afterwards host printer and ScannerData changes rebuild it.
            FilterAvailableScanner(_targetManager.HostPrinter);

            _initialized = true;
        }

        /// <summary>
        /// Collects the host printer's supported scanner IDs, then replaces the list contents under
        /// the write lock. With no host printer or no OpenApi-specific data, the ID list is empty
        /// and so is the result. Example: supported IDs 1 and 3 against known scanners with
        /// ScannerIndex 1, 2 and 3 keep scanners 1 and 3.
        /// </summary>
        private void FilterAvailableScanner(LantavoInstalledPrinter hostPrinter)
        {
            var supportedScannerIds = new List<int>();
            if (hostPrinter != null && hostPrinter.PrinterStateInfo.PrinterSpecific != null && hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi != null)
            {
                // The IDs are cast to int so they can be compared with ScannerIndex.
                supportedScannerIds.AddRange(hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.SupportedScannerIds.Select(x => (int)x));
            }

            _availableScannersReaderWriterLock.EnterWriteLock();
            try
            {
                _filteredScannerInfos.Clear();
                _filteredScannerInfos.AddRange(_scannerListManager.AvailableScanners.Where(x => supportedScannerIds.Contains(x.ScannerIndex)));
            }
            finally
            {
                _availableScannersReaderWriterLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Runs on the thread that raises the event, and exceptions are traced instead of being
        /// passed back to the raiser.
        /// </summary>
        void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs e)
        {
            try
            {
                // A new host printer or its changed scanner data rebuild the list; other change types leave it untouched.
                if ((e.ChangeType & (LantavoTargetChangeTypes.ScannerData | LantavoTargetChangeTypes.HostPrinter)) != 0)
                {
                    FilterAvailableScanner(_targetManager.HostPrinter);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private bool _disposed;
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Disposes the lock; reading AvailableScanners afterwards throws
                    // ObjectDisposedException from the lock.
                    if (_availableScannersReaderWriterLock != null) _availableScannersReaderWriterLock.Dispose();
                }
                _disposed = true;
            }
        }

        [LantavoTraceEntryExit]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
