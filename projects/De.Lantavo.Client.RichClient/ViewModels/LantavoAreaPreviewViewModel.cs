using System;
using System.ComponentModel;
using System.Windows;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.RichClient.ViewModelsNew.Helper;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo;
using De.DorraRo.Model;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    /// <summary>
    /// Represents the base view model for the area preview view and the area preview popup.
    /// </summary>
    public abstract class LantavoAreaPreviewViewModel : LantavoAreaPreviewViewModelBase
    {
        #region private members

        /// <summary>
        /// An instance of the scanner controller.
        /// </summary>
        private readonly ILantavoScannerController _scannerController;

        /// <summary>
        /// An instance of the media Icc manager.
        /// </summary>
        private readonly ILantavoClientMediaIccManager _mediaIccManager;

        /// <summary>
        /// A container instance that contains the local setting for the preview (e.g. AOI).
        /// </summary>
        private LantavoAreaPreviewSettingsContainer _areaPreviewSettingsContainer;

        /// <summary>
        /// An instance of the color picker result command.
        /// </summary>
        private RelayCommand<Rect> _colorPickerResultCommand;

        /// <summary>
        /// The current active color picker mode.
        /// </summary>
        private LantavoColorPickerMode _colorPickerMode = LantavoColorPickerMode.NoColorPicker;

        /// <summary>
        /// The current active color picker message guid.
        /// </summary>
        private Guid _currentColorPickerRequestId = Guid.Empty;

        #endregion

        #region Public Members
        /// <summary>
        /// An instance of the color picker result command
        /// </summary>
        public RelayCommand<Rect> ColorPickerResultCommand
        {
            get
            {
                // The command is created on first access and cached. The mode and request id are
                // reset before EnableColorPicker is set to false. If they were not, the
                // EnableColorPicker handler in This_PropertyChanged would see a pending mode and
                // send a second, cancelling result with a null rectangle for the same request.
                return _colorPickerResultCommand ??
                       (
                           _colorPickerResultCommand = new RelayCommand<Rect>(
                                (x) =>
                                {
                                    try
                                    {
                                        // The Rect from the view is passed on unchanged as Left,
                                        // Top, Width and Height. The result carries the mode and
                                        // request id captured when the picker was opened.
                                        Messenger.Default.Send(
                                            new LantavoColorPickerResultMessageObject(_colorPickerMode, new LantavoRelativeRectangle(x.Left, x.Top, x.Width, x.Height), _currentColorPickerRequestId));
                                        _colorPickerMode = LantavoColorPickerMode.NoColorPicker;
                                        _currentColorPickerRequestId = Guid.Empty;
                                        EnableColorPicker = false;
                                    }
                                    catch (Exception ex)
                                    {
                                        LantavoTracer.TraceException(ex);
                                    }
                                }
                           )
                       );
            }
        }

        /// <summary>
        /// Gets/Sets an EnableColorPicker.
        /// The backing field and change event of <see cref="EnableColorPicker"/>.
        /// </summary>
        public const string EnableColorPickerPropertyName = "EnableColorPicker";
        private bool _enableColorPicker;
        public bool EnableColorPicker
        {
            get
            {
                return _enableColorPicker;
            }

            set
            {
                // The equality guard is what ends the two-way sync with the settings container. A
                // value pushed to the container comes back through
                // AreaPreviewSettingsContainer_PropertyChanged, finds the same value here and
                // raises nothing.
                if (_enableColorPicker != value)
                {
                    _enableColorPicker = value;
                    RaisePropertyChanged(EnableColorPickerPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets/Sets an ShowAoi.
        /// The backing field and change event of <see cref="ShowAoi"/>.
        /// </summary>
        public const string ShowAoiPropertyName = "ShowAoi";
        private bool _showAoi;
        public bool ShowAoi
        {
            get
            {
                return _showAoi;
            }

            set
            {
                if (_showAoi != value)
                {
                    _showAoi = value;
                    RaisePropertyChanged(ShowAoiPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets/Sets an ShowAoiIsEnabled.
        /// The backing field and change event of <see cref="ShowAoiIsEnabled"/>.
        /// </summary>
        private bool _showAoiIsEnabled;
        public bool ShowAoiIsEnabled
        {
            get
            {
                return _showAoiIsEnabled;
            }

            // The setter is private, and no name constant exists. The literal "ShowAoiIsEnabled"
            // is matched in both sync handlers and must follow any rename.
            private set
            {
                if (_showAoiIsEnabled != value)
                {
                    _showAoiIsEnabled = value;
                    RaisePropertyChanged("ShowAoiIsEnabled");
                }
            }
        }

        /// <summary>
        /// Gets/Sets an AoiOffsetX.
        /// The backing field and change event of <see cref="AoiOffsetX"/>.
        /// </summary>
        public const string AoiOffsetXPropertyName = "AoiOffsetX";
        private double _aoiOffsetX;
        public double AoiOffsetX
        {
            get
            {
                return _aoiOffsetX;
            }

            set
            {
                if (_aoiOffsetX != value)
                {
                    _aoiOffsetX = value;
                    RaisePropertyChanged(AoiOffsetXPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets/Sets an AoiOffsetY.
        /// The backing field and change event of <see cref="AoiOffsetY"/>.
        /// </summary>
        public const string AoiOffsetYPropertyName = "AoiOffsetY";
        private double _aoiOffsetY;
        public double AoiOffsetY
        {
            get
            {
                return _aoiOffsetY;
            }

            set
            {
                if (_aoiOffsetY != value)
                {
                    _aoiOffsetY = value;
                    RaisePropertyChanged(AoiOffsetYPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets/Sets an AoiHeight.
        /// The backing field and change event of <see cref="AoiHeight"/>.
        /// </summary>
        public const string AoiHeightPropertyName = "AoiHeight";
        /// <summary>
        /// Width and height start at 1.0 here, while the container starts at 0. The container
        /// receives all four AOI values at once when ShowAoi changes.
        /// </summary>
        private double _aoiHeight = 1.0;
        public double AoiHeight
        {
            get
            {
                return _aoiHeight;
            }

            set
            {
                if (_aoiHeight != value)
                {
                    _aoiHeight = value;
                    RaisePropertyChanged(AoiHeightPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets/Sets an AoiWidth.
        /// The backing field and change event of <see cref="AoiWidth"/>.
        /// </summary>
        public const string AoiWidthPropertyName = "AoiWidth";
        private double _aoiWidth = 1.0;
        public double AoiWidth
        {
            get
            {
                return _aoiWidth;
            }

            set
            {
                if (_aoiWidth != value)
                {
                    _aoiWidth = value;
                    RaisePropertyChanged(AoiWidthPropertyName);
                }
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoAreaPreviewViewModel"/> class.
        /// </summary>
        /// <param name="clientSettingController">
        /// The client setting controller.
        /// </param>
        /// <param name="scannerController">
        /// The scanner controller.
        /// </param>
        /// <param name="mediaIccManager">
        /// The media Icc manager.
        /// </param>
        /// <param name="targetController">
        /// The target controller.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// Is thrown if the scannerController is null
        /// -or-
        /// Is thrown if the mediaIccManager is null
        /// </exception>
        protected LantavoAreaPreviewViewModel(
            ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController,
            ILantavoScannerController scannerController, 
            ILantavoClientMediaIccManager mediaIccManager, 
            ILantavoTargetController targetController)
            : base(clientSettingController, targetController)
        {
            // The base constructor takes the client setting and target controllers; only the two
            // used here are checked.
            _scannerController = scannerController ?? throw new ArgumentNullException("scannerController");
            _mediaIccManager = mediaIccManager ?? throw new ArgumentNullException("mediaIccManager");

            // Every subscription and Messenger registration made here is removed again in Cleanup.
            _scannerController.PropertyChanged += ScannerController_PropertyChanged;

            // Each instance owns its own container. It is handed out by reference on request, so
            // whoever receives it can change these AOI values from outside.
            _areaPreviewSettingsContainer = new LantavoAreaPreviewSettingsContainer();
            _areaPreviewSettingsContainer.PropertyChanged += AreaPreviewSettingsContainer_PropertyChanged;

            Messenger.Default.Register<LantavoColorPickerRequestMessageObject>(this, HandleColorPickerRequest);
            Messenger.Default.Register<LantavoRequestAreaPreviewSettingsContainerMessageObject>(this, HandleAreaPreviewSettingsContainerRequest);

            // Own property changes are mirrored into the container and drive the color picker
            // cancel path.
            PropertyChanged += This_PropertyChanged;
        }

        /// <summary>
        /// Handles the PropertyChanged event of the <see cref="LantavoAreaPreviewSettingsContainer"/> object.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void AreaPreviewSettingsContainer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // The view model constants are used as container property names. This works
                    // only while both classes spell the names identically.
                    case ShowAoiPropertyName:
                        ShowAoi = _areaPreviewSettingsContainer.ShowAoi;
                        break;
                    case "ShowAoiIsEnabled":
                        ShowAoiIsEnabled = _areaPreviewSettingsContainer.ShowAoiIsEnabled;
                        break;
                    case AoiHeightPropertyName:
                        AoiHeight = _areaPreviewSettingsContainer.AoiHeight;
                        break;
                    case AoiOffsetXPropertyName:
                        AoiOffsetX = _areaPreviewSettingsContainer.AoiOffsetX;
                        break;
                    case AoiOffsetYPropertyName:
                        AoiOffsetY = _areaPreviewSettingsContainer.AoiOffsetY;
                        break;
                    case AoiWidthPropertyName:
                        AoiWidth = _areaPreviewSettingsContainer.AoiWidth;
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the <see cref="ILantavoScannerController"/> object.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void ScannerController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // The scanner ICC is read from the active scanner, so a scanner switch
                    // re-reads every setting object.
                    case "ActiveScanner":
                        UpdateSettingObjects();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the <see cref="LantavoAreaPreviewViewModel"/> object.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Changing the job area turns the picker off. Through the EnableColorPicker
                    // case below, this also answers any pending request with a null rectangle.
                    case nameof(SelectedJobArea):
                        ShowAoiIsEnabled = SelectedJobArea != null;
                        EnableColorPicker = false;
                        break;
                    // Toggling ShowAoi pushes the whole rectangle, not just the flag. The
                    // container then holds a consistent set even though width and height start out
                    // differently there.
                    case ShowAoiPropertyName:
                        _areaPreviewSettingsContainer.ShowAoi = ShowAoi;
                        _areaPreviewSettingsContainer.AoiHeight = AoiHeight;
                        _areaPreviewSettingsContainer.AoiOffsetX = AoiOffsetX;
                        _areaPreviewSettingsContainer.AoiOffsetY = AoiOffsetY;
                        _areaPreviewSettingsContainer.AoiWidth = AoiWidth;
                        break;
                    case "ShowAoiIsEnabled":
                        _areaPreviewSettingsContainer.ShowAoiIsEnabled = ShowAoiIsEnabled;
                        break;
                    case AoiHeightPropertyName:
                        _areaPreviewSettingsContainer.AoiHeight = AoiHeight;
                        break;
                    case AoiOffsetXPropertyName:
                        _areaPreviewSettingsContainer.AoiOffsetX = AoiOffsetX;
                        break;
                    case AoiOffsetYPropertyName:
                        _areaPreviewSettingsContainer.AoiOffsetY = AoiOffsetY;
                        break;
                    case AoiWidthPropertyName:
                        _areaPreviewSettingsContainer.AoiWidth = AoiWidth;
                        break;
                    case EnableColorPickerPropertyName:
                        // When the picker is switched off with a request still open, the requester
                        // still receives a result for its request id. The null rectangle marks
                        // that no area was picked.
                        if (!EnableColorPicker && _colorPickerMode != LantavoColorPickerMode.NoColorPicker)
                        {
                            Messenger.Default.Send(new LantavoColorPickerResultMessageObject(_colorPickerMode, null, _currentColorPickerRequestId));
                            _colorPickerMode = LantavoColorPickerMode.NoColorPicker;
                            _currentColorPickerRequestId = Guid.Empty;
                        }
                        break;

                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Handels the PropertyChanged event of the ScanSetting object
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event
        /// </param>
        /// <param name="e">
        /// The additional event arguments
        /// </param>
        private async void ScanSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The method is async void, so every exception has to be caught here; none can reach a
            // caller.
            try
            {
                switch (e.PropertyName)
                {
                    case "StampId":
                    case nameof(LantavoScanSetting.ScanQuality):
                    case nameof(LantavoScanSetting.Rotation):
                        // Only stamp, scan quality and rotation changes trigger a re-read, and it
                        // goes through SendWithDelay rather than running immediately.
                        await SendWithDelay(UpdateSettingObjects, DELAY_AFTER_UNITARY_PROPERTY_CHANGED);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Handles the color picker request.
        /// </summary>
        /// <param name="messageObject">
        /// The message object.
        /// </param>
        private void HandleColorPickerRequest(LantavoColorPickerRequestMessageObject messageObject)
        {
            try
            {
                // None and NoColorPicker are separate values. A request with None is dropped
                // without touching the current state.
                if (messageObject == null || messageObject.Mode == LantavoColorPickerMode.None)
                {
                    return;
                }

                // Requesting the mode that is already active toggles the picker off. No result is
                // sent then, because the mode is already NoColorPicker when EnableColorPicker
                // turns false.
                if (_colorPickerMode == messageObject.Mode)
                {
                    _colorPickerMode = LantavoColorPickerMode.NoColorPicker;
                }
                else
                {
                    _colorPickerMode = messageObject.Mode;
                }

                // The id is replaced even when the mode changes from one picker to another. The
                // earlier request then gets no result, since EnableColorPicker stays true and
                // raises no change.
                _currentColorPickerRequestId = messageObject.RequestId;
                EnableColorPicker = (_colorPickerMode != LantavoColorPickerMode.NoColorPicker);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
            }
        }

        /// <summary>
        /// Handles the area preview settings container request.
        /// </summary>
        /// <param name="messageObject">
        /// The message object.
        /// </param>
        private void HandleAreaPreviewSettingsContainerRequest(LantavoRequestAreaPreviewSettingsContainerMessageObject messageObject)
        {
            try
            {
                if (messageObject == null)
                {
                    LantavoTracer.TraceWarning("Can't handle the LantavoRequestAreaPreviewSettingsContainerMessageObject, because the message is null");
                    return;
                }

                // The request is answered only if its job type shares a flag with this view
                // model's JobType. The reply carries this JobType so receivers can tell which view
                // model answered.
                if (messageObject.JobType.HasAny(JobType))
                {
                    Messenger.Default.Send(new LantavoAreaPreviewSettingsContainerMessageObject(_areaPreviewSettingsContainer, JobType));
                }
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
            }
        }
        

        /// <summary>
        /// Registers all events related to the specified job area.
        /// </summary>
        /// <param name="jobArea">
        /// The job area.
        /// </param>
        protected override void RegisterSelectedJobArea(LantavoJobArea jobArea)
        {
            base.RegisterSelectedJobArea(jobArea);

            // The chain tolerates a missing page, file or scan setting. Unregister must resolve
            // the same ScanSetting instance, or the handler stays attached.
            LantavoScanSetting scanSetting = jobArea?.JobPage?.JobFile?.ScanSetting;
            if (scanSetting != null)
            {
                scanSetting.PropertyChanged += ScanSetting_PropertyChanged;
            }
        }

        /// <summary>
        /// Unregisters all events related to the specified job area.
        /// </summary>
        /// <param name="jobArea">
        /// The job area.
        /// </param>
        protected override void UnregisterSelectedJobArea(LantavoJobArea jobArea)
        {
            base.UnregisterSelectedJobArea(jobArea);

            LantavoScanSetting scanSetting = jobArea?.JobPage?.JobFile?.ScanSetting;
            if (scanSetting != null)
            {
                scanSetting.PropertyChanged -= ScanSetting_PropertyChanged;
            }
        }

        /// <summary>
        /// Requeries the setting objects from the currently selected job area
        /// </summary>
        public override void UpdateSettingObjects()
        {
            base.UpdateSettingObjects();

            // With no selected job area, nothing beyond the base update changes.
            if (SelectedJobArea != null)
            {
                LantavoJobTypes jobType = SelectedJobArea.JobPage?.JobFile?.JobItem?.JobType ?? LantavoJobTypes.None;
                // A job area without a job type is only traced. It then falls into the else branch
                // below and loses scan quality and scanner ICC.
                if (jobType == LantavoJobTypes.None)
                {
                    LantavoTracer.TraceWarning("JobType could not be determined");
                }

                LantavoScanSetting currentScanSetting = SelectedJobArea?.JobPage?.JobFile?.ScanSetting;
                // The blocks run in order and later ones override earlier ones. Copy matches both
                // the scan and the print branches.
                if (jobType.HasAny(LantavoJobTypes.Scan | LantavoJobTypes.Copy | LantavoJobTypes.Email))
                {
                    // Stamp should only be used with Scan and Copy Job types not with Email Jobs
                    if (jobType.HasAny(LantavoJobTypes.Scan | LantavoJobTypes.Copy))
                    {
                        CurrentStampSetting = currentScanSetting?.Stamp?.Setting;
                    }
                    CurrentScanQualitySetting = currentScanSetting?.ScanQuality;
                    CurrentHpglSetting = null;
                    CurrentPsSetting = null;
                }
                else
                {
                    CurrentScanQualitySetting = null;
                    CurrentScannerIcc = null;
                }

                if (jobType.HasAny(LantavoJobTypes.Scan | LantavoJobTypes.Copy))
                {
                    CurrentPrintQualitySetting = null;
                    if (currentScanSetting != null)
                    {
                        CurrentRotation = currentScanSetting.Rotation;
                    }
                    CurrentScannerIcc = _scannerController.ActiveScanner?.IccFile;
                }

                // BMessage is checked last, so it clears every setting even when Scan or Copy
                // flags are also set.
                if (jobType.HasFlag(LantavoJobTypes.BMessage))
                {
                    CurrentScanQualitySetting = null;
                    CurrentScannerIcc = null;
                    CurrentPrintQualitySetting = null;
                    CurrentStampSetting = null;
                    CurrentHpglSetting = null;
                    CurrentPsSetting = null;
                }

                var target = SelectedJobArea?.JobPage?.JobFile?.UnitaryTarget;
                var unitaryPrintModeSubset = SelectedJobArea?.JobPage?.JobFile?.UnitaryPrintModeSubset;
                var unitaryMediaInfoSubset = SelectedJobArea?.JobPage?.JobFile?.UnitaryMediaInfoSubset;
                // A printer ICC is looked up only for Print or Copy jobs, and only when target,
                // media and print mode subsets are all present. In every other case it is cleared.
                if (target != null && 
                    unitaryPrintModeSubset != null && 
                    unitaryMediaInfoSubset != null &&
                    jobType.HasAny(LantavoJobTypes.Print | LantavoJobTypes.Copy))
                {
                    CurrentPrinterIcc = _mediaIccManager.GetIccProfile(target.Id, unitaryMediaInfoSubset.Identifier, unitaryPrintModeSubset.Identifier);
                }
                else
                {
                    CurrentPrinterIcc = null;
                }
            }
        }

        /// <summary>
        /// See <see cref="ViewModelBase.Cleanup"/> for more info
        /// </summary>
        public override void Cleanup()
        {
            // Unregistering must mirror the constructor. The Messenger and the scanner controller
            // would otherwise keep calling into this instance.
            Messenger.Default.Unregister<LantavoColorPickerRequestMessageObject>(this, HandleColorPickerRequest);
            Messenger.Default.Unregister<LantavoRequestAreaPreviewSettingsContainerMessageObject>(this, HandleAreaPreviewSettingsContainerRequest);

            if (_scannerController != null)
            {
                _scannerController.PropertyChanged -= ScannerController_PropertyChanged;
            }

            if (_areaPreviewSettingsContainer != null)
            {
                _areaPreviewSettingsContainer.PropertyChanged -= AreaPreviewSettingsContainer_PropertyChanged;
            }

            PropertyChanged -= This_PropertyChanged;
            
            base.Cleanup();
        }
    }
}
