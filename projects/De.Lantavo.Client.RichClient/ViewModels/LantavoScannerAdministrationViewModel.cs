/*
 * A view model that mirrors the scanner controller's scanner list, active scanner, scan speed and
 * start-button flag for the UI, and pushes the user's changes back to it. Controller events are
 * marshalled onto the UI dispatcher and copied into local properties, while local property changes
 * are routed by This_PropertyChanged to the controller's setters. A placeholder entry stands for
 * "no scanner" in the list and is turned into null before it reaches the controller. A
 * driver-install command opens a web page or a folder and queues the scanner in a lock-guarded
 * check list, which a timer polls until the driver is installed, then writes the installed flag
 * back on the UI thread. Cleanup must be called to detach the event handlers.
 */
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo;
using De.DorraRo.Localization;
using GalaSoft.MvvmLight.Command;
using Ninject;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using De.DalnoVel;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    public class LantavoScannerAdministrationViewModel : LantavoControlViewModel
    {
        private readonly ILantavoScanController _scanController;
        private readonly ILantavoScannerController _scannerController;
        /// <summary>
        /// Created in the constructor but not started there; it is started when a scanner is queued
        /// in _checkScannerList and stopped by CheckScannerTimerDoWorkAsync once that list is
        /// empty.
        /// </summary>
        private readonly LantavoTimer _checkScannerTimer;

        /// <summary>
        /// Placeholder shown as "No Scanner" at the head of AvailableScanners; This_PropertyChanged
        /// passes it to the controller as null, and a null controller scanner is shown as this
        /// entry.
        /// </summary>
        private readonly LantavoScannerInfo _scannerInfoDummy = new LantavoScannerInfo();

        /// <summary>
        /// Scanners waiting for a driver install, at most one per DeviceName; each entry is a fresh
        /// copy holding only DeviceName and Installed. Read and written only under
        /// _checkScannerLock, from both the UI thread and the timer callback.
        /// </summary>
        private readonly List<LantavoScannerInfo> _checkScannerList = new List<LantavoScannerInfo>();
        /// <summary>
        /// Staging list filled by the timer callback and emptied on the UI thread after the
        /// Installed values have been copied, so it is shared across both threads and always used
        /// under _checkScannerLock.
        /// </summary>
        private readonly List<LantavoScannerInfo> _checkScannerToRemoveList = new List<LantavoScannerInfo>();
        private readonly object _checkScannerLock = new object();

        /// <summary>
        /// The placeholder first, followed by the controller's own LantavoScannerInfo objects (the
        /// same instances, not copies), kept in step by the collection-changed handler.
        /// </summary>
        public ObservableCollection<LantavoScannerInfo> AvailableScanners { get; } =
            new ObservableCollection<LantavoScannerInfo>();

        public const string ActiveScannerPropertyName = "ActiveScanner";
        private LantavoScannerInfo _activeScanner;

        /// <summary>
        /// Setups the active scanner.
        /// </summary>
        /// <value>
        /// The active scanner.
        /// </value>
        public LantavoScannerInfo ActiveScanner
        {
            get { return _activeScanner; }
            set
            {
                // Skipping an unchanged value raises no event, so This_PropertyChanged does not
                // call SetActiveScanner again.
                if (_activeScanner == value)
                {
                    return;
                }

                _activeScanner = value;
                // Besides updating bindings, this reaches This_PropertyChanged, which hands the
                // selection to the controller and re-evaluates feature availability.
                RaisePropertyChanged(ActiveScannerPropertyName);
            }
        }

        public const string StartButtonEnabledPropertyName = "StartButtonEnabled";
        private bool _startButtonEnabled = true;

        /// <summary>
        /// Gets a value indicating whether to setups the start button enabled.
        /// </summary>
        public bool StartButtonEnabled
        {
            get { return _startButtonEnabled; }
            set
            {
                if (_startButtonEnabled != value)
                {
                    _startButtonEnabled = value;

                    // This also reaches This_PropertyChanged, which forwards the value through
                    // SetStartButtonEnabled.
                    RaisePropertyChanged(StartButtonEnabledPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the scan speeds.
        /// </summary>
        /// <value>The scan speeds.</value>
        public Collection<LantavoScanSpeed> ScanSpeeds { get; } =
            new Collection<LantavoScanSpeed>();

        public const string ScanSpeedPropertyName = "ScanSpeed";
        private LantavoScanSpeed _scanSpeed;

        /// <summary>
        /// Gets or sets the scan speed.
        /// </summary>
        public LantavoScanSpeed ScanSpeed
        {
            get { return _scanSpeed; }
            set
            {
                if (_scanSpeed != value)
                {
                    _scanSpeed = value;

                    // This also reaches This_PropertyChanged, which forwards the value through
                    // SetScanSpeed.
                    RaisePropertyChanged(ScanSpeedPropertyName);
                }
            }
        }

        /// <summary>
        /// Both controllers are required and an ArgumentNullException is thrown for either null
        /// one. The constructor subscribes to four events, fills both lists, and seeds the state
        /// from the controllers.
        /// </summary>
        [InjectAttribute]
        public LantavoScannerAdministrationViewModel(
            ILantavoScanController scanController, ILantavoScannerController scannerController)
        {
            if (scannerController == null)
            {
                throw new ArgumentNullException("scannerController");
            }

            if (scanController == null)
            {
                throw new ArgumentNullException("scanController");
            }

            _scannerInfoDummy.ScannerDescription.DisplayName = "No Scanner";

            _scanController = scanController;
            _scanController.PropertyChanged += ScanController_PropertyChanged;

            _scanController.ScannerInformation.PropertyChanged += ScanController_ScannerInformation_PropertyChanged;

            _scannerController = scannerController;
            _scannerController.PropertyChanged += ScannerController_PropertyChanged;

            _scannerController.AvailableScanners.CollectionChanged += ScannerController_AvailableScanners_CollectionChanged;

            // Added before the controller's scanners so the placeholder stays the first entry.
            AvailableScanners.Add(_scannerInfoDummy);

            foreach (LantavoScannerInfo item in _scannerController.AvailableScanners)
            {
                AvailableScanners.Add(item);
            }

            // Routes this instance's own property changes to the controller.
            PropertyChanged += This_PropertyChanged;

            // Only these two speeds are offered; ScanSpeeds is never changed after construction.
            ScanSpeeds.Add(LantavoScanSpeed.Fast);
            ScanSpeeds.Add(LantavoScanSpeed.Slow);

            _checkScannerTimer = new LantavoTimer(
                "LantavoScannerAdministrationViewModel",
                5000,
                5000,
                false,
                CheckScannerTimerDoWorkAsync);

            // Backing fields are assigned directly here, so no PropertyChanged fires during
            // construction and nothing is pushed back to the controllers.
            _activeScanner = _scannerController.ActiveScanner ?? _scannerInfoDummy;

            // Refreshes the availability of the slow-speed and white-normalization features for
            // the current firmware, like UpdateActiveScannerProperties, but without raising
            // events.
            LantavoNewTools.UpdateAvailableProperty(
                ActiveScanner.ScannerSpeedSlow, _scanController.ScannerInformation.FirmwareVersion);

            LantavoNewTools.UpdateAvailableProperty(
                ActiveScanner.WhiteNormalization, _scanController.ScannerInformation.FirmwareVersion);

            // False when the active scanner has no slow-speed entry, for example when the
            // placeholder is active.
            _scanSpeedEnabled = ActiveScanner.ScannerSpeedSlow?.Available ?? false;

            _scanSpeed = _scannerController.ScanSpeed;
            _startButtonEnabled = _scannerController.StartButtonEnabled;
        }

        /// <summary>
        /// The controller may raise from any thread; Dispatcher.Invoke runs the update
        /// synchronously on the UI thread and blocks the raising thread until it has finished.
        /// </summary>
        private void ScannerController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
                                                  ScannerController_PropertyChanged_Ui(e));
        }

        private void ScannerController_PropertyChanged_Ui(PropertyChangedEventArgs e)
        {
            try
            {
                // The controller's property names are matched against this class's constants, so
                // both sides must use the same names.
                switch (e.PropertyName)
                {
                    case ActiveScannerPropertyName:
                        // When the value differs, the setter raises PropertyChanged, and
                        // This_PropertyChanged passes the same scanner back through
                        // SetActiveScanner.
                        ActiveScanner = _scannerController.ActiveScanner ?? _scannerInfoDummy;
                        break;

                    case ScanSpeedPropertyName:
                        ScanSpeed = _scannerController.ScanSpeed;
                        break;

                    case StartButtonEnabledPropertyName:
                        StartButtonEnabled = _scannerController.StartButtonEnabled;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are traced and swallowed so they do not escape into the controller's
                // event raise.
                LantavoTracer.TraceException(ex);
            }
        }

        private void ScannerController_AvailableScanners_CollectionChanged(
            object sender, NotifyCollectionChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
                                                  ScannerController_AvailableScanners_CollectionChanged_UI(e));
        }

        private void ScannerController_AvailableScanners_CollectionChanged_UI(
            NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Add, Remove, Replace and Move are all handled by removing the old items and
                // appending the new ones at the end. The controller's indices are ignored, so the
                // order may differ, and a Move removes the item and appends it again.
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                    case NotifyCollectionChangedAction.Move:
                        if (e.OldItems != null)
                        {
                            foreach (LantavoScannerInfo item in e.OldItems)
                            {
                                AvailableScanners.Remove(item);
                            }
                        }

                        if (e.NewItems != null)
                        {
                            foreach (LantavoScannerInfo item in e.NewItems)
                            {
                                AvailableScanners.Add(item);
                            }
                        }
                        break;

                    // Only the placeholder is restored, and the controller's list is not re-read
                    // here, so the list stays at the placeholder until later Add events arrive.
                    case NotifyCollectionChangedAction.Reset:
                        AvailableScanners.Clear();
                        AvailableScanners.Add(_scannerInfoDummy);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Runs on the raising thread, and only the firmware change is moved onto the UI thread.
        /// </summary>
        private void ScanController_ScannerInformation_PropertyChanged(
            object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // A different firmware can change which features are available, so the active
                    // scanner's flags and the white-balance command state are re-evaluated.
                    case "FirmwareVersion":
                        Application.Current.Dispatcher.Invoke(() =>
                                                              UpdateActiveScannerProperties());
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ScanController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // The hardware status is part of the white-balance command's CanExecute test,
                    // so bound controls must query it again.
                    case "ScannerHardwareStatus":
                        Application.Current.Dispatcher.Invoke(() =>
                                                              ScannerPerformWhiteBalanceCommand.RaiseCanExecuteChanged());
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #region ScannerPerformWhiteBalanceCommand

        private RelayCommand _scannerPerformWhiteBalanceCommand;

        /// <summary>
        /// Created on first access. It can execute only when the controller's active scanner
        /// reports white normalization as available (false if any part of that is null) and the
        /// hardware status is Ready.
        /// </summary>
        public RelayCommand ScannerPerformWhiteBalanceCommand =>
            _scannerPerformWhiteBalanceCommand ?? (_scannerPerformWhiteBalanceCommand = new RelayCommand(
                () =>
                {
                    try
                    {
                        DoScannerPerformWhiteBalance();
                    }
                    catch (Exception exc)
                    {
                        LantavoTracer.TraceException(exc);
                    }
                },
                () =>
                {
                    var whiteNormalizationAvailable = _scannerController.ActiveScanner?.WhiteNormalization?.Available ??
                                                      false;

                    return whiteNormalizationAvailable &&
                           (_scanController.ScannerHardwareStatus == LantavoScannerHardwareStatus.Ready);
                }));

        //******************************************************************
        private void DoScannerPerformWhiteBalance()
        {
            // A Yes/No warning is built from three localized strings, with the message and the
            // question on separate lines and Yes as the default button.
            string message =
                LantavoLocalizationExtensions.GetLocalizedStringForKey(LantavoLocalization.CurrentCulture.Culture,
                                                                "_DialogBox_ScannerDoPerformWhiteBalance_Message");
            string question =
                LantavoLocalizationExtensions.GetLocalizedStringForKey(LantavoLocalization.CurrentCulture.Culture,
                                                                "_DialogBox_ContinueQuestion_Message");

            string caption =
                LantavoLocalizationExtensions.GetLocalizedStringForKey(LantavoLocalization.CurrentCulture.Culture,
                                                           "_DialogBox_Warning_Header");
            MessageBoxResult result = MessageBox.Show(message + Environment.NewLine + question, caption,
                                                      MessageBoxButton.YesNo,
                                                      MessageBoxImage.Warning, MessageBoxResult.Yes);

            if (result == MessageBoxResult.Yes)
            {
                // The white balance runs only after an explicit Yes; No or closing the box does
                // nothing.
                _scanController.LightNormalization();
            }
        }

        #endregion ScannerPerformWhiteBalanceCommand

        #region ScannerNavigateToDriverInstallerCommand

        private RelayCommand<LantavoScannerInfo> _scannerNavigateToDriverInstallerCommand;

        /// <summary>
        /// The parameter is the scanner row the user acted on, and exceptions are traced rather
        /// than rethrown.
        /// </summary>
        public RelayCommand<LantavoScannerInfo> ScannerNavigateToDriverInstallerCommand =>
            _scannerNavigateToDriverInstallerCommand ?? (_scannerNavigateToDriverInstallerCommand =
                new RelayCommand<LantavoScannerInfo>(
                    scannerInfo =>
                    {
                        try
                        {
                            DoScannerNavigateToDriverInstaller(scannerInfo);
                        }
                        catch (Exception exc)
                        {
                            LantavoTracer.TraceException(exc);
                        }
                    }));

        /// <summary>
        /// Acts only for a non-null scanner whose Installed has a value and is false; a null or
        /// true value does nothing.
        /// </summary>
        private void DoScannerNavigateToDriverInstaller(LantavoScannerInfo scannerInfo)
        {
            if (scannerInfo != null)
            {
                if (scannerInfo.Installed.HasValue)
                {
                    if (!scannerInfo.Installed.Value)
                    {
                        // A network-deployed application opens the driver page on the host it
                        // updates from; otherwise the local driver folder is opened.
                        if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                        {
                            var host = System.Deployment.Application.ApplicationDeployment.CurrentDeployment?.UpdateLocation?.Host;

                            if (!string.IsNullOrWhiteSpace(host))
                            {
                                var argument = string.Format(CultureInfo.InvariantCulture,
                                                             "http://{0}/Home/SoftwareAndDriversInstall",
                                                             host);

                                LantavoTracer.TraceInfo("Start Browser with argument \"{0}\"", argument);
                                Process.Start(argument);

                                // ReSharper disable once InconsistentlySynchronizedField
                                lock (_checkScannerLock)
                                {
                                    // ReSharper restore InconsistentlySynchronizedField
                                    if (_checkScannerList.FirstOrDefault(x => x.ScannerDescription.DeviceName == scannerInfo.ScannerDescription.DeviceName) == null)
                                    {
                                        // Only a copy with DeviceName and Installed is queued, so
                                        // the timer thread never touches the scanner object bound
                                        // to the UI.
                                        var newItem = new LantavoScannerInfo();
                                        newItem.Installed = scannerInfo.Installed;
                                        newItem.ScannerDescription.DeviceName =
                                            scannerInfo.ScannerDescription.DeviceName;

                                        _checkScannerList.Add(newItem);

                                        LantavoTracer.TraceInfo(
                                            "Add \"{0}\"", scannerInfo.ScannerDescription.DeviceName);

                                        // Start is called whenever a new entry is queued, even if
                                        // the timer is already running.
                                        _checkScannerTimer.Start();

                                        LantavoTracer.TraceInfo("Check scanner timer started.");
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceInfo(
                                            "\"{0}\" already included",
                                            scannerInfo.ScannerDescription.DeviceName);
                                    }
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceError(
                                    "Start of Browser not possible because no host information could be found!");
                            }
                        }
                        else
                        {
                            // The folder is ResourceDirectory combined with DriverDirectory; any
                            // exception from Path.Combine is traced by the command wrapper.
                            var path = System.IO.Path.Combine(
                                scannerInfo.ResourceDirectory, scannerInfo.DriverDirectory);

                            if (Directory.Exists(path))
                            {
                                LantavoTracer.TraceInfo("Start File-Explorer with argument \"{0}\"", path);
                                Process.Start(path);

                                // ReSharper disable once InconsistentlySynchronizedField
                                lock (_checkScannerLock)
                                {
                                    // ReSharper restore InconsistentlySynchronizedField
                                    if (_checkScannerList.FirstOrDefault(x => x.ScannerDescription.DeviceName == scannerInfo.ScannerDescription.DeviceName) == null)
                                    {
                                        // The same queueing as in the browser branch: one copy per
                                        // DeviceName, then the timer is started.
                                        var newItem = new LantavoScannerInfo();
                                        newItem.Installed = scannerInfo.Installed;
                                        newItem.ScannerDescription.DeviceName =
                                            scannerInfo.ScannerDescription.DeviceName;

                                        _checkScannerList.Add(newItem);

                                        LantavoTracer.TraceInfo(
                                            "Add \"{0}\"", scannerInfo.ScannerDescription.DeviceName);

                                        _checkScannerTimer.Start();

                                        LantavoTracer.TraceInfo("Check scanner timer started.");
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceInfo(
                                            "\"{0}\" already included",
                                            scannerInfo.ScannerDescription.DeviceName);
                                    }
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceError(
                                    "Start of File-Explorer not possible because no valid path could be found (\"{0}\")!", path);
                            }
                        }
                    }
                }
            }
        }
        #endregion ScannerNavigateToDriverInstallerCommand

        /// <summary>
        /// Forwards user changes to the controller; errors are traced and swallowed.
        /// </summary>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case ActiveScannerPropertyName:
                        // The placeholder is passed on as null, meaning no active scanner.
                        _scannerController.SetActiveScanner(ActiveScanner == _scannerInfoDummy ? null : ActiveScanner);

                        // Must follow the selection change so that the flags are computed for the
                        // newly active scanner.
                        UpdateActiveScannerProperties();

                        break;

                    case ScanSpeedPropertyName:
                        _scannerController.SetScanSpeed(ScanSpeed, true);
                        break;

                    case StartButtonEnabledPropertyName:
                        _scannerController.SetStartButtonEnabled(StartButtonEnabled);
                        break;
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Removes the four controller subscriptions and the self-subscription made in the
        /// constructor; without this the controllers keep references to this instance and go on
        /// calling its handlers.
        /// </summary>
        public override void Cleanup()
        {
            _scanController.PropertyChanged -= ScanController_PropertyChanged;

            _scanController.ScannerInformation.PropertyChanged -= ScanController_ScannerInformation_PropertyChanged;

            _scannerController.PropertyChanged -= ScannerController_PropertyChanged;

            _scannerController.AvailableScanners.CollectionChanged -= ScannerController_AvailableScanners_CollectionChanged;

            PropertyChanged -= This_PropertyChanged;

            base.Cleanup();
        }

        /// <summary>
        /// Runs on the UI thread, from This_PropertyChanged or from the dispatched firmware
        /// handler. It recomputes the feature flags, then raises ScanSpeedEnabled and the
        /// white-balance command's CanExecuteChanged so bindings pick up the result.
        /// </summary>
        private void UpdateActiveScannerProperties()
        {
            LantavoNewTools.UpdateAvailableProperty(
                ActiveScanner.ScannerSpeedSlow, _scanController.ScannerInformation.FirmwareVersion);

            LantavoNewTools.UpdateAvailableProperty(
                ActiveScanner.WhiteNormalization, _scanController.ScannerInformation.FirmwareVersion);

            ScanSpeedEnabled = ActiveScanner.ScannerSpeedSlow?.Available ?? false;

            ScannerPerformWhiteBalanceCommand.RaiseCanExecuteChanged();
        }

        public const string ScanSpeedEnabledPropertyName = "ScanSpeedEnabled";
        /// <summary>
        /// The initial true is overwritten in the constructor.
        /// </summary>
        private bool _scanSpeedEnabled = true;

        public bool ScanSpeedEnabled
        {
            get { return _scanSpeedEnabled; }
            set
            {
                if (_scanSpeedEnabled != value)
                {
                    _scanSpeedEnabled = value;

                    RaisePropertyChanged(ScanSpeedEnabledPropertyName);
                }
            }
        }

        /// <summary>
        /// Timer callback that works synchronously and returns a completed task. Under the lock it
        /// asks LantavoScannerListManager.CheckAllScanner about the queued copies, moves those now
        /// installed into the staging list, and stops the timer once none remain.
        /// </summary>
        private Task CheckScannerTimerDoWorkAsync(CancellationToken cancellationToken)
        {
            var removedItems = false;

            // ReSharper disable once InconsistentlySynchronizedField
            lock (_checkScannerLock)
            {
                // ReSharper restore InconsistentlySynchronizedField
                var allInstalled = LantavoScannerListManager.CheckAllScanner(_checkScannerList);
                // When the check returns false, nothing is removed on this tick and the timer
                // keeps running.
                if (allInstalled)
                {
                    foreach (var item in _checkScannerList)
                    {
                        // Only Installed == true counts; entries with null or false stay queued.
                        if (item.Installed.HasValue)
                        {
                            if (item.Installed.Value)
                            {
                                _checkScannerToRemoveList.Add(item);
                            }
                        }
                    }

                    // remove items
                    foreach (var item in _checkScannerToRemoveList)
                    {
                        _checkScannerList.Remove(item);
                    }

                    // For example, with two scanners queued and one now installed, one entry
                    // remains and the timer keeps running; once the second one is installed the
                    // count is zero and the timer stops.
                    if (_checkScannerList.Count == 0)
                    {
                        _checkScannerTimer.Stop();

                        LantavoTracer.TraceInfo("Check scanner timer stopped.");
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Check scanner timer continued.");
                    }
                }
                else
                {
                    LantavoTracer.TraceInfo("Check scanner timer continued.");
                }

                // True whenever the staging list holds entries, including any left over from an
                // earlier tick that has not yet been cleared.
                removedItems = _checkScannerToRemoveList.Count > 0;
            }

            if (removedItems)
            {
                // The lock is released before Invoke and taken again inside it. Holding it across
                // the blocking Invoke could deadlock with a UI-thread command that is waiting on
                // the same lock.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // ReSharper disable once InconsistentlySynchronizedField
                    lock (_checkScannerLock)
                    {
                        // ReSharper restore InconsistentlySynchronizedField
                        foreach (var item in _checkScannerToRemoveList)
                        {
                            // remove installed item from combobox list
                            var availableScanner = _scannerController.AvailableScanners.FirstOrDefault(
                                x => x.ScannerDescription.DeviceName == item.ScannerDescription.DeviceName);
                            // Matched by DeviceName. The entry written is the controller's own
                            // object, which is the same instance shown in AvailableScanners, so
                            // the list reflects the new Installed value.
                            if (availableScanner != null)
                            {
                                LantavoTracer.TraceInfo("{0} installed {1}", item.ScannerDescription.DeviceName, item.Installed);

                                availableScanner.Installed = item.Installed;
                            }
                        }

                        // The staging list is emptied only here, after its values have been
                        // copied, so the next tick starts empty.
                        _checkScannerToRemoveList.Clear();
                    }
                });
            }

            return LantavoTaskExtensions.CreateCompletedTask();
        }
    }
}
