/*
 * Drives a WPF scan screen. It mirrors the scanner's connection, hardware and document status from
 * the scan controller and works out from them whether scanning, cancelling and submitting are
 * possible. It then runs a scan, adds the produced file to the current job item and submits that
 * job. Events from the injected controllers, client settings, working template and scan setting
 * update state, and most changes pass through This_PropertyChanged, whose cases recompute
 * dependent flags and refresh command CanExecute. Derived classes supply titles, resolution, page
 * mode, overwrite checks and filename expansion; Cleanup detaches handlers and deletes uploaded
 * scan files.
 */
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Localization;
using De.DorraRo.Model;
using De.Lantavo.Scanner;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ninject;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    public abstract class LantavoScanViewModelBase : LantavoImageProJobCreatorViewModelBase
    {
        readonly ILantavoScanController _scanController;
        readonly ILantavoScannerController _scannerController;
        readonly ILantavoClientSettingController<LantavoImageProClientSetting> _clientSettingController;
        readonly ILantavoAuthenticationProvider _authenticationProvider;
        readonly ILantavoScanPreviewManager<BitmapSource> _scanPreviewManager;
        readonly ILantavoJobQueuesController _jobQueuesController;
        /// <summary>
        /// Paths of scan files already handed to the job item. EraseTemporaryFiles deletes them,
        /// and Cleanup calls it, so each file stays on disk until then. A path stays in this list
        /// until its delete succeeds.
        /// </summary>
        readonly List<string> _tempFiles = new List<string>();
        /// <summary>
        /// Template whose PropertyChanged, ScanSetting and ScanSize handlers are currently
        /// attached. It is kept so those handlers can be removed from the old template when
        /// WorkingFileTemplate changes, and again in Cleanup.
        /// </summary>
        LantavoJobFile _lastWorkingFileTemplate;
        /// <summary>
        /// Backs the CanExecute of RemoveFilesCommand. Only UpdateSelectedItems sets it: it is true
        /// when the scan button is hidden and at least one item is selected.
        /// </summary>
        bool _removeFilesEnabled;
        /// <summary>
        /// Job item that RegisterJobItem last attached JobFiles and AccountingSetting handlers to,
        /// so the next registration can detach them before attaching to the new item.
        /// </summary>
        private LantavoJobItem _lastJobItem;

        /// <summary>
        /// Set when the document status changes to Loaded while auto start is on. The
        /// ScanButtonEnabled case of This_PropertyChanged uses it to start a scan and then clears
        /// it. Any change of IsAutoStartActive also clears it, so a stale load never starts a later
        /// scan.
        /// </summary>
        bool _scannerDocumentStatusChangedToLoaded;
        ILantavoConnectionController _connectionController;
        /// <summary>
        /// True when the current job item already had pages at the moment it became current.
        /// HandleJobIsSubmittable then skips automatic submission, so a job that arrives with
        /// content is not sent without the user.
        /// </summary>
        bool _jobWasReopenedOrCloned;

        /// <summary>
        /// The <see cref="ScannerHardwareStatus" /> property's name.
        /// </summary>
        public const string ScannerHardwareStatusPropertyName = "ScannerHardwareStatus";

        LantavoScannerHardwareStatus _scannerHardwareStatus;

        /// <summary>
        /// The <see cref="ScannerDocumentStatus" /> property's name.
        /// </summary>
        public const string ScannerDocumentStatusPropertyName = "ScannerDocumentStatus";

        LantavoScannerDocumentStatus _scannerDocumentStatus;

        /// <summary>
        ///     The <see cref="ScannerConnectionStatus" /> property's name.
        /// </summary>
        public const string ScannerConnectionStatusPropertyName = "ScannerConnectionStatus";

        ConnectionStatus _scannerConnectionStatus;

        /// <summary>
        /// The <see cref="ScannerStateInfo" /> property's name.
        /// </summary>
        public const string ScannerStateInfoPropertyName = "ScannerStateInfo";

        /// <summary>
        /// The <see cref="ScanButtonEnabled" /> property's name.
        /// </summary>
        public const string ScanButtonEnabledPropertyName = "ScanButtonEnabled";

        bool _scanButtonEnabled;

        /// <summary>
        /// The <see cref="CancelButtonEnabled" /> property's name.
        /// </summary>
        public const string CancelButtonEnabledPropertyName = "CancelButtonEnabled";

        /// <summary>
        /// The <see cref="ScannerReadyToScan" /> property's name.
        /// </summary>
        public const string ScannerReadyToScanPropertyName = "ScannerReadyToScan";

        bool _scannerReadyToScan;

        /// <summary>
        /// The <see cref="ScanInProgress" /> property's name.
        /// </summary>
        public const string ScanInProgressPropertyName = "ScanInProgress";

        bool _scanInProgress;

        /// <summary>
        /// The <see cref="ScanJobInProgress" /> property's name.
        /// </summary>
        public const string ScanJobInProgressPropertyName = "ScanJobInProgress";

        bool _scanJobInProgress;

        /// <summary>
        /// The <see cref="ShowPreview" /> property's name.
        /// </summary>
        public const string ShowPreviewPropertyName = "ShowPreview";

        bool _showPreview;

        /// <summary>
        /// The <see cref="ScanProcessFinished" /> property's name.
        /// </summary>
        public const string ScanProcessFinishedPropertyName = "ScanProcessFinished";

        /// <summary>
        /// The <see cref="WaitingForScanResult" /> property's name.
        /// </summary>
        public const string WaitingForScanResultPropertyName = "WaitingForScanResult";

        bool _waitingForScanResult;

        /// <summary>
        /// The <see cref="WaitingForSubmissionToComplete" /> property's name.
        /// </summary>
        public const string WaitingForSubmissionToCompletePropertyName = "WaitingForSubmissionToComplete";

        bool _waitingForSubmissionToComplete;

        /// <summary>
        /// The <see cref="ImageSource" /> property's name.
        /// </summary>
        public const string ImageSourcePropertyName = "ImageSource";

        ImageSource _imageSource;

        /// <summary>
        /// The <see cref="DocumentWidth" /> property's name.
        /// </summary>
        public const string DocumentWidthPropertyName = "DocumentWidth";

        double _documentWidth;

        /// <summary>
        /// The <see cref="DocumentHeight" /> property's name.
        /// </summary>
        public const string DocumentHeightPropertyName = "DocumentHeight";

        double _documentHeight;

        /// <summary>
        ///     The <see cref="ScanButtonIsVisible" /> property's name.
        /// </summary>
        public const string ScanButtonIsVisiblePropertyName = "ScanButtonIsVisible";

        /// <summary>
        /// Starts visible so a fresh screen offers Scan before CalculateScanButtonIsVisible has run
        /// once.
        /// </summary>
        bool _scanButtonIsVisible = true;

        /// <summary>
        ///     The <see cref="CancelButtonIsVisible" /> property's name.
        /// </summary>
        public const string CancelButtonIsVisiblePropertyName = "CancelButtonIsVisible";

        bool _cancelButtonIsVisible;

        /// <summary>
        ///     The <see cref="SubmitButtonIsVisible" /> property's name.
        /// </summary>
        public const string SubmitButtonIsVisiblePropertyName = "SubmitButtonIsVisible";

        bool _submitButtonIsVisible;

        /// <summary>
        /// The <see cref="IsAutoStartActive" /> property's name.
        /// </summary>
        public const string IsAutoStartActivePropertyName = "IsAutoStartActive";

        /// <summary>
        /// Auto start is on by default, so a document loaded into the scanner can start a scan
        /// without a button press.
        /// </summary>
        bool _isAutoStartActive = true;

        /// <summary>
        /// The <see cref="PreviewScanBeforeSubmit" /> property's name.
        /// </summary>
        public const string PreviewScanBeforeSubmitPropertyName = "PreviewScanBeforeSubmit";

        bool _previewScanBeforeSubmit;
        ObservableCollection<LantavoJobPage> _jobPages;

        /// <summary>
        /// The <see cref="JobPages" /> property's name.
        /// </summary>
        public const string JobPagesPropertyName = "JobPages";

        IEnumerable _bindableSelectedItems;

        /// <summary>
        /// The <see cref="BindableSelectedItems" /> property's name.
        /// </summary>
        public const string BindableSelectedItemsPropertyName = "BindableSelectedItems";

        /// <summary>
        /// The <see cref="SelectedJobPage" /> property's name.
        /// </summary>
        public const string SelectedJobPagePropertyName = "SelectedJobPage";

        LantavoJobPage _selectedJobPage;

        /// <summary>
        /// The <see cref="RemoveButtonIsVisible" /> property's name.
        /// </summary>
        public const string RemoveButtonIsVisiblePropertyName = "RemoveButtonIsVisible";

        bool _removeButtonIsVisible = true;

        /// <summary>
        /// The <see cref="ScanSpeedSlow" /> property's name.
        /// </summary>
        public const string ScanSpeedSlowPropertyName = "ScanSpeedSlow";

        bool _scanSpeedSlow;

        /// <summary>
        /// The <see cref="ScanSpeedSlowAvailable" /> property's name.
        /// </summary>
        public const string ScanSpeedSlowAvailablePropertyName = "ScanSpeedSlowAvailable";
        /// <summary>
        /// Starts true until the constructor overwrites it from the active scanner's slow-speed
        /// option; with no active scanner it becomes false.
        /// </summary>
        bool _scanSpeedSlowAvailable = true;

        /// <summary>
        /// The <see cref="NamingSchemaCounter" /> property's name.
        /// </summary>
        public const string NamingSchemaCounterPropertyName = "NamingSchemaCounter";

        int _namingSchemaCounter;

        /// <summary>
        /// The <see cref="ShowOverwriteWarning" /> property's name.
        /// </summary>
        public const string ShowOverwriteWarningPropertyName = "ShowOverwriteWarning";

        bool _showOverwriteWarning = true;

        /// <summary>
        /// The <see cref="FullFileName" /> property's name.
        /// </summary>
        public const string FullFileNamePropertyName = "FullFileName";

        string _fullFileName;

        /// <summary>
        /// Commands are created lazily on first access of their property and then reused, so
        /// RaiseCanExecuteChanged always targets the instance the view is bound to.
        /// </summary>
        RelayCommand _doScanCommand;
        RelayCommand _cancelScanCommand;
        RelayCommand _submitJobItemCommand;
        RelayCommand _removeFilesCommand;
        RelayCommand _recallJobCommand;
        RelayCommand _selectAllCommand;
        RelayCommand _selectNoneCommand;
        RelayCommand _selectInvertCommand;

        /// <summary>
        /// Both start true. With _scanProcessFinished true, CalculateScanJobInProgress does not
        /// report a job in progress before any scan ran.
        /// </summary>
        bool _cancelButtonEnabled = true;
        bool _scanProcessFinished = true;

        /// <summary>
        /// Called during submission only when the job title is empty; a null result leaves the
        /// title empty.
        /// </summary>
        protected abstract string GenerateNewJobTitle();

        /// <summary>
        /// Read once per scan in ScanTask and passed unchanged to StartScanAsync.
        /// </summary>
        protected abstract double GetResolutionFactor();

        /// <summary>
        /// True means pages accumulate in one job. It decides whether the scan button stays visible
        /// after the first file, whether the job auto-submits, and whether new pages replace the
        /// selection.
        /// </summary>
        protected abstract bool JobIsMultiplePaged();

        /// <summary>
        /// Second gate of CheckJobIsSubmittable, evaluated only after CheckFolderExists passed;
        /// false blocks the submission.
        /// </summary>
        protected abstract bool CheckOverwrite();

        /// <summary>
        /// First step of SubmitJobAsync. A FormatException from it shows an error dialog and stops
        /// the submission.
        /// </summary>
        protected abstract void ExpandScanFilenames();

        #region Properties

        /// <summary>
        /// Gets the scanner manager.
        /// </summary>
        /// <value>
        /// The scanner manager.
        /// </value>
        public LantavoScannerInformation ScannerInformation => _scanController.ScannerInformation;

        /// <summary>
        /// Gets the scanner hardware status.
        /// </summary>
        /// <value>
        /// The scanner hardware status.
        /// </value>
        public LantavoScannerHardwareStatus ScannerHardwareStatus
        {
            get
            {
                return _scannerHardwareStatus;
            }

            private set
            {
                // The equality guard matters throughout: This_PropertyChanged recalculates state
                // only on a real change, so identical status reports from the scan controller cost
                // nothing and cause no cascades.
                if (_scannerHardwareStatus == value)
                {
                    return;
                }

                _scannerHardwareStatus = value;
                RaisePropertyChanged(ScannerHardwareStatusPropertyName);
            }
        }

        /// <summary>
        /// Gets the scanner document status.
        /// </summary>
        /// <value>
        /// The scanner document status.
        /// </value>
        public LantavoScannerDocumentStatus ScannerDocumentStatus
        {
            get
            {
                return _scannerDocumentStatus;
            }

            private set
            {
                if (_scannerDocumentStatus == value)
                {
                    return;
                }

                _scannerDocumentStatus = value;
                RaisePropertyChanged(ScannerDocumentStatusPropertyName);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the scanner is connected to the scan service.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the scanner is connected to the scan service; otherwise, <c>false</c>.
        /// </value>
        public ConnectionStatus ScannerConnectionStatus
        {
            get
            {
                return _scannerConnectionStatus;
            }

            private set
            {
                if (_scannerConnectionStatus == value)
                {
                    return;
                }

                _scannerConnectionStatus = value;
                RaisePropertyChanged(ScannerConnectionStatusPropertyName);
            }
        }

        /// <summary>
        /// Gets the scanner state info.
        /// </summary>
        /// <value>
        /// The scanner state info.
        /// </value>
        public LantavoScannerStateInfo ScannerStateInfo => _scanController.ScannerStateInfo;

        /// <summary>
        /// Gets a value indicating whether the scan button is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if  scan button is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool ScanButtonEnabled
        {
            get
            {
                return _scanButtonEnabled;
            }

            protected set
            {
                // Only a real change reaches the ScanButtonEnabled case of This_PropertyChanged,
                // the point where auto start fires. Recomputing the same value therefore never
                // starts a scan twice.
                if (_scanButtonEnabled == value)
                {
                    return;
                }

                _scanButtonEnabled = value;
                RaisePropertyChanged(ScanButtonEnabledPropertyName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the cancel button is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if  cancel button is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool CancelButtonEnabled
        {
            get
            {
                return _cancelButtonEnabled;
            }

            protected set
            {
                if (_cancelButtonEnabled == value)
                {
                    return;
                }

                _cancelButtonEnabled = value;
                RaisePropertyChanged(CancelButtonEnabledPropertyName);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the scanner is ready to scan.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the scanner is ready to scan; otherwise, <c>false</c>.
        /// </value>
        public bool ScannerReadyToScan
        {
            get
            {
                return _scannerReadyToScan;
            }

            private set
            {
                if (_scannerReadyToScan == value)
                {
                    return;
                }

                _scannerReadyToScan = value;
                RaisePropertyChanged(ScannerReadyToScanPropertyName);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether scan is in progress.
        /// </summary>
        /// <value>
        ///     <c>true</c> if scan is in progress; otherwise, <c>false</c>.
        /// </value>
        public bool ScanInProgress
        {
            get
            {
                return _scanInProgress;
            }

            // Mirrors the scan controller's flag. A change recalculates button enablement, job
            // progress, preview visibility and button visibility.
            private set
            {
                if (_scanInProgress == value)
                {
                    return;
                }

                _scanInProgress = value;
                RaisePropertyChanged(ScanInProgressPropertyName);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether a scan job is in progress.
        /// </summary>
        /// <value><c>true</c> if a job is in progress; otherwise, <c>false</c>.</value>
        public bool ScanJobInProgress
        {
            get
            {
                return _scanJobInProgress;
            }

            // Written only by CalculateScanJobInProgress. When it turns false, DocumentWidth and
            // DocumentHeight are set back to zero.
            private set
            {
                if (_scanJobInProgress == value)
                {
                    return;
                }

                _scanJobInProgress = value;
                RaisePropertyChanged(ScanJobInProgressPropertyName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether  preview is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if  preview is visible; otherwise, <c>false</c>.
        /// </value>
        public bool ShowPreview
        {
            get
            {
                return _showPreview;
            }

            private set
            {
                if (_showPreview == value)
                {
                    return;
                }

                _showPreview = value;
                RaisePropertyChanged(ShowPreviewPropertyName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the scan process is finished.
        /// </summary>
        /// <value>
        /// <c>true</c> if the scan process is finished; otherwise, <c>false</c>.
        /// </value>
        public bool ScanProcessFinished
        {
            get
            {
                return _scanProcessFinished;
            }

            protected set
            {
                if (_scanProcessFinished == value)
                {
                    return;
                }

                _scanProcessFinished = value;
                RaisePropertyChanged(ScanProcessFinishedPropertyName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether waiting for scan result.
        /// </summary>
        /// <value>
        /// <c>true</c> if waiting for scan result; otherwise, <c>false</c>.
        /// </value>
        public bool WaitingForScanResult
        {
            get
            {
                return _waitingForScanResult;
            }

            // StartScan sets it to true before scanning and to false afterwards. If it is already
            // false when the scan returns, StartScan handles the result like a failed scan and
            // deletes the file.
            protected set
            {
                if (_waitingForScanResult == value)
                {
                    return;
                }

                _waitingForScanResult = value;
                RaisePropertyChanged(WaitingForScanResultPropertyName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether waiting for submission to complete.
        /// </summary>
        /// <value>
        /// <c>true</c> if waiting for submission to complete; otherwise, <c>false</c>.
        /// </value>
        public bool WaitingForSubmissionToComplete
        {
            get
            {
                return _waitingForSubmissionToComplete;
            }

            // Set while an upload or submission is pending. It is cleared when submission ends,
            // when the job's file list becomes empty, when automatic submission is not done, and
            // on ResetJob.
            protected set
            {
                if (_waitingForSubmissionToComplete == value)
                {
                    return;
                }

                _waitingForSubmissionToComplete = value;
                RaisePropertyChanged(WaitingForSubmissionToCompletePropertyName);
            }
        }

        /// <summary>
        /// Gets the image source.
        /// </summary>
        /// <value>
        /// The image source.
        /// </value>
        public ImageSource ImageSource
        {
            get
            {
                return _imageSource;
            }

            private set
            {
                if (_imageSource == value)
                {
                    return;
                }

                _imageSource = value;
                RaisePropertyChanged(ImageSourcePropertyName);
            }
        }

        /// <summary>
        /// Gets the width of the document.
        /// </summary>
        /// <value>
        /// The width of the document.
        /// </value>
        public double DocumentWidth
        {
            get
            {
                return _documentWidth;
            }

            private set
            {
                if (_documentWidth == value)
                {
                    return;
                }

                _documentWidth = value;
                RaisePropertyChanged(DocumentWidthPropertyName);
            }
        }

        /// <summary>
        ///     Gets the height of the scanned document.
        /// </summary>
        /// <value>The height of the scanned document.</value>
        public double DocumentHeight
        {
            get
            {
                return _documentHeight;
            }

            private set
            {
                if (_documentHeight == value)
                {
                    return;
                }

                _documentHeight = value;
                RaisePropertyChanged(DocumentHeightPropertyName);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether ScanButton button is visible.
        /// </summary>
        /// <value>
        ///     <c>true</c> if ScanButton button is visible; otherwise, <c>false</c>.
        /// </value>
        public bool ScanButtonIsVisible
        {
            get
            {
                return _scanButtonIsVisible;
            }

            // Only CalculateScanButtonIsVisible writes it. A change triggers UpdateSelectedItems,
            // because the selection follows the template's pages in scan state and the user's
            // choice in review state.
            private set
            {
                if (_scanButtonIsVisible == value)
                {
                    return;
                }

                _scanButtonIsVisible = value;
                RaisePropertyChanged(ScanButtonIsVisiblePropertyName);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether CancelScan button is visible.
        /// </summary>
        /// <value>
        ///     <c>true</c> if CancelScan button is visible; otherwise, <c>false</c>.
        /// </value>
        public bool CancelButtonIsVisible
        {
            get
            {
                return _cancelButtonIsVisible;
            }

            private set
            {
                if (_cancelButtonIsVisible == value)
                {
                    return;
                }

                _cancelButtonIsVisible = value;
                RaisePropertyChanged(CancelButtonIsVisiblePropertyName);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether SubmitScan button is visible.
        /// </summary>
        /// <value>
        ///     <c>true</c> if SubmitScan button is visible; otherwise, <c>false</c>.
        /// </value>
        public bool SubmitButtonIsVisible
        {
            get
            {
                return _submitButtonIsVisible;
            }

            private set
            {
                if (_submitButtonIsVisible == value)
                {
                    return;
                }

                _submitButtonIsVisible = value;
                RaisePropertyChanged(SubmitButtonIsVisiblePropertyName);
            }
        }

        /// <summary>
        /// Gets or sets an indicator whether the auto start is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if is auto start active; otherwise, <c>false</c>.
        /// </value>
        public bool IsAutoStartActive
        {
            get
            {
                return _isAutoStartActive;
            }

            set
            {
                if (_isAutoStartActive == value)
                {
                    return;
                }

                _isAutoStartActive = value;
                RaisePropertyChanged(IsAutoStartActivePropertyName);
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether a page should be scanned before submission.
        /// </summary>
        /// <value><c>true</c> if a page should be scanned only before submission; otherwise, <c>false</c>.</value>
        public bool PreviewScanBeforeSubmit
        {
            get
            {
                return _previewScanBeforeSubmit;
            }

            // With this on, a single-page job is not submitted automatically, and the scan button
            // is disabled once the job holds a file. The user reviews the scan and submits it
            // explicitly.
            set
            {
                if (_previewScanBeforeSubmit == value)
                {
                    return;
                }

                _previewScanBeforeSubmit = value;
                RaisePropertyChanged(PreviewScanBeforeSubmitPropertyName);
            }
        }

        /// <summary>
        /// Gets the job pages.
        /// </summary>
        /// <value>
        /// The job pages.
        /// </value>
        public ObservableCollection<LantavoJobPage> JobPages
        {
            get
            {
                return _jobPages;
            }

            private set
            {
                // Moves the CollectionChanged handler from the old collection to the new one. It
                // then rebuilds the selection, because the pages it refers to have changed.
                if (_jobPages != value)
                {
                    if (_jobPages != null)
                    {
                        _jobPages.CollectionChanged -= JobPages_CollectionChanged;
                    }

                    _jobPages = value;
                    if (_jobPages != null)
                    {
                        _jobPages.CollectionChanged += JobPages_CollectionChanged;
                    }

                    UpdateSelectedItems();
                    RaisePropertyChanged(JobPagesPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the bindable selected items.
        /// </summary>
        /// <value>
        /// The bindable selected items.
        /// </value>
        public IEnumerable BindableSelectedItems
        {
            get
            {
                return _bindableSelectedItems;
            }

            set
            {
                // No RaisePropertyChanged here: the notification for this property is raised from
                // SelectedItems_CollectionChanged, which also drops placeholder pages from the
                // field.
                if (_bindableSelectedItems != value)
                {
                    _bindableSelectedItems = value;

                    // Update implicitly sets _bindableSelectedItems
                    UpdateSelectedItems();
                }
            }
        }

        /// <summary>
        /// Gets the selected job page.
        /// </summary>
        /// <value>
        /// The selected job page.
        /// </value>
        public LantavoJobPage SelectedJobPage
        {
            get
            {
                return _selectedJobPage;
            }

            private set
            {
                // Set from SelectedItems_CollectionChanged to the first non-placeholder page of
                // the selection, or null when there is none.
                if (_selectedJobPage == value)
                {
                    return;
                }

                _selectedJobPage = value;
                RaisePropertyChanged(SelectedJobPagePropertyName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the remove button is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if the remove button is visible; otherwise, <c>false</c>.
        /// </value>
        public bool RemoveButtonIsVisible
        {
            get
            {
                return _removeButtonIsVisible;
            }

            protected set
            {
                if (_removeButtonIsVisible == value)
                {
                    return;
                }

                _removeButtonIsVisible = value;
                RaisePropertyChanged(RemoveButtonIsVisiblePropertyName);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating slow scan speed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if scan speed is slow; otherwise, <c>false</c>.
        /// </value>
        public bool ScanSpeedSlow
        {
            get
            {
                return _scanSpeedSlow;
            }

            set
            {
                // A change is pushed to the scanner controller by This_PropertyChanged, and the
                // controller's ScanSpeed change flows back here. The equality guard ends that
                // round trip.
                if (_scanSpeedSlow != value)
                {
                    _scanSpeedSlow = value;
                    RaisePropertyChanged(ScanSpeedSlowPropertyName);
                }
            }
        }
        /// <summary>
        /// Public setter, but this class sets it from the active scanner's slow-speed option
        /// whenever the active scanner or the firmware version changes.
        /// </summary>
        public bool ScanSpeedSlowAvailable
        {
            get
            {
                return _scanSpeedSlowAvailable;
            }

            set
            {
                if (_scanSpeedSlowAvailable != value)
                {
                    _scanSpeedSlowAvailable = value;
                    RaisePropertyChanged(ScanSpeedSlowAvailablePropertyName);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the naming schema counter.
        /// </summary>
        /// <value>The naming schema counter.</value>
        public int NamingSchemaCounter
        {
            get
            {
                return _namingSchemaCounter;
            }

            // Kept in sync with the client setting in both directions:
            // ClientSetting_PropertyChanged copies it in, and This_PropertyChanged writes it back
            // and refreshes FullFileName.
            set
            {
                if (_namingSchemaCounter == value)
                {
                    return;
                }

                _namingSchemaCounter = value;
                RaisePropertyChanged(NamingSchemaCounterPropertyName);
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether warning for file overwrite should be shown.
        /// </summary>
        /// <value><c>true</c> if warning for file overwrite should be shown; otherwise, <c>false</c>.</value>
        public bool ShowOverwriteWarning
        {
            get
            {
                return _showOverwriteWarning;
            }

            set
            {
                if (_showOverwriteWarning == value)
                {
                    return;
                }

                _showOverwriteWarning = value;
                RaisePropertyChanged(ShowOverwriteWarningPropertyName);
            }
        }

        /// <summary>
        ///     Gets the full file name.
        /// </summary>
        /// <value>The full file name.</value>
        public string FullFileName
        {
            get
            {
                return _fullFileName;
            }

            // Preview of the target path for the next scan, computed by UpdateFullFileName. It is
            // empty when there is no scan setting or a disk-space warning forbids scanning.
            private set
            {
                if (_fullFileName == value)
                {
                    return;
                }

                _fullFileName = value;
                RaisePropertyChanged(FullFileNamePropertyName);
            }
        }

        protected ILantavoAuthenticationProvider AuthenticationProvider => _authenticationProvider;

        protected ILantavoClientSettingController<LantavoImageProClientSetting> ClientSettingController => _clientSettingController;

        /// <summary>
        ///     Gets or sets a value indicating whether the image should be kept or deleted on submission to job list.
        /// </summary>
        /// <value><c>true</c> if image should be kept while submitting the job; otherwise, <c>false</c>.</value>
        protected bool KeepImage { get; set; }

        /// <summary>
        /// Set when a job was recalled. The next scan of a single-page job first deletes the
        /// recalled files so the new scan replaces them; ResetJob clears it.
        /// </summary>
        protected bool JobIsRecalled { get; set; }

        /// <summary>
        /// Scan setting whose handlers are attached. Change it only through RegisterScanSetting so
        /// the handlers move with it.
        /// </summary>
        protected LantavoScanSetting CurrentScanSetting { get; set; }

        #endregion Properties

        #region Commands

        /// <summary>
        ///     Gets the DoScan command.
        /// </summary>
        /// <value>The DoScan command.</value>
        public RelayCommand DoScanCommand => _doScanCommand ?? (_doScanCommand = new RelayCommand(
                                                  () =>
                                                  {
                                                      // DoScan checks ScanButtonEnabled and IsActive again
                                                      // itself. Any exception is traced and not rethrown.
                                                      // CanExecute uses the same two conditions and is
                                                      // refreshed when either of them changes.
                                                      try
                                                      {
                                                          DoScan();
                                                      }
                                                      catch (Exception ex)
                                                      {
                                                          LantavoTracer.TraceException(ex);
                                                      }
                                                  }, () => IsActive && ScanButtonEnabled));

        /// <summary>
        ///     Cancels all scanning activity. Current page is lost.
        /// </summary>
        public RelayCommand CancelScanCommand => _cancelScanCommand ?? (_cancelScanCommand = new RelayCommand(
                                                     () =>
                                                     {
                                                         // CancelScan resets the scanner. CanExecute follows
                                                         // CancelButtonEnabled, which
                                                         // CalculateScanButtonEnabled keeps equal to
                                                         // ScanInProgress.
                                                         try
                                                         {
                                                             CancelScan();
                                                         }
                                                         catch (Exception ex)
                                                         {
                                                             LantavoTracer.TraceException(ex);
                                                         }
                                                     }, () => IsActive && CancelButtonEnabled));

        /// <summary>
        ///     Submits the current job and resets the job to default to create the next new job.
        /// </summary>
        public RelayCommand SubmitJobItemCommand => _submitJobItemCommand
                                                    ?? (_submitJobItemCommand =
                                                        new RelayCommand(
                                                            () =>
                                                            {
                                                                // SubmitJobAsync is not awaited: its task goes to
                                                                // WaitNot with a caller tag. This catch sees only
                                                                // exceptions thrown before the method's first await.
                                                                try
                                                                {
                                                                    SubmitJobAsync().WaitNot("LantavoScanViewModelBase.SubmitJobItemCommand");
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    LantavoTracer.TraceException(ex);
                                                                }
                                                            },
                                                            () => IsActive && CanSubmitJob()));

        /// <summary>
        ///     Removes the files.
        /// </summary>
        public RelayCommand RemoveFilesCommand => _removeFilesCommand
                                                  ?? (_removeFilesCommand =
                                                      new RelayCommand(() =>
                                                      {
                                                          // Deletes the job files behind the selected pages.
                                                          // CanExecute depends on _removeFilesEnabled, so the
                                                          // command is only available in review state with a
                                                          // non-empty selection.
                                                          try
                                                          {
                                                              RemoveSelectedJobFiles();
                                                          }
                                                          catch (Exception ex)
                                                          {
                                                              LantavoTracer.TraceException(ex);
                                                          }
                                                      }, () => IsActive && _removeFilesEnabled));

        /// <summary>
        /// Rebuilds a job from the most recently submitted rich-client job of this JobType.
        /// CanExecute is refreshed whenever the pending or finished queue changes.
        /// </summary>
        public RelayCommand RecallJobCommand => _recallJobCommand
                                                ?? (_recallJobCommand = new RelayCommand(() =>
                                                {
                                                    try
                                                    {
                                                        DoRecallJob();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        LantavoTracer.TraceException(ex);
                                                    }
                                                }, () => IsActive && RecallJobPossible()));

        /// <summary>
        ///     Gets the item selection command.
        /// </summary>
        /// <value>The item selection command.</value>
        public RelayCommand SelectAllCommand => _selectAllCommand ?? (_selectAllCommand = new RelayCommand(() =>
                                                {
                                                    // The selection commands have no CanExecute, so they
                                                    // are always executable. SelectItems falls back to
                                                    // an empty selection when there are no pages.
                                                    try
                                                    {
                                                        SelectItems(LantavoSelectionMode.All);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        LantavoTracer.TraceException(ex);
                                                    }
                                                }));

        public RelayCommand SelectNoneCommand => _selectNoneCommand ?? (_selectNoneCommand = new RelayCommand(() =>
                                                 {
                                                     try
                                                     {
                                                         SelectItems(LantavoSelectionMode.None);
                                                     }
                                                     catch (Exception ex)
                                                     {
                                                         LantavoTracer.TraceException(ex);
                                                     }
                                                 }));

        public RelayCommand SelectInvertCommand => _selectInvertCommand ?? (_selectInvertCommand = new RelayCommand(() =>
                                                   {
                                                       try
                                                       {
                                                           SelectItems(LantavoSelectionMode.Invert);
                                                       }
                                                       catch (Exception ex)
                                                       {
                                                           LantavoTracer.TraceException(ex);
                                                       }
                                                   }));

        #endregion Commands

        /// <summary>
        /// Rejects null controllers, seeds cached state from the controllers' current values and
        /// subscribes to their events. The view model reacts only to these events, so the order of
        /// setup below matters little.
        /// </summary>
        protected LantavoScanViewModelBase(
            ILantavoJobItemsController jobItemsController,
            ILantavoScanController scanController,
            ILantavoScanPreviewManager<BitmapSource> scanPreviewManager,
            ILantavoScannerController scannerController,
            ILantavoAuthenticationProvider authenticationProvider,
            ILantavoClientSettingController<LantavoImageProClientSetting> clientSettingController,
            ILantavoJobQueuesController jobQueuesController,
            ILantavoConnectionController connectionController,
            ILantavoProviders providers)
            : base(jobItemsController, providers)
        {
            if (scanController == null)
            {
                throw new ArgumentNullException(nameof(scanController));
            }

            if (scanPreviewManager == null)
            {
                throw new ArgumentNullException(nameof(scanPreviewManager));
            }

            if (scannerController == null)
            {
                throw new ArgumentNullException(nameof(scannerController));
            }

            if (jobQueuesController == null)
            {
                throw new ArgumentNullException(nameof(jobQueuesController));
            }

            if (authenticationProvider == null)
            {
                throw new ArgumentNullException(nameof(authenticationProvider));
            }

            if (connectionController == null)
            {
                throw new ArgumentNullException(nameof(connectionController));
            }

            if (clientSettingController == null)
            {
                throw new ArgumentNullException(nameof(clientSettingController));
            }

            _clientSettingController = clientSettingController;
            _clientSettingController.ClientSetting.PropertyChanged += ClientSetting_PropertyChanged;

            // Fields are written directly, so no PropertyChanged is raised during construction.
            // This_PropertyChanged is not yet attached anyway, so nothing is written back into the
            // client settings.
            _namingSchemaCounter = _clientSettingController.ClientSetting.NamingSchemaCounter;
            _showOverwriteWarning = _clientSettingController.ClientSetting.ShowOverwriteWarning;

            _scanController = scanController;
            _scanPreviewManager = scanPreviewManager;
            _scannerController = scannerController;

            _authenticationProvider = authenticationProvider;
            _authenticationProvider.PropertyChanged += AuthenticationProvider_PropertyChanged;

            _jobQueuesController = jobQueuesController;
            _connectionController = connectionController;

            _scannerConnectionStatus = ConnectionStatus.Disconnected;
            _scannerDocumentStatus = LantavoScannerDocumentStatus.Unknown;
            _scannerHardwareStatus = LantavoScannerHardwareStatus.Undefined;

            // The view model listens to its own changes: This_PropertyChanged is where derived
            // flags are recalculated after any property of this class changes.
            PropertyChanged += This_PropertyChanged;

            _scanController.PropertyChanged += ScanController_PropertyChanged;
            _scanController.ScannerInformation.PropertyChanged += ScanController_ScannerInformation_PropertyChanged;
            SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;

            _scanPreviewManager.PropertyChanged += ScanPreviewManager_PropertyChanged;

            _scannerController.PropertyChanged += ScannerController_PropertyChanged;
            _jobQueuesController.PendingJobs.CollectionChanged += PendingJobs_CollectionChanged;
            _jobQueuesController.FinishedJobs.CollectionChanged += FinishedJobs_CollectionChanged;

            _connectionController.PropertyChanged += ConnectionController_PropertyChanged;

            // The active scanner's slow-speed option and the scanner's firmware version go to
            // LantavoNewTools.UpdateAvailableProperty before Available is read on the next line;
            // the same pair of steps repeats whenever the scanner or firmware changes.
            LantavoNewTools.UpdateAvailableProperty(_scannerController.ActiveScanner?.ScannerSpeedSlow, _scanController.ScannerInformation.FirmwareVersion);

            _scanSpeedSlowAvailable = _scannerController.ActiveScanner?.ScannerSpeedSlow.Available ?? false;
            _scanSpeedSlow = _scannerController.ScanSpeed == LantavoScanSpeed.Slow;

            // Current statuses are written to the fields without notification. ScannerReadyToScan
            // and the other derived flags keep their defaults until the first status change event
            // arrives.
            _scannerConnectionStatus = _scanController.ScanServiceConnectionStatus;
            _scannerDocumentStatus = _scanController.ScannerDocumentStatus;
            _scannerHardwareStatus = _scanController.ScannerHardwareStatus;
        }

        private void ScanSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // The target path depends on name and folder, so it is recomputed. The scan
                    // button is recalculated in the same step.
                    case "FileName":
                    case "FileDestinationFolder":
                        UpdateFullFileName();
                        CalculateScanButtonEnabled();
                        break;

                    // A disk-space warning status empties FullFileName; any other status
                    // recomputes it.
                    case "ScanStatus":
                        UpdateFullFileName();
                        break;

                    // Width detection is pushed to the scan controller only while the view is
                    // active; the IsActive case pushes it later when the view becomes active.
                    case "ScanMode":
                        if (IsActive)
                        {
                            _scanController.UpdateWidthDetection(CurrentScanSetting.ScanMode);
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ClientSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Copies the shared setting into this view model. The matching cases in
                    // This_PropertyChanged write it back, and the equality guards in both setters
                    // stop the round trip.
                    case NamingSchemaCounterPropertyName:
                        NamingSchemaCounter = _clientSettingController.ClientSetting.NamingSchemaCounter;
                        break;

                    case ShowOverwriteWarningPropertyName:
                        ShowOverwriteWarning = _clientSettingController.ClientSetting.ShowOverwriteWarning;
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ConnectionController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // After a logon, an active view with no current job gets a fresh job through
                    // ResetJob.
                    case "IsLoggedOn":

                        if (_connectionController.IsLoggedOn && CurrentJobItem == null && IsActive)
                        {
                            ResetJob();
                        }

                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void ScannerController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Scan speed is stored as a bool here: Slow maps to true, any other speed to
                    // false.
                    case "ScanSpeed":

                        ScanSpeedSlow = _scannerController.ScanSpeed == LantavoScanSpeed.Slow;
                        break;

                    // A different scanner may offer slow speed differently, so availability is
                    // derived again; with no active scanner it becomes false.
                    case "ActiveScanner":

                        LantavoNewTools.UpdateAvailableProperty(_scannerController.ActiveScanner?.ScannerSpeedSlow, _scanController.ScannerInformation.FirmwareVersion);
                        ScanSpeedSlowAvailable = _scannerController.ActiveScanner?.ScannerSpeedSlow.Available ?? false;
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        [LantavoTraceEntryExit]
        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Every write to SelectedItems in this class happens under SelectedItemsLock, and
                // the snapshot is taken under it too.
                lock (SelectedItemsLock)
                {
                    // Only job pages are kept, and only those whose job item is not a placeholder.
                    // ToArray takes a snapshot, so later changes to SelectedItems do not alter it.
                    _bindableSelectedItems = SelectedItems.OfType<LantavoJobPage>()
                        .Where(x => !x.JobItem.JobType.HasFlag(LantavoJobTypes.Placeholder)).ToArray();
                }

                RaisePropertyChanged(BindableSelectedItemsPropertyName);
                // The first remaining page becomes the selected page; an empty selection gives
                // null.
                SelectedJobPage = _bindableSelectedItems.OfType<LantavoJobPage>().FirstOrDefault();

                // Runs the area-preview update and the base work for the new selection.
                DoWorkAfterSelectedItemsChanged();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void ScanController_ScannerInformation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "FirmwareVersion":
                        // Dispatcher.Invoke runs the update synchronously on the UI thread, since
                        // the firmware version may change on another thread and the properties are
                        // bound to the view.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            LantavoNewTools.UpdateAvailableProperty(_scannerController.ActiveScanner?.ScannerSpeedSlow, _scanController.ScannerInformation
                                .FirmwareVersion);
                            ScanSpeedSlowAvailable = _scannerController.ActiveScanner?.ScannerSpeedSlow.Available ?? false;
                        });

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
                // All scan controller changes are handed to
                // LantavoDispatcherHelper.RunNormalPriorityAsync and the task is passed to
                // WaitNot; the switch runs inside that delegate.
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    switch (e.PropertyName)
                    {
                        // These property name constants match the scan controller's property
                        // names, so one constant serves both the incoming event and this class's
                        // own property.
                        case ScanInProgressPropertyName:

                            ScanInProgress = _scanController.ScanInProgress;
                            break;

                        case nameof(ILantavoScanController.ScanServiceConnectionStatus):

                            ScannerConnectionStatus = _scanController.ScanServiceConnectionStatus;
                            break;

                        case ScannerDocumentStatusPropertyName:

                            ScannerDocumentStatus = _scanController.ScannerDocumentStatus;
                            break;

                        case ScannerHardwareStatusPropertyName:

                            ScannerHardwareStatus = _scanController.ScannerHardwareStatus;
                            break;

                        case ScannerStateInfoPropertyName:

                            RaisePropertyChanged(ScannerStateInfoPropertyName);
                            break;

                        // A press of the scanner's hardware button that requests a scan starts
                        // one, but only while the start button is enabled in the scanner
                        // controller. DoScan applies its own checks on top of this.
                        case "ScannerButtonStatus":

                            if (_scannerController.StartButtonEnabled &&
                                _scanController.ScannerButtonStatus == LantavoScannerButtonStatus.ScanRequest)
                            {
                                DoScan();
                            }

                            break;
                    }
                }).WaitNot("LantavoJobRelatedViewModelBase.ScanController_PropertyChanged()");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Central recalculation point for this view model's own changes. Each case calls the
        /// calculators whose inputs it changed, and the whole switch runs in a delegate passed to
        /// RunNormalPriorityAsync.
        /// </summary>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                try
                {
                    switch (e.PropertyName)
                    {
                        // Connection, hardware and document status all feed ScannerReadyToScan.
                        // The hardware and document statuses also affect whether there is room on
                        // the platform for the scan button.
                        case ScannerConnectionStatusPropertyName:

                            CalculateScannerReadyToScan();
                            CalculateScanJobInProgress();
                            CalculateScanButtonIsVisible();
                            break;

                        case ScannerDocumentStatusPropertyName:

                            // Remembers a transition to Loaded under auto start. Example: with
                            // auto start on, status Empty to Loaded sets the flag; status Loaded
                            // to Jam clears it.
                            _scannerDocumentStatusChangedToLoaded = IsAutoStartActive
                                                                    && ScannerDocumentStatus == LantavoScannerDocumentStatus.Loaded;
                            CalculateScannerReadyToScan();

                            // For a single-page job that already shows Submit, loading a new sheet
                            // submits the finished job first, provided the view is active and the
                            // job is submittable.
                            if (_scannerDocumentStatusChangedToLoaded && !JobIsMultiplePaged() && SubmitButtonIsVisible
                                && IsActive
                                && CanSubmitJob())
                            {
                                SubmitJobAsync().WaitNot("LantavoScanViewModelBase.This_PropertyChanged");
                            }

                            CalculateScanJobInProgress();
                            CalculateScanButtonIsVisible();
                            break;

                        case ScannerHardwareStatusPropertyName:

                            CalculateScannerReadyToScan();
                            CalculateScanJobInProgress();
                            CalculateScanButtonIsVisible();
                            break;

                        // CanExecute of DoScanCommand depends on ScanButtonEnabled, so it is
                        // refreshed on every change.
                        case ScanButtonEnabledPropertyName:

                            DoScanCommand.RaiseCanExecuteChanged();

                            // Auto start: a load recorded earlier starts the scan once the button
                            // state changes. DoScan itself requires ScanButtonEnabled, so only a
                            // change to enabled actually scans.
                            if (IsAutoStartActive && _scannerDocumentStatusChangedToLoaded)
                            {
                                DoScan();
                            }

                            // Cleared after any button state change, so a load triggers at most
                            // one automatic scan attempt.
                            _scannerDocumentStatusChangedToLoaded = false;
                            break;

                        case IsAutoStartActivePropertyName:
                            _scannerDocumentStatusChangedToLoaded = false;
                            break;

                        case CancelButtonEnabledPropertyName:

                            CancelScanCommand.RaiseCanExecuteChanged();
                            break;

                        // Once no scan work is pending, the previewed document size goes back to
                        // zero.
                        case ScanJobInProgressPropertyName:

                            CalculateScanButtonEnabled();

                            if (!ScanJobInProgress)
                            {
                                DocumentWidth = 0;
                                DocumentHeight = 0;
                            }

                            break;

                        // Scanning affects enablement, progress, preview and visibility, so all
                        // four calculators run.
                        case ScanInProgressPropertyName:

                            CalculateScanButtonEnabled();
                            CalculateScanJobInProgress();
                            CalculateShowPreview();
                            CalculateScanButtonIsVisible();
                            break;

                        case WaitingForSubmissionToCompletePropertyName:

                            CalculateScanJobInProgress();
                            break;

                        case ScannerReadyToScanPropertyName:

                            CalculateScanJobInProgress();
                            CalculateScanButtonEnabled();
                            break;

                        case WaitingForScanResultPropertyName:

                            CalculateScanJobInProgress();
                            break;

                        case ScanProcessFinishedPropertyName:

                            CalculateScanJobInProgress();
                            break;

                        case "WorkingFileTemplate":

                            // Update could come from outside so make sure we listen to the new one
                            if (_lastWorkingFileTemplate != null)
                            {
                                _lastWorkingFileTemplate.PropertyChanged -= WorkingFileTemplate_PropertyChanged;
                                _lastWorkingFileTemplate.ScanSetting.PropertyChanged -= WorkingFileTemplateScanSetting_PropertyChanged;
                                _lastWorkingFileTemplate.ScanSetting.ScanSize.PropertyChanged -= WorkingFileTemplateScanSize_PropertyChanged;
                                _lastWorkingFileTemplate = null;
                            }

                            if (WorkingFileTemplate != null)
                            {
                                lock (SelectedItemsLock)
                                {
                                    // The selection is reset to all pages of the new template
                                    // before handlers are attached.
                                    SelectedItems.ReplaceAllRange(WorkingFileTemplate.JobPages);
                                }

                                // Mirroring other than None or Horizontally is reset to None on
                                // every new template.
                                if (WorkingFileTemplate.ScanSetting != null && WorkingFileTemplate.ScanSetting.Mirroring != LantavoMirroring.None &&
                                    WorkingFileTemplate.ScanSetting.Mirroring != LantavoMirroring.Horizontally)
                                {
                                    WorkingFileTemplate.ScanSetting.Mirroring = LantavoMirroring.None;
                                }

                                // Handlers are attached at three levels (template, scan setting,
                                // scan size), because each level raises its own changes.
                                WorkingFileTemplate.PropertyChanged += WorkingFileTemplate_PropertyChanged;
                                WorkingFileTemplate.ScanSetting.PropertyChanged += WorkingFileTemplateScanSetting_PropertyChanged;
                                WorkingFileTemplate.ScanSetting.ScanSize.PropertyChanged += WorkingFileTemplateScanSize_PropertyChanged;
                                _lastWorkingFileTemplate = WorkingFileTemplate;
                            }
                            else
                            {
                                lock (SelectedItemsLock)
                                {
                                    SelectedItems.Clear();
                                }
                            }

                            // The current scan setting follows the template; a null template
                            // detaches the old setting and empties FullFileName.
                            RegisterScanSetting(WorkingFileTemplate?.ScanSetting);
                            CalculateScanButtonEnabled();

                            break;

                        // Becoming active with no template and a valid authentication creates a
                        // job. All command CanExecute states include IsActive, so every command is
                        // refreshed here.
                        case "IsActive":

                            if (WorkingFileTemplate == null && IsActive && AuthenticationProvider.Authentication != null)
                            {
                                ResetJob();
                            }

                            CancelScanCommand.RaiseCanExecuteChanged();
                            DoScanCommand.RaiseCanExecuteChanged();
                            SubmitJobItemCommand.RaiseCanExecuteChanged();
                            RemoveFilesCommand.RaiseCanExecuteChanged();
                            RecallJobCommand.RaiseCanExecuteChanged();
                            DoWorkAfterSelectedItemsChanged();

                            // Width detection is pushed when the view becomes active, since
                            // ScanMode changes made while inactive were not forwarded.
                            if (IsActive && CurrentScanSetting != null)
                            {
                                _scanController.UpdateWidthDetection(CurrentScanSetting.ScanMode);
                            }

                            break;

                        case PreviewScanBeforeSubmitPropertyName:

                            CalculateScanButtonEnabled();
                            CalculateScanButtonIsVisible();
                            break;

                        // Scan state and review state select items differently, so the selection
                        // is rebuilt.
                        case ScanButtonIsVisiblePropertyName:

                            UpdateSelectedItems();
                            break;

                        // Forwards the choice to the scanner controller: true gives Slow, false
                        // gives Fast.
                        case ScanSpeedSlowPropertyName:

                            _scannerController.SetScanSpeed(ScanSpeedSlow ? LantavoScanSpeed.Slow : LantavoScanSpeed.Fast);
                            break;

                        case ShowOverwriteWarningPropertyName:
                            _clientSettingController.ClientSetting.ShowOverwriteWarning = ShowOverwriteWarning;
                            break;

                        // The counter is stored in the client setting and the file name is
                        // refreshed, since the name may contain the counter.
                        case NamingSchemaCounterPropertyName:

                            _clientSettingController.ClientSetting.NamingSchemaCounter = NamingSchemaCounter;
                            UpdateFullFileName();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }).WaitNot("LantavoScanViewModelBase.Own_PropertyChanged()");
        }

        private void AuthenticationProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Same rule as the IsActive case: once authentication exists and the active
                    // view has no template, a job is created.
                    case "Authentication":

                        if (WorkingFileTemplate == null && IsActive && AuthenticationProvider.Authentication != null)
                        {
                            ResetJob();
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // The task from HandleJobIsSubmittable is not awaited; it goes to WaitNot with
                    // the handler's name.
                    case "IsSubmittable":
                        HandleJobIsSubmittable().WaitNot(nameof(JobInfo_PropertyChanged));
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // An empty file list means nothing is left to submit, so the waiting flag is
                // cleared.
                if (sender is ICollection<LantavoJobFile> && ((ICollection<LantavoJobFile>)sender).Count == 0)
                {
                    WaitingForSubmissionToComplete = false;
                }

                CalculateScanButtonEnabled();
                CalculateScanButtonIsVisible();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void AccountingSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Accounting validity is checked in the base job logic; the scan button is
                    // recalculated when it changes.
                    case nameof(LantavoAccountingSetting.Valid):
                        CalculateScanButtonEnabled();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ScanPreviewManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case ImageSourcePropertyName:

                        // ImageSource and preview visibility are updated together so ShowPreview
                        // reflects the new image.
                        LantavoDispatcherHelper.RunNormalPriorityAsync(
                                () =>
                                {
                                    ImageSource = _scanPreviewManager.ImageSource;
                                    CalculateShowPreview();
                                })
                                          .WaitNot("LantavoScanViewModelBase.ScanPreviewManager_PropertyChanged(ImageSource)");
                        break;

                    case DocumentWidthPropertyName:

                        // Sizes are rounded to two decimals before display. Example: 210.0049
                        // becomes 210 and 297.456 becomes 297.46.
                        LantavoDispatcherHelper.RunNormalPriorityAsync(
                                () => { DocumentWidth = Math.Round(_scanPreviewManager.DocumentWidth, 2); })
                                          .WaitNot("LantavoScanViewModelBase.ScanPreviewManager_PropertyChanged(DocumentWidth)");
                        break;

                    case DocumentHeightPropertyName:

                        LantavoDispatcherHelper.RunNormalPriorityAsync(
                                () => { DocumentHeight = Math.Round(_scanPreviewManager.DocumentHeight, 2); })
                                          .WaitNot("LantavoScanViewModelBase.ScanPreviewManager_PropertyChanged(DocumentHeight)");
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void WorkingFileTemplate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // The stamp id follows the template's stamp; with no stamp it becomes -1.
                    case "UnitaryStamp":
                        WorkingFileTemplate.ScanSetting.StampId = WorkingFileTemplate.UnitaryStamp?.Id ?? -1;
                        break;

                    case "UnitaryUserRotation":

                        // A rotation of None leaves the scan setting's rotation unchanged. Any
                        // other value is copied over.
                        if (WorkingFileTemplate.UnitaryUserRotation != LantavoRotation.None)
                        {
                            WorkingFileTemplate.ScanSetting.Rotation = WorkingFileTemplate.UnitaryUserRotation;

                            // The Document rotation is not passed to the scan setting: it becomes
                            // 90 degrees counter-clockwise.
                            if (WorkingFileTemplate.ScanSetting.Rotation == LantavoRotation.Document)
                            {
                                WorkingFileTemplate.ScanSetting.Rotation = LantavoRotation.Rotation90CounterClockwise;
                            }
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void WorkingFileTemplateScanSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Scan size and the automatic height and width flags all take part in the size
                    // check of CalculateScanButtonEnabled.
                    case "ScanSize":
                    case "AutomaticHeight":
                    case "AutomaticWidth":

                        CalculateScanButtonEnabled();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void WorkingFileTemplateScanSize_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Any change of the scan size may set its height or width to zero, which disables
                // scanning.
                CalculateScanButtonEnabled();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void FileFormatOutputSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "ImageDataFormat":

                        // Scan Setting needs to check when filename is usable, so update the namingschema
                        UpdateFullFileName();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        [LantavoTraceEntryExit]
        private void JobPages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                lock (SelectedItemsLock)
                {
                    // Keeps the selection consistent with the page list: removed or replaced pages
                    // leave the selection, and a reset clears it.
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Remove:
                        case NotifyCollectionChangedAction.Replace:
                            foreach (var item in e.OldItems)
                            {
                                SelectedItems.Remove(item as ILantavoJobCreationListItem);
                            }

                            break;

                        case NotifyCollectionChangedAction.Reset:
                            SelectedItems.Clear();
                            break;

                        case NotifyCollectionChangedAction.Add:
                            // For single-page jobs, newly added non-placeholder pages become the
                            // selection, so a freshly scanned page is shown at once. Multi-page
                            // jobs keep the current selection.
                            if (!JobIsMultiplePaged())
                            {
                                var jobPages = e.NewItems.OfType<LantavoJobPage>().Where(x => !x.IsPlaceholderItem).ToArray();

                                if (jobPages.Any())
                                {
                                    LantavoDispatcherHelper.RunNormalPriorityAsync(() => { BindableSelectedItems = jobPages; })
                                        .WaitNot("JobPages_CollectionChanged: Add");
                                }
                            }

                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Either queue can add or remove a job that RecallJobPossible looks for.
        /// </summary>
        private void PendingJobs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RecallJobCommand.RaiseCanExecuteChanged();
        }

        private void FinishedJobs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RecallJobCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Builds the selection from the view state. In scan state it is all pages of the working
        /// template. In review state it is the user's bindable selection, falling back to all
        /// template pages for a multi-page job with nothing selected.
        /// </summary>
        private void UpdateSelectedItems()
        {
            ILantavoJobCreationListItem[] items;

            if (ScanButtonIsVisible)
            {
                items = WorkingFileTemplate?.JobPages.ToArray();
            }
            else
            {
                items = BindableSelectedItems?.OfType<ILantavoJobCreationListItem>().ToArray();
                if ((items == null || !items.Any()) && JobIsMultiplePaged())
                    items = WorkingFileTemplate?.JobPages.ToArray();
            }

            lock (SelectedItemsLock)
            {
                // A null result becomes an empty selection, so SelectedItems is never left stale.
                SelectedItems.ReplaceAllRange(items ?? new ILantavoJobCreationListItem[0]);
            }

            // Remove is offered only in review state with a non-empty selection. Example: scan
            // button hidden and two pages selected gives true; scan button visible gives false
            // whatever is selected.
            _removeFilesEnabled = !ScanButtonIsVisible && SelectedItems.Any();
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                RemoveFilesCommand.RaiseCanExecuteChanged();
            }).WaitNot("LantavoScanViewModelBase.UpdateSelectedItems");
        }

        /// <summary>
        /// True when either queue holds a rich-client job whose type includes this view model's
        /// JobType.
        /// </summary>
        private bool RecallJobPossible() => _jobQueuesController.FinishedJobs.Any(x => x.JobCreatorType.HasFlag(LantavoClientTypes.RichClient) && x.JobType.HasFlag(JobType))
                                            || _jobQueuesController.PendingJobs.Any(x => x.JobCreatorType.HasFlag(LantavoClientTypes.RichClient) && x.JobType.HasFlag(JobType));

        private void RemoveSelectedJobFiles()
        {
            // Only pages carry files; other selected items are ignored, and an empty list makes no
            // controller call.
            List<LantavoJobFile> list = SelectedItems.OfType<LantavoJobPage>().Select(x => x.JobFile).ToList();

            if (list.Any())
            {
                JobItemsController.DeleteJobFilesFromJobItem(JobKey, list);
            }
        }

        private void DoRecallJob()
        {
            // Collects matching jobs from both queues, then picks the one with the latest
            // LastSubmittedAt. OrderBy is stable, so among equal times the pending job added later
            // wins.
            var finishedJobs = _jobQueuesController.FinishedJobs.Where(x => x.JobCreatorType.HasFlag(LantavoClientTypes.RichClient) && x.JobType.HasFlag(JobType)).ToList();
            finishedJobs.AddRange(_jobQueuesController.PendingJobs.Where(x => x.JobCreatorType.HasFlag(LantavoClientTypes.RichClient) && x.JobType.HasFlag(JobType)));
            var lastJob = finishedJobs.OrderBy(element => element.LastSubmittedAt).LastOrDefault();

            if (lastJob != null)
            {
                JobIsRecalled = true;
                // Marks the job as recalled before it is rebuilt, so the next single-page scan
                // replaces the recalled files.
                JobItemsController.ConstructNewJobItemFromExisting(JobKey, lastJob.Id, false, string.Empty, true);
            }
        }

        /// <summary>
        /// Submittable means job info exists, reports itself submittable and belongs to a job of
        /// type Print, Scan or Copy; any of these is enough.
        /// </summary>
        private bool CanSubmitJob()
        {
            return (CurrentJobInfo != null)
                   && CurrentJobInfo.IsSubmittable
                   && CurrentJobInfo.JobItem.JobType.HasAny(LantavoJobTypes.Print
                                                            | LantavoJobTypes.Scan
                                                            | LantavoJobTypes.Copy);
        }

        private void SelectItems(LantavoSelectionMode mode)
        {
            lock (SelectedItemsLock)
            {
                // With no page list, every mode acts like None.
                if (JobPages == null)
                {
                    mode = LantavoSelectionMode.None;
                }

                ILantavoJobCreationListItem[] newSelectedItems;

                switch (mode)
                {
                    case LantavoSelectionMode.None:
                        newSelectedItems = new ILantavoJobCreationListItem[0];
                        break;

                    case LantavoSelectionMode.All:
                        newSelectedItems = JobPages.ToArray();
                        break;

                    case LantavoSelectionMode.Invert:
                        // Invert keeps the pages not currently selected. Example: pages A, B, C
                        // with B selected gives A and C.
                        newSelectedItems = JobPages.Except(SelectedItems).ToArray();
                        break;

                    default:
                        LantavoTracer.TraceError("Invalid selection mode {0}", mode);
                        newSelectedItems = new ILantavoJobCreationListItem[0];
                        break;
                }

                // Setting BindableSelectedItems runs UpdateSelectedItems, which writes the new
                // selection.
                BindableSelectedItems = newSelectedItems;
            }
        }

        protected void CalculateScanButtonIsVisible()
        {
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                // The platform has no room when the hardware reports a too-thick or too-large
                // stack, or the document status reports too many or overflowing sheets.
                bool spaceOnPlatform = ScannerHardwareStatus != LantavoScannerHardwareStatus.BlockedDocumenttooThickOrTooManyDocuments && ScannerDocumentStatus !=
                                           LantavoScannerDocumentStatus.LoadedTooManySheets && ScannerDocumentStatus != LantavoScannerDocumentStatus.LoadedSheetsOverflowing;

                // Once the job has files, Scan stays visible only for multi-page jobs with room on
                // the platform. Example: a single-page job with one file, not scanning, shows
                // Submit only.
                if (CurrentJobItem != null && CurrentJobItem.JobFiles != null && CurrentJobItem.JobFiles.Any())
                {
                    ScanButtonIsVisible = !ScanInProgress && spaceOnPlatform && JobIsMultiplePaged();
                }
                else
                {
                    ScanButtonIsVisible = !ScanInProgress;
                }

                CancelButtonIsVisible = ScanInProgress;

                // Submit is shown exactly when neither Scan nor Cancel is.
                SubmitButtonIsVisible = !ScanButtonIsVisible && !CancelButtonIsVisible;
            });
        }

        private void CalculateShowPreview()
        {
            // The preview is shown only during a scan that already produced an image.
            ShowPreview = ImageSource != null && ScanInProgress;
        }

        protected override void HandleJobItemChanged()
        {
            base.HandleJobItemChanged();
            // Assigning JobPages moves the collection handler to the new item's pages and rebuilds
            // the selection.
            JobPages = CurrentJobItem?.JobPages;

            // A job that already has pages when it becomes current counts as reopened or cloned,
            // which turns off automatic submission for it.
            _jobWasReopenedOrCloned = CurrentJobItem != null ? CurrentJobItem.JobPages.Any() : false;
            CalculateScanButtonEnabled();
            CalculateScanButtonIsVisible();
        }

        protected override void HandleJobInfoChanged()
        {
            base.HandleJobInfoChanged();

            // Without job info or a job item there is nothing to preview.
            if (CurrentJobInfo == null || CurrentJobInfo.JobItem == null)
            {
                ShowPreview = false;
            }

            SubmitJobItemCommand.RaiseCanExecuteChanged();
        }

        protected override void UnregisterJobInfo(ILantavoClientJobInfoReadOnly jobInfo)
        {
            base.UnregisterJobInfo(jobInfo);

            if (jobInfo != null)
            {
                jobInfo.PropertyChanged -= JobInfo_PropertyChanged;
            }
        }

        protected override void RegisterJobInfo(ILantavoClientJobInfoReadOnly jobInfo)
        {
            base.RegisterJobInfo(jobInfo);

            if (jobInfo != null)
            {
                jobInfo.PropertyChanged += JobInfo_PropertyChanged;
            }
        }

        protected override void UnregisterJobItem(LantavoJobItem jobItem)
        {
            base.UnregisterJobItem(jobItem);

            if (jobItem != null)
            {
                jobItem.JobFiles.CollectionChanged -= JobFiles_CollectionChanged;
            }
        }

        protected override void RegisterJobItem(LantavoJobItem jobItem)
        {
            base.RegisterJobItem(jobItem);

            // Handlers are detached from the previously registered item before attaching to the
            // new one; removing a handler that is not attached has no effect.
            if (_lastJobItem != null)
            {
                _lastJobItem.JobFiles.CollectionChanged -= JobFiles_CollectionChanged;
                _lastJobItem.AccountingSetting.PropertyChanged -= AccountingSetting_PropertyChanged;
            }

            _lastJobItem = jobItem;

            if (jobItem != null)
            {
                jobItem.JobFiles.CollectionChanged += JobFiles_CollectionChanged;
                _lastJobItem.AccountingSetting.PropertyChanged += AccountingSetting_PropertyChanged;
            }
        }

        private void CalculateScannerReadyToScan()
        {
            // Ready means connected, a loaded document, and hardware that is Ok or DoorOpen;
            // DoorOpen does not block scanning.
            ScannerReadyToScan = ScannerConnectionStatus == ConnectionStatus.Connected
                                 && (ScannerHardwareStatus == LantavoScannerHardwareStatus.Ok
                                     || ScannerHardwareStatus == LantavoScannerHardwareStatus.DoorOpen)
                                 && ScannerDocumentStatus == LantavoScannerDocumentStatus.Loaded;
        }

        protected virtual void CalculateScanButtonEnabled()
        {
            // Basic conditions: no scan running, nothing waiting, scanner ready, the previous scan
            // process finished, and a current job item.
            bool isEnabled = !ScanInProgress && !WaitingForSubmissionToComplete && ScannerReadyToScan
                             && !WaitingForScanResult && ScanProcessFinished && CurrentJobItem != null;

            // With preview-before-submit on a single-page job, scanning is allowed only while the
            // job has no file, so one scan must be submitted before the next.
            if (isEnabled && PreviewScanBeforeSubmit && !JobIsMultiplePaged())
            {
                isEnabled = CurrentJobItem != null && !CurrentJobItem.JobFiles.Any();
            }

            // Fixed dimensions must be positive. Example: AutomaticHeight false with height 0
            // disables scanning even when everything else allows it; automatic dimensions are not
            // checked.
            if (WorkingFileTemplate != null)
            {
                if (WorkingFileTemplate.ScanSetting.AutomaticHeight == false)
                {
                    isEnabled = isEnabled && WorkingFileTemplate.ScanSetting.ScanSize.Height > 0;
                }

                if (WorkingFileTemplate.ScanSetting.AutomaticWidth == false)
                {
                    isEnabled = isEnabled && WorkingFileTemplate.ScanSetting.ScanSize.Width > 0;
                }
            }

            ScanButtonEnabled = isEnabled;

            // Cancel is enabled exactly while a scan runs, independent of the scan button.
            CancelButtonEnabled = ScanInProgress;
        }

        private void CalculateScanJobInProgress()
        {
            // Any of a running scan, a pending submission, a pending result or an unfinished scan
            // process counts as scan work in progress.
            ScanJobInProgress = ScanInProgress || WaitingForSubmissionToComplete || WaitingForScanResult ||
                                !ScanProcessFinished;
        }

        protected virtual void DoScan()
        {
            if (ScanButtonEnabled && IsActive)
            {
                // A recalled single-page job loses its files before the new scan, so the scan
                // replaces them rather than adding to them.
                if (JobIsRecalled && !JobIsMultiplePaged())
                {
                    JobItemsController.DeleteJobFilesFromJobItem(base.JobKey, new List<LantavoJobFile>(CurrentJobItem.JobFiles));
                    JobIsRecalled = false;
                }

                // The scan task goes to WaitNot and is not awaited, so DoScan returns before the
                // scan finishes.
                StartScan(false).WaitNot("LantavoScanViewModelBase.DoScan");
            }
        }

        protected virtual void CancelScan()
        {
            // Cancel is just a scanner reset; StartScan's result check then treats the interrupted
            // scan as not successful.
            _scanController.ResetScanner();
        }

        protected async Task<LantavoScanResult> ScanTask(bool isPreviewScan)
        {
            LantavoDocumentFormatType documentFormat = LantavoDocumentFormatType.None;
            // The job's media size group picks the document format. Groups not listed here stay
            // None.
            switch (CurrentJobItem.MediaSizeGroup)
            {
                case LantavoMediaSizeGroup.A3:
                    documentFormat = LantavoDocumentFormatType.A3;
                    break;

                case LantavoMediaSizeGroup.A4:
                    documentFormat = LantavoDocumentFormatType.A4;
                    break;

                case LantavoMediaSizeGroup.A5:
                    documentFormat = LantavoDocumentFormatType.A5;
                    break;

                case LantavoMediaSizeGroup.BusinessCard:
                    documentFormat = LantavoDocumentFormatType.BusinessCard;
                    break;

                case LantavoMediaSizeGroup.Legal:
                    documentFormat = LantavoDocumentFormatType.Legal;
                    break;

                case LantavoMediaSizeGroup.Letter:
                    documentFormat = LantavoDocumentFormatType.Letter;
                    break;

                case LantavoMediaSizeGroup.Tabloid:
                    documentFormat = LantavoDocumentFormatType.Tabloid;
                    break;

                case LantavoMediaSizeGroup.Photo:
                    documentFormat = LantavoDocumentFormatType.Photo;
                    break;
            }

            double resolutionFactor = GetResolutionFactor();

            // Starts the scan with the template's scan setting, the derived format, the current
            // scanner speed and the subclass's resolution factor.
            Task<LantavoScanResult> result =
                _scanController.StartScanAsync(
                    WorkingFileTemplate.ScanSetting,
                    isPreviewScan,
                    documentFormat,
                    _scannerController.ScanSpeed,
                    resolutionFactor);

            return await result;
        }

        protected async Task<bool> StartScan(bool isPreviewScan)
        {
            bool successfulScan = false;

            // Every precondition is checked here again. If any fails, the method returns false and
            // no state changes.
            if (!ScanInProgress
                && ScannerReadyToScan
                && CurrentJobItem != null
                && _authenticationProvider.Authentication != null)
            {
                // The scanner is reset before every scan, using the same call that CancelScan
                // uses.
                _scanController.ResetScanner();
                FixupTemplateBeforeScan(true);
                // Both flags are set before the first await, so ScanJobInProgress turns true and
                // the scan button is recalculated as disabled while the scan runs.
                WaitingForScanResult = true;
                ScanProcessFinished = false;

                // this works on the client side template, which is already available on the server. Server side updates only occur
                // when accepting the disk space warning or submitting the job
                await UpdateWorkingTemplateOnServerTask();

                LantavoScanResult scanResult = await ScanTask(isPreviewScan);

                // A result counts as discarded when the scan failed or WaitingForScanResult was
                // cleared while scanning. Any file it produced is deleted.
                if (!WaitingForScanResult || !scanResult.ScanSuccessful)
                {
                    if (!String.IsNullOrEmpty(scanResult.FullFileName))
                    {
                        LantavoNewTools.SecureOrNormalDeleteFile(scanResult.FullFileName, false);
                    }

                    HandleCanceledScan();
                }
                else if (scanResult.ScanSuccessful && !isPreviewScan && WaitingForScanResult)
                {
                    // A successful real scan is added to the job and its path is recorded for
                    // deletion at Cleanup. A successful preview scan adds nothing and returns
                    // false.
                    WaitingForSubmissionToComplete = true;
                    await DoUploadScanFileAsync(scanResult);
                    successfulScan = true;
                    KeepImage = true;
                }

                // Reset on every path that started a scan, which lets the scan button become
                // enabled again.
                WaitingForScanResult = false;
                ScanProcessFinished = true;
            }

            return successfulScan;
        }

        protected void HandleCanceledScan()
        {
        }

        protected virtual async Task HandleJobIsSubmittable()
        {
            // Automatic submission applies only to new single-page jobs without
            // preview-before-submit. Example: a first scan of such a job makes it submittable and
            // it is sent at once; a reopened job waits for the user.
            if ((CurrentJobInfo != null)
                && CurrentJobInfo.IsSubmittable
                && !PreviewScanBeforeSubmit
                && !CurrentJobInfo.WasReopened && !_jobWasReopenedOrCloned && !JobIsMultiplePaged())
            {
                await SubmitJobAsync();
            }
            else
            {
                // When nothing is submitted automatically, the waiting flag is cleared so the user
                // can submit manually.
                WaitingForSubmissionToComplete = false;
            }

            // Visibility and the submit command's state follow the new submittable state.
            CalculateScanButtonIsVisible();

            SubmitJobItemCommand.RaiseCanExecuteChanged();
        }

        protected virtual void FixupTemplateBeforeScan(bool incrementCounter)
        {
            // Before each scan the template's scan setting gets a fixed FileMailboxId.
            if (WorkingFileTemplate.ScanSetting != null)
            {
                WorkingFileTemplate.ScanSetting.FileMailboxId = 5;
            }
        }

        protected virtual void DoWorkBeforeJobSubmission()
        {
            // The selection is cleared before submitting, since the pages are about to leave the
            // view.
            BindableSelectedItems = null;
        }

        protected virtual void DoWorkAfterJobSubmission()
        {
            // After submission the job is reset so the next job starts empty.
            ResetJob();
        }

        protected bool CheckJobIsSubmittable()
        {
            // No job, an empty job or non-submittable job info blocks submission.
            if ((CurrentJobItem == null) || (CurrentJobItem.ChildrenCount == 0) || !CurrentJobInfo.IsSubmittable)
            {
                return false;
            }

            // When no file has a status other than DiskSpaceWarningScanNotAllowed, submission is
            // allowed without the folder and overwrite checks.
            if (!CurrentJobItem.JobFiles.Any(x => x.ScanSetting.ScanStatus != LantavoProcessingStatuses.DiskSpaceWarningScanNotAllowed))
            {
                return true;
            }

            // Otherwise both checks must pass. && stops after a missing folder, so the overwrite
            // check and its prompts are skipped then.
            return CheckFolderExists() && CheckOverwrite();
        }

        protected bool CheckFolderExists()
        {
            bool isOkay = true;

            // Directory.Exists is false for a missing, empty or inaccessible folder; a modal
            // warning is shown and the check fails.
            if (!Directory.Exists(WorkingFileTemplate.ScanSetting.FileDestinationFolder))
            {
                string message = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_FolderDoesNotExist_Message");
                string caption = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_Warning_Header");
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage image = MessageBoxImage.Warning;

                MessageBox.Show(message, caption, button, image);
                isOkay = false;
            }

            return isOkay;
        }

        protected virtual bool CheckScanAllowed()
        {
            return true;
        }

        #region Job Submission

        protected async Task SubmitJobAsync()
        {
            // Authentication is read once, so the token used later is the one present when
            // submission started.
            LantavoAuthenticationContainer authentication = AuthenticationProvider.Authentication;

            bool isResolved = false;

            try
            {
                // Filename expansion comes first. A FormatException shows an error with the raw
                // file name and blocks submission; other exceptions propagate.
                ExpandScanFilenames();
                isResolved = true;
            }
            catch (FormatException)
            {
                string message = string.Format(LantavoLocalization.CurrentCulture.Culture, LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_InvalidFilename_Message"), WorkingFileTemplate.ScanSetting.FileName);
                string caption = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_Error_Header");
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage image = MessageBoxImage.Error;

                MessageBox.Show(message, caption, button, image);
            }

            // A failed expansion, missing authentication or a failed submittable check all end in
            // the else branch, which only traces.
            if (isResolved && authentication != null && CheckJobIsSubmittable())
            {
                WaitingForSubmissionToComplete = true;

                DoWorkBeforeJobSubmission();

                // Title generation, the controller submit and DoWorkAfterJobSubmission run in a
                // task started with Task.Factory.StartNew. The delegate is synchronous, so
                // awaiting it waits for all three.
                await Task.Factory.StartNew(() =>
                {
                    // Only an empty title is replaced, and only by a non-null generated one, so a
                    // title the user entered is kept.
                    if (string.IsNullOrEmpty(CurrentJobItem.JobTitle))
                    {
                        string newJobTitle = GenerateNewJobTitle();
                        if (newJobTitle != null)
                            CurrentJobItem.JobTitle = newJobTitle;
                    }
                    JobItemsController.SubmitJobItem(JobKey, LantavoSubmissionMode.Forward, authentication.AuthenticationToken);
                    DoWorkAfterJobSubmission();
                });

                // Reached only when the task completed; an exception from it propagates out of the
                // await and leaves the flag set.
                WaitingForSubmissionToComplete = false;
            }
            else
            {
                LantavoTracer.TraceError("No authentication, job submission not done");
            }
        }

        #endregion Job Submission

        protected async Task DoUploadScanFileAsync(LantavoScanResult scanResult)
        {
            if (scanResult != null)
            {
                // Blank paths are skipped. Otherwise the file is added to the job and its path
                // recorded, so Cleanup can delete it.
                if (!string.IsNullOrWhiteSpace(scanResult.FullFileName))
                {
                    await JobItemsController.TriggerAddFilesToJobItemAsync(JobKey, LantavoJobTypes.None,
                        JobItemsController.CreateFileInfosFromFilePaths(new[] { scanResult.FullFileName }));
                    _tempFiles.Add(scanResult.FullFileName);
                }
            }
        }

        protected void EraseTemporaryFiles()
        {
            // Iterates over a copy because entries are removed from _tempFiles inside the loop.
            foreach (string filename in _tempFiles.ToList())
            {
                try
                {
                    File.Delete(filename);
                    _tempFiles.Remove(filename);
                }
                catch (IOException ex)
                {
                    // On an IOException the path stays in the list, so a later call tries the
                    // delete again.
                    LantavoTracer.TraceWarning("Could not delete file {0} due to IO error: {1}", filename, ex.Message);
                }
            }
        }

        protected async Task<bool> UpdateWorkingTemplateOnServerTask()
        {
            // Runs the template update on a thread-pool thread. CurrentJobInfo is read when the
            // delegate runs, not when the method is called.
            return await Task.Run(() => JobItemsController.UpdateTemplate(CurrentJobInfo.TemplateId,
                CurrentJobInfo.WorkingTemplate));
        }

        public override Collection<string> GetDirtyIssues()
        {
            // A null result from the base is replaced by a new collection, so the issue list can
            // always be extended.
            Collection<string> retVal = base.GetDirtyIssues() ?? new Collection<string>();

            // Files in the current job count as unsaved work that a reset would discard.
            if ((CurrentJobItem != null) && CurrentJobItem.JobFiles.Any())
            {
                retVal.Add(LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_ResetFiles_Message"));
            }

            return retVal;
        }

        protected override void ResetJob(bool resetToDefault = false)
        {
            base.ResetJob(resetToDefault);

            // Clears the recall flag and the waiting flag, so a new job neither deletes files on
            // its first scan nor looks busy.
            JobIsRecalled = false;
            WaitingForSubmissionToComplete = false;
        }

        /// <summary>
        ///     Method to do reset the job.
        /// </summary>
        protected override void DoResetJob()
        {
            // Ask for permission to delete files here (if any)
            bool isOkay = QueryDoReset();

            // A refusal leaves the job and its files unchanged.
            if (isOkay)
            {
                ResetJob(false);
            }
        }

        protected bool QueryDoReset()
        {
            bool isOkay = true;

            if (CurrentJobItem != null && CurrentJobItem.JobFiles.Any())
            {
                string message = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_ResetFiles_Message");
                string continueQuestion = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_ContinueQuestion_Message");
                string caption = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_Warning_Header");
                // The confirmation is asked only when the job has files; Yes is the default
                // button. With no files the reset goes ahead without a dialog.
                isOkay = MessageBox.Show(message + Environment.NewLine + continueQuestion, caption,
                             MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) ==
                         MessageBoxResult.Yes;
            }

            return isOkay;
        }

        protected override void DoWorkAfterSelectedItemsChanged()
        {
            base.DoWorkAfterSelectedItemsChanged();

            LantavoJobArea jobArea = null;
            // && binds tighter than ||: the block runs when SelectedItems is null, or when at most
            // one item is selected and the view is active.
            if (SelectedItems == null || SelectedItems.Count <= 1 && IsActive)
            {
                ILantavoJobCreationListItem item = null;

                lock (SelectedItemsLock)
                {
                    if (SelectedItems != null && SelectedItems.Count == 1)
                    {
                        // Single is safe here because the count was checked to be exactly 1 under
                        // the same lock.
                        item = SelectedItems.Single();
                    }
                }

                // In scan state, or with no single item, no area is chosen and the message carries
                // null.
                if (!ScanButtonIsVisible && item != null)
                {
                    var jobFile = item as LantavoJobFile;
                    if (jobFile != null)
                    {
                        // A file gives an area only when it has exactly one page with exactly one
                        // area; SingleOrDefault throws InvalidOperationException when there are
                        // several.
                        LantavoJobPage jobPage = jobFile.JobPages.SingleOrDefault();

                        if (jobPage != null)
                        {
                            jobArea = jobPage.JobAreas.SingleOrDefault();
                        }
                    }
                    else
                    {
                        var jobPage = item as LantavoJobPage;

                        if (jobPage != null)
                        {
                            jobArea = jobPage.JobAreas.SingleOrDefault();
                        }
                        else
                        {
                            // An item that is neither a file nor a page is tried as an area
                            // directly; anything else leaves jobArea null.
                            jobArea = item as LantavoJobArea;
                        }
                    }
                }
            }

            // The preview message is sent on every call, including with a null area.
            var areaPreviewMessageObject = LantavoAreaPreviewMessageObject.CreateFromJobArea(jobArea, true, JobType);
            Messenger.Default.Send(areaPreviewMessageObject);
        }

        /// <summary>
        /// Updates the name of the full file.
        /// </summary>
        protected void UpdateFullFileName()
        {
            // No setting, or a disk-space warning that forbids scanning, gives an empty name.
            if (CurrentScanSetting == null || CurrentScanSetting.ScanStatus == LantavoProcessingStatuses.DiskSpaceWarningScanNotAllowed)
            {
                FullFileName = string.Empty;
                return;
            }

            // A FormatException from an unusable name propagates. The event handlers that call
            // this catch and trace it, and FullFileName keeps its previous value.
            FullFileName = ExpandToFullFilename(CurrentScanSetting, NamingSchemaCounter);
        }

        /// <summary>
        /// Builds the target path as folder, then expanded name, then the format's default
        /// extension. A folder starting with a known folder's token is resolved and written back to
        /// the setting. After the counter expansion, remaining &lt;...&gt; placeholders become
        /// format specifiers for the current time. For example "&lt;yyyyMMdd&gt;" turns into
        /// "{0:yyyyMMdd}". A stray brace or an unmatched angle bracket makes string.Format throw
        /// FormatException.
        /// </summary>
        protected string ExpandToFullFilename(LantavoScanSetting scanSetting, int counter)
        {
            if (scanSetting == null)
            {
                throw new ArgumentNullException(nameof(scanSetting));
            }

            string destinationFolder = scanSetting.FileDestinationFolder;

            // Only a folder that starts with '<' is resolved; the comparison is ordinal, and case
            // does not matter for this character.
            if (destinationFolder.StartsWith("<", StringComparison.OrdinalIgnoreCase))
            {
                destinationFolder = LantavoClientFilesRenameCreatorViewModel.ReplaceKnownFolder(destinationFolder);
                scanSetting.FileDestinationFolder = destinationFolder;
            }

            // Item1 of the returned tuple is the expanded name that the rest of this method uses.
            string extendedFileName = MidaNorInfo.ExpandNamingSchema(scanSetting.FileName, counter).Item1;
            // Example: "Scan_<HHmm>" becomes "Scan_{0:HHmm}" and then formats to "Scan_" followed
            // by four digits for the current hour and minute.
            string convertedFileName = extendedFileName.Replace("<", "{0:").Replace(">", "}");

            extendedFileName = string.Format(LantavoLocalization.CurrentCulture.Culture, convertedFileName,
                DateTime.Now);

            // A dot is placed between name and extension. Example: folder F, name "Scan_1" and
            // DefaultExtension "pdf" give F\Scan_1.pdf through Path.Combine.
            return Path.Combine(destinationFolder, extendedFileName + "." + scanSetting.FileFormatOutputSetting.DefaultExtension);
        }

        protected virtual void RegisterScanSetting(LantavoScanSetting newScanSetting)
        {
            // The old setting and its output format setting lose their handlers before the
            // reference is replaced.
            if (CurrentScanSetting != null)
            {
                CurrentScanSetting.PropertyChanged -= ScanSetting_PropertyChanged;
                CurrentScanSetting.FileFormatOutputSetting.PropertyChanged -=
                    FileFormatOutputSetting_PropertyChanged;
            }

            CurrentScanSetting = newScanSetting;

            if (CurrentScanSetting != null)
            {
                CurrentScanSetting.PropertyChanged += ScanSetting_PropertyChanged;
                CurrentScanSetting.FileFormatOutputSetting.PropertyChanged += FileFormatOutputSetting_PropertyChanged;

                // Width detection is pushed only while active; the IsActive case covers the rest.
                if (IsActive)
                {
                    _scanController.UpdateWidthDetection(CurrentScanSetting.ScanMode);
                }
            }

            // FullFileName is refreshed for the new setting; with null it becomes empty.
            UpdateFullFileName();
        }

        /// <summary>
        /// Detaches the handlers attached in the constructor and on template switches, so the
        /// controllers no longer keep this view model alive through its handlers.
        /// </summary>
        public override void Cleanup()
        {
            PropertyChanged -= This_PropertyChanged;

            _scanController.PropertyChanged -= ScanController_PropertyChanged;
            _scanController.ScannerInformation.PropertyChanged -= ScanController_ScannerInformation_PropertyChanged;
            SelectedItems.CollectionChanged -= SelectedItems_CollectionChanged;

            _scanPreviewManager.PropertyChanged -= ScanPreviewManager_PropertyChanged;

            _scannerController.PropertyChanged -= ScannerController_PropertyChanged;
            _jobQueuesController.PendingJobs.CollectionChanged -= PendingJobs_CollectionChanged;
            _jobQueuesController.FinishedJobs.CollectionChanged -= FinishedJobs_CollectionChanged;

            _clientSettingController.ClientSetting.PropertyChanged -= ClientSetting_PropertyChanged;

            _authenticationProvider.PropertyChanged -= AuthenticationProvider_PropertyChanged;

            if (_lastWorkingFileTemplate != null)
            {
                _lastWorkingFileTemplate.PropertyChanged -= WorkingFileTemplate_PropertyChanged;
                _lastWorkingFileTemplate.ScanSetting.PropertyChanged -= WorkingFileTemplateScanSetting_PropertyChanged;
                _lastWorkingFileTemplate.ScanSetting.ScanSize.PropertyChanged -= WorkingFileTemplateScanSize_PropertyChanged;
                _lastWorkingFileTemplate = null;
            }

            // Deletes scan files already added to jobs; files that fail with an IOException stay
            // listed.
            EraseTemporaryFiles();

            // Passing null detaches the current scan setting's handlers and empties FullFileName.
            RegisterScanSetting(null);

            base.Cleanup();
        }

    }
}
