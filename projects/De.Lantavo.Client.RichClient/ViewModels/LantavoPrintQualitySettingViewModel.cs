/*
 * Binds the print-quality setting shared by the current selection to five child editors and copies
 * values both ways between them. The editors are color management (ICC) and the Lab, RGB, gray and
 * black filter chains. When the selection's unitary setting raises a change, the value flows into
 * the matching child view model. When a child raises a change, a newly built ICC setting or filter
 * chain flows back. A per-section flag records which direction is in progress, so the echo event
 * coming back the other way is ignored. Color picker requests are queued on the filter chain
 * manager, and two commands apply or save the current preset.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using De.DorraRo;
using De.DalnoVel;
using De.DorraRo.Model;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using Ninject;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using GalaSoft.MvvmLight.Messaging;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    /// <summary>
    /// The view model representing an <see cref="LantavoPrintQualitySetting"/>.
    /// </summary>
    [LantavoFeaturePart("Activated")]
    public class LantavoPrintQualitySettingViewModel : LantavoPrintQualitySettingViewModelBase
    {
        /// <summary>
        /// Direction states for the per-section guard flags. Idle means no copy is running.
        /// ToViewModel means setting data is being written into a child view model. FromViewModel
        /// means child view model data is being written into the setting. A copy in one direction
        /// suppresses any copy in the other direction until the outermost call resets the flag.
        /// </summary>
        private const int InterlockedIdle = 0;
        private const int InterlockedToViewModel = 1;
        private const int InterlockedFromViewModel = 2;

        /// <summary>
        /// Queues the color picker histogram calculations. It is checked for null in the
        /// constructor and only read afterwards.
        /// </summary>
        private ILantavoFilterChainManager _filterChainManager;
        /// <summary>
        /// Answers whether the preset features are active. Its FeaturesChanged event re-evaluates
        /// SaveCurrentColorSettingsCommand.
        /// </summary>
        private readonly ILantavoFeatureManager _featureManager;

        /// <summary>
        /// There is one guard flag per section, so a copy running for the ICC section does not
        /// block a copy for a filter chain. Each flag starts Idle and is only changed through
        /// Interlocked calls in the copy helpers.
        /// </summary>
        private int _interlockedIcc = InterlockedIdle;
        private int _interlockedLab = InterlockedIdle;
        private int _interlockedRgb = InterlockedIdle;
        private int _interlockedGray = InterlockedIdle;
        private int _interlockedBlack = InterlockedIdle;

        #region Constructors

        /// <summary>
        /// Constructs a new instance of the LantavoPrintQualitySettingViewModel.
        /// </summary>
        /// <param name="colorProfileProvider">The source of all known color profiles</param>
        /// <param name="providers">Provides acces to all provider of the application.</param>
        /// <param name="filterChainManager">Performs the color picker calculations.</param>
        /// <param name="featureManager">Provides the state of the features.</param>
        /// <exception cref="ArgumentNullException">providers is null</exception>
        [Inject]
        public LantavoPrintQualitySettingViewModel(
            ILantavoColorProfileProvider colorProfileProvider,
            ILantavoProviders providers,
            ILantavoFilterChainManager filterChainManager,
            ILantavoFeatureManager featureManager)
            : base(providers)

        {
            // The base constructor receives providers before these checks run, so a null providers
            // argument is handled there, not here.
            if (null == colorProfileProvider)
            {
                throw new ArgumentNullException(nameof(colorProfileProvider));
            }

            if (null == filterChainManager)
            {
                throw new ArgumentNullException(nameof(filterChainManager)); 
            }

            // Subscribing right after the null check means every later FeaturesChanged can refresh
            // the save command's CanExecute. Cleanup removes this handler.
            _featureManager = featureManager ?? throw new ArgumentNullException(nameof(featureManager));
            _featureManager.FeaturesChanged += FeatureManager_FeaturesChanged;

            // The five child view models are created before any handler is attached, so the
            // subscriptions below always target these instances. The properties are get-only, so
            // the instances never change.
            this.ColorManagementPresetAdministrationViewModel 
                = new LantavoColorManagementPresetAdministrationViewModel(colorProfileProvider);
            this.FilterLabPresetAdministrationViewModel 
                = new LantavoFilterLabPresetAdministrationViewModel();
            this.FilterRgbPresetAdministrationViewModel 
                = new LantavoFilterRgbPresetAdministrationViewModel();
            this.FilterGrayPresetAdministrationViewModel 
                = new LantavoFilterGrayPresetAdministrationViewModel();
            this.FilterBlackPresetAdministrationViewModel 
                = new LantavoFilterBlackPresetAdministrationViewModel();


            _filterChainManager = filterChainManager;

            // The PropertyChanged handlers on the child view models copy data from the view model
            // to the setting. The ColorPickerRequested handlers exist only for the Lab, RGB and
            // gray editors; the black editor has no picker subscription.
            this.ColorManagementPresetAdministrationViewModel.PropertyChanged 
                += ColorManagementPresetAdministrationViewModel_PropertyChanged;
            this.FilterLabPresetAdministrationViewModel.PropertyChanged 
                += FilterLabPresetAdministrationViewModel_PropertyChanged;
            this.FilterLabPresetAdministrationViewModel.ColorPickerRequested
                += FilterLabPresetAdministrationViewModel_ColorPickerRequested;
            this.FilterRgbPresetAdministrationViewModel.PropertyChanged 
                += FilterRgbPresetAdministrationViewModel_PropertyChanged;
            this.FilterRgbPresetAdministrationViewModel.ColorPickerRequested
                += FilterRgbPresetAdministrationViewModel_ColorPickerRequested;
            this.FilterGrayPresetAdministrationViewModel.PropertyChanged 
                += FilterGrayPresetAdministrationViewModel_PropertyChanged;
            this.FilterGrayPresetAdministrationViewModel.ColorPickerRequested
                += FilterGrayPresetAdministrationViewModel_ColorPickerRequested;
            this.FilterBlackPresetAdministrationViewModel.PropertyChanged 
                += FilterBlackPresetAdministrationViewModel_PropertyChanged;
            // These subscriptions come before the last assignment on purpose. If that assignment
            // changes the color space, Own_PropertyChanged already sees the change and writes it
            // back to the unitary setting.
            this.PropertyChanged += Own_PropertyChanged;
            this.SelectedItemsHolder.PropertyChanged += SelectedItemsHolder_PropertyChanged;
            // Changes on the unitary setting and its ICC part copy data from the setting into the
            // child view models. Cleanup detaches these two handlers.
            this.SelectedItemsHolder.UnitaryPrintQualitySetting.PropertyChanged += UnitaryPrintQualitySetting_PropertyChanged;
            this.SelectedItemsHolder.UnitaryPrintQualitySetting.UnitaryIccSetting.PropertyChanged += UnitaryPrintQualitySettingUnitaryIccSetting_PropertyChanged;
            // Seeds the color space from the current selection. The setter only raises a change
            // when the value differs from the field's default.
            this.ColorManagementColorSpace = this.SelectedItemsHolder.UnitaryPrintQualitySetting.ColorManagementColorSpace;
        }



        #endregion // Constructors


        #region Local Properties And Methods

        /// <summary>
        /// Extract the <see cref="LantavoPrintQualityPreset"/> from the currently selected item. Returns null if none is found.
        /// </summary>
        /// <returns>The current <see cref="LantavoPrintQualityPreset"/>.</returns>
        private LantavoPrintQualityPreset ExtractCurrentPrintQualityPreset()
        {
            // Only the first selected item is used, and only when it is a job page. Any other item
            // type yields null through the as cast.
            var jobPage = this.SelectedItemsHolder.SelectedItems.FirstOrDefault() as LantavoJobPage;

            if (null != jobPage)
            {
                // The preset is taken from the page's first job area. A page without areas returns
                // null, and in that case SaveCurrentColorSettingsCommand sends nothing.
                var jobArea = jobPage.JobAreas.FirstOrDefault();

                if (null != jobArea)
                {
                    return LantavoPrintQualityPreset.ExtractPrintQualityPreset(jobArea);
                }
            }

            return null;
        }

        /// <summary>
        /// Extracts the PrintQualityPreset from the current <see cref="SelectedItemsHolder"/> and applies it to all jobs.
        /// </summary>
        private void ExtractAndApplyCurrentColorSettingsToAll()
        {
            // Reads the preset from the job area related to the first selected item and applies it
            // to every file of that item's job. Each failure is traced at info level and leaves
            // the job unchanged.
            LantavoPrintQualityPreset extractedPrintQualityPreset = null;
            var currentItem = this.SelectedItemsHolder.SelectedItems?.FirstOrDefault();

            if (currentItem != null)
            {
                var job = currentItem.GetAncestor<LantavoJobItem>(true);

                // Only the two listed job types are accepted. Any other type is treated like a
                // missing job and only traced.
                if (null != job && (job.JobType == LantavoJobTypes.JLRP134 || job.JobType == LantavoJobTypes.R2C))
                {
                    // The area is searched upward first, which works when a page or area is
                    // selected. It then falls back to the first area below the item, which works
                    // when a job or file is selected.
                    var currentJobArea = currentItem.GetAncestor<LantavoJobArea>(true)
                                         ?? currentItem.GetFirstDescendant<LantavoJobArea>(true);

                    if (null != currentJobArea)
                    {
                        extractedPrintQualityPreset = LantavoPrintQualityPreset.ExtractPrintQualityPreset(currentJobArea);

                        // The same extracted preset instance is passed to every job file. Whether
                        // each file copies it depends on ApplyPrintQualityPreset.
                        foreach (var jobFile in job.JobFiles)
                        {
                            jobFile.ApplyPrintQualityPreset(extractedPrintQualityPreset);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Couldn't extract the print quality preset, because the job area is missing.");
                    }
                }
                else
                {
                    LantavoTracer.TraceInfo("Couldn't apply print quality settings, because the related job item couldn't be found or the job is not a print job.");
                }
            }
            else
            {
                LantavoTracer.TraceInfo("Couldn't apply print quality settings, because the list of selected items is empty.");
            }
        }

        #region Color Management

        /// <summary>
        /// Copies the unitary ICC setting into the color management view model unless a copy from
        /// the view model is already running. Example: the flag is 0, so CompareExchange sets it to
        /// 1 and returns 0, and the copy runs. The view model's PropertyChanged then reaches
        /// CopyDataFromViewModelToIccSetting, whose CompareExchange finds 1 and skips that copy. In
        /// the finally block, the previous state 0 resets the flag to 0.
        /// </summary>
        private void CopyDataFromIccSettingToViewModel()
        {
            var previousState = Interlocked.CompareExchange(ref _interlockedIcc, InterlockedToViewModel, LantavoPrintQualitySettingViewModel.InterlockedIdle);

            // The field is checked instead of the return value. A nested call in the same
            // direction therefore also proceeds, because the flag is already 1. That nested call
            // does not reset the flag, because its previous state was not Idle.
            if (InterlockedToViewModel == _interlockedIcc)
            {
                try
                {
                    var unitaryIccSetting = this.SelectedItemsHolder.UnitaryPrintQualitySetting.UnitaryIccSetting;
                    // Nullable flags from the unitary setting fall back to fixed defaults.
                    // Embedded profile use, X3 profile and fast color fall back to false.
                    // Disabling color management for device CMYK and overprint fall back to true.
                    // For example, a null EnableOverprint becomes true in the copy.
                    var lantavoIccSetting = new LantavoIccSetting
                                        {
                                            RenderingIntent = unitaryIccSetting.RenderingIntent,
                                            RgbUseEmbeddedProfile = unitaryIccSetting.RgbUseEmbeddedProfile ?? false,
                                            RgbInputProfileId = unitaryIccSetting.RgbInputProfileId,
                                            CmykUseEmbeddedProfile = unitaryIccSetting.CmykUseEmbeddedProfile ?? false,
                                            CmykInputProfileId = unitaryIccSetting.CmykInputProfileId,
                                            UseX3Profile = unitaryIccSetting.UseX3Profile ?? false,
                                            UseFastColor = unitaryIccSetting.UseFastColor ?? false,
                                            DisableColorManagementForDeviceCmyk = unitaryIccSetting.DisableColorManagementForDeviceCmyk ?? true,
                                            EnableOverprint = unitaryIccSetting.EnableOverprint ?? true
                };

                    this.ColorManagementPresetAdministrationViewModel.CopyDataFromItemToViewModel(lantavoIccSetting);
                }
                finally
                {
                    // Only the call that found the flag Idle resets it. Nested calls in the same
                    // direction leave the outer call's state in place until the outer call
                    // finishes.
                    if (LantavoPrintQualitySettingViewModel.InterlockedIdle == previousState)
                    {
                        Interlocked.Exchange(ref _interlockedIcc, LantavoPrintQualitySettingViewModel.InterlockedIdle);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new ICC setting from the color management view model and pushes it into the
        /// unitary setting. The flag is set to FromViewModel, so the change event that Update may
        /// raise is ignored by CopyDataFromIccSettingToViewModel.
        /// </summary>
        private void CopyDataFromViewModelToIccSetting()
        {
            var previousState = Interlocked.CompareExchange(ref _interlockedIcc, InterlockedFromViewModel, LantavoPrintQualitySettingViewModel.InterlockedIdle);

            if (InterlockedFromViewModel == _interlockedIcc)
            {
                try
                {
                    // A fresh setting is filled on each call, so values the view model does not
                    // write keep LantavoIccSetting's own defaults.
                    var toBeChanged = new LantavoIccSetting();

                    this.ColorManagementPresetAdministrationViewModel.CopyDataFromViewModelToItem(toBeChanged);
                    this.SelectedItemsHolder.UnitaryPrintQualitySetting.UnitaryIccSetting.Update(toBeChanged);
                }
                finally
                {
                    if (LantavoPrintQualitySettingViewModel.InterlockedIdle == previousState)
                    {
                        Interlocked.Exchange(ref _interlockedIcc, LantavoPrintQualitySettingViewModel.InterlockedIdle);
                    }
                }
            }
        }

        #endregion //Color Mangement

        /// <summary>
        /// Generic form of the setting-to-view-model copy for filter chains. The guard flag is
        /// passed by ref so that each chain's own field is updated. A null chain returns before the
        /// flag is touched, so a missing chain never blocks later copies.
        /// </summary>
        private static void CopyDataFromSettingToViewModel<TFilterChain>(ref int interlocked, Action<TFilterChain> copyDataFromItemToViewModel, TFilterChain filterChain)
            where TFilterChain : LantavoFilterChain
        {
            if (null == filterChain)
            {
                return;
            }

            // Same guard as the ICC copy. The flag moves from Idle to ToViewModel. An opposite
            // copy already in progress leaves the flag at FromViewModel, and this copy is skipped.
            var previousState = Interlocked.CompareExchange(ref interlocked, InterlockedToViewModel, InterlockedIdle);

            if (InterlockedToViewModel == interlocked)
            {
                try
                {
                    copyDataFromItemToViewModel(filterChain);
                }
                finally
                {
                    if (InterlockedIdle == previousState)
                    {
                        Interlocked.Exchange(ref interlocked, InterlockedIdle);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new chain of the given type, lets the view model fill it, then hands it to
        /// setFilterChain. Every edit therefore assigns a new chain object rather than changing the
        /// current one. The flag stays FromViewModel during the assignment, so the setting's change
        /// event does not copy the chain straight back.
        /// </summary>
        private static void CopyDataFromViewModelToSetting<TFilterChain>(ref int interlocked, Action<TFilterChain> copyDataFromViewModelToItem, Action<TFilterChain> setFilterChain) where TFilterChain : LantavoFilterChain, new()
        {
            var previousState = Interlocked.CompareExchange(ref interlocked, InterlockedFromViewModel, InterlockedIdle);

            if (InterlockedFromViewModel == interlocked)
            {
                try
                {
                    // CreateFilters is called on the new instance before the view model writes
                    // into it. The callers in this class pass LantavoFilterChain as the type
                    // argument.
                    var filterChain = new TFilterChain().CreateFilters();

                    copyDataFromViewModelToItem(filterChain);
                    setFilterChain(filterChain);
                }
                finally
                {
                    // The reset follows the same ownership rule as the other copy helpers. Only
                    // the outermost call clears the flag.
                    if (InterlockedIdle == previousState)
                    {
                        Interlocked.Exchange(ref interlocked, InterlockedIdle);
                    }
                }
            }
        }
        #endregion // Local Properties And Methods

        #region Event handler

        /// <summary>
        /// Depending on feature changes the executability of <see cref="SaveCurrentColorSettingsCommand"/> gets updated.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event arguments</param>
        private async void FeatureManager_FeaturesChanged(object sender, EventArgs e)
        {
            // The CanExecute refresh is dispatched through the dispatcher helper because the event
            // may come from another thread. The try/catch traces failures, since an async void
            // handler returns no task that the raiser could observe.
            try
            {
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                                                 {
                                                                     SaveCurrentColorSettingsCommand.RaiseCanExecuteChanged();
                                                                 });
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the ColorPickerRequested event of the Lab filter view model.
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event args</param>
        private void FilterLabPresetAdministrationViewModel_ColorPickerRequested(object sender, LantavoColorPickerEventArgs e)
        {
            try
            {
                // Only LabColorExchange is handled here. Any other mode is traced as a warning and
                // nothing is queued.
                switch (e.Mode)
                {
                    case LantavoColorPickerMode.LabColorExchange:
                        // If the selection yields no job area, reading PrintQualitySetting throws
                        // a NullReferenceException. The catch block below traces it and nothing is
                        // queued.
                        var lab = this.GetCurrentJobAreaFromSelection();

                        // The calculation runs inside the filter chain manager. Its callback
                        // receives the histogram and the area, and it applies the result to that
                        // area's setting on the dispatcher at normal priority. It does not use the
                        // setting captured here.
                        _filterChainManager.EnqueueLabColorPickerCalculation(lab, lab.PrintQualitySetting, e.Rectangle, (histogram, area) =>
                            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                LantavoFilterChainManager.ApplyColorPickerLabColorExchange(histogram, area.PrintQualitySetting)));
                        break;
                    default:
                        LantavoTracer.TraceWarning("Unexpected color picker moder {0}", e.Mode);
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the ColorPickerRequested event of the RGB filter view model.
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event args</param>
        private void FilterRgbPresetAdministrationViewModel_ColorPickerRequested(object sender, LantavoColorPickerEventArgs e)
        {
            try
            {
                // Maps each picker mode to a different RGB correction. Absolute sets the black
                // point, Relative sets the white point, and InkTotal applies the gray correction.
                // Each mode queues a calculation over the chosen rectangle of the current job
                // area.
                switch (e.Mode)
                {
                    case LantavoColorPickerMode.Absolute:
                        _filterChainManager.EnqueueColorPickerCalculation(this.GetCurrentJobAreaFromSelection(), e.Rectangle, (histogram, area) =>
                            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                LantavoFilterChainManager.ApplyColorPickerRgbBlackPoint(histogram, area.PrintQualitySetting)));
                        break;
                    case LantavoColorPickerMode.Relative:
                        _filterChainManager.EnqueueColorPickerCalculation(this.GetCurrentJobAreaFromSelection(), e.Rectangle, (histogram, area) =>
                            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                LantavoFilterChainManager.ApplyColorPickerRgbWhitePoint(histogram, area.PrintQualitySetting)));
                        break;
                    case LantavoColorPickerMode.InkTotal:
                        _filterChainManager.EnqueueColorPickerCalculation(this.GetCurrentJobAreaFromSelection(), e.Rectangle, (histogram, area) =>
                            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                LantavoFilterChainManager.ApplyColorPickerGrayCorrection(histogram, area.PrintQualitySetting)));
                        break;
                    default:
                        LantavoTracer.TraceWarning("Unexpected color picker moder {0}", e.Mode);
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the ColorPickerRequested event of the gray filter view model.
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event args</param>
        private void FilterGrayPresetAdministrationViewModel_ColorPickerRequested(object sender, LantavoColorPickerEventArgs e)
        {
            try
            {
                // The gray editor supports only the Absolute (black point) and Relative (white
                // point) modes. Other modes, including InkTotal, are only traced.
                switch (e.Mode)
                {
                    case LantavoColorPickerMode.Absolute:
                        _filterChainManager.EnqueueColorPickerCalculation(this.GetCurrentJobAreaFromSelection(), e.Rectangle, (histogram, area) =>
                            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                LantavoFilterChainManager.ApplyColorPickerGrayBlackPoint(histogram, area.PrintQualitySetting)));
                        break;
                    case LantavoColorPickerMode.Relative:
                        _filterChainManager.EnqueueColorPickerCalculation(this.GetCurrentJobAreaFromSelection(), e.Rectangle, (histogram, area) =>
                            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                LantavoFilterChainManager.ApplyColorPickerGrayWhitePoint(histogram, area.PrintQualitySetting)));
                        break;
                    default:
                        LantavoTracer.TraceWarning("Unexpected color picker moder {0}", e.Mode);
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }
        #endregion // Event Handler

        #region ViewModel Communication Commands

        /// <summary>
        /// When executed the current <see cref="SelectedItemsHolder"/>s' <see cref="LantavoJobArea"/>s' print quality setting is extracted and applied to all jobs.
        /// </summary>
        public RelayCommand ApplyCurrentColorSettingsToAllCommand
        {
            get
            {
                // The command is created on first access and cached, so bindings always get the
                // same instance. It has no CanExecute predicate, so it is always enabled. Errors
                // from the extraction are traced rather than thrown to the UI.
                return _applyCurrentColorSettingsToAllCommand ?? (_applyCurrentColorSettingsToAllCommand = new RelayCommand(() =>
                {
                    try
                    {
                        this.ExtractAndApplyCurrentColorSettingsToAll();
                    }
                    catch (Exception exception)
                    {
                        LantavoTracer.TraceException(exception);
                    }
                }));
            }
        }

        /// <summary>
        /// When executed the create preset view page is send to the presets admin with the selected print profile.
        /// </summary>
        public RelayCommand SaveCurrentColorSettingsCommand
        {
            get
            {
                // Created once and cached, like the command above. Its CanExecute is refreshed
                // from two places: FeatureManager_FeaturesChanged and a change of
                // SelectedPrintQualityPreset in Own_PropertyChanged.
                return _saveCurrentColorSettingsCommand ?? (_saveCurrentColorSettingsCommand = new RelayCommand(() =>
                {
                    try
                    {
                        var pqp = this.ExtractCurrentPrintQualityPreset();

                        if (null != pqp)
                        {
                            // The two messages go out in this order through the default messenger.
                            // The first names the preset type for preset administration. The
                            // second carries the extracted preset as the new preset to add.
                            // Nothing is sent when no preset could be extracted.
                            Messenger.Default.Send(new LantavoPresetAdministrationMessageObject(typeof(LantavoPrintQualityPreset)));
                            Messenger.Default.Send(
                                new LantavoPresetAdministrationAddNewPresetMessageObject(pqp, typeof(LantavoPrintQualityPreset)));
                        }
                    }
                    catch (Exception exception)
                    {
                        LantavoTracer.TraceException(exception);
                    }
                }, () => _featureManager.FeatureActive("PresetSetup", "PresetAdmin") && null == base.SelectedPrintQualityPreset));
            }
        }
        #endregion // ViewModel Communication Commands

        #region View Model Properties

        /// <summary>
        /// View model for administration of the ColorManagement part.
        /// </summary>
        public LantavoColorManagementPresetAdministrationViewModel ColorManagementPresetAdministrationViewModel { get; }

        /// <summary>
        /// View model for administration of the FilterLab part.
        /// </summary>
        public LantavoFilterLabPresetAdministrationViewModel FilterLabPresetAdministrationViewModel { get; }

        /// <summary>
        /// View model for administration of the FilterRgb part.
        /// </summary>
        public LantavoFilterRgbPresetAdministrationViewModel FilterRgbPresetAdministrationViewModel { get; }

        /// <summary>
        /// View model for administration of the FilterGray part.
        /// </summary>
        public LantavoFilterGrayPresetAdministrationViewModel FilterGrayPresetAdministrationViewModel { get; }

        /// <summary>
        /// View model for administration of the FilterBlack part.
        /// </summary>
        public LantavoFilterBlackPresetAdministrationViewModel FilterBlackPresetAdministrationViewModel { get; }


        /// <summary>
        /// The <see cref="LantavoColorManagementColorSpace"/> to be set
        /// </summary>
        public LantavoColorManagementColorSpace ColorManagementColorSpace
        {
            get
            {
                return _colorManagementColorSpace;
            }
            // The equality check ends the loop between this property and the unitary setting.
            // Own_PropertyChanged writes the value to the setting, and the setting's change
            // handler assigns the same value back, which then returns here without raising.
            set
            {
                if (_colorManagementColorSpace == value)
                {
                    return;
                }

                _colorManagementColorSpace = value;
                RaisePropertyChanged(ColorManagementColorSpacePropertyName);
            }
        }

        /// <summary>
        /// The name of the property <see cref="ColorManagementColorSpace"/>.
        /// </summary>
        public const string ColorManagementColorSpacePropertyName = "ColorManagementColorSpace";

        private LantavoColorManagementColorSpace _colorManagementColorSpace;

        /// <summary>
        /// When executed the color space gets set to the value send to the command.
        /// </summary>
        public RelayCommand<LantavoColorManagementColorSpace> SetColorSpaceCommand => _setColorSpaceCommand
                                                                                  ?? (_setColorSpaceCommand
                                                                                      = new RelayCommand
                                                                                          <LantavoColorManagementColorSpace>(
                                                                                          value =>
                                                                                          {
                                                                                              try
                                                                                              {
                                                                                                  this.ColorManagementColorSpace =
                                                                                                      value;
                                                                                              }
                                                                                              catch (Exception e)
                                                                                              {
                                                                                                  LantavoTracer.TraceException
                                                                                                      (e);
                                                                                              }
                                                                                          }));

        /// <summary>
        /// Backing fields for the lazily created commands. They stay null until their property is
        /// first read.
        /// </summary>
        private RelayCommand<LantavoColorManagementColorSpace> _setColorSpaceCommand;

        private RelayCommand _applyCurrentColorSettingsToAllCommand;

        private RelayCommand _saveCurrentColorSettingsCommand;
        #endregion // View Model Properties

        #region Interface Methods

        /// <summary>
        /// Unregisters all event handlers and cleans up the base view model.
        /// </summary>
        public override void Cleanup()
        {
            // Detaches the feature manager, child view model, own and unitary setting handlers
            // before the base cleanup runs.
            _featureManager.FeaturesChanged -= FeatureManager_FeaturesChanged;
            this.ColorManagementPresetAdministrationViewModel.PropertyChanged -= ColorManagementPresetAdministrationViewModel_PropertyChanged;
            this.FilterLabPresetAdministrationViewModel.PropertyChanged -= FilterLabPresetAdministrationViewModel_PropertyChanged;
            this.FilterLabPresetAdministrationViewModel.ColorPickerRequested -= FilterLabPresetAdministrationViewModel_ColorPickerRequested;
            this.FilterRgbPresetAdministrationViewModel.PropertyChanged -= FilterRgbPresetAdministrationViewModel_PropertyChanged;
            this.FilterRgbPresetAdministrationViewModel.ColorPickerRequested -= FilterRgbPresetAdministrationViewModel_ColorPickerRequested;
            this.FilterGrayPresetAdministrationViewModel.PropertyChanged -= FilterGrayPresetAdministrationViewModel_PropertyChanged;
            this.FilterGrayPresetAdministrationViewModel.ColorPickerRequested -= FilterGrayPresetAdministrationViewModel_ColorPickerRequested;
            this.FilterBlackPresetAdministrationViewModel.PropertyChanged -= FilterBlackPresetAdministrationViewModel_PropertyChanged;
            this.PropertyChanged -= Own_PropertyChanged;
            this.SelectedItemsHolder.UnitaryPrintQualitySetting.PropertyChanged -= UnitaryPrintQualitySetting_PropertyChanged;
            this.SelectedItemsHolder.UnitaryPrintQualitySetting.UnitaryIccSetting.PropertyChanged -= UnitaryPrintQualitySettingUnitaryIccSetting_PropertyChanged;

            base.Cleanup();
        }
        #endregion // Interface Methods

        #region Event Handling

        /// <summary>
        /// Handles the <see cref="LantavoPrintQualitySettingViewModelBase.PropertyChanged"/> event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event arguments.</param>
        private void Own_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A change of the color space is pushed down to the unitary setting. A change of
                // the selected preset re-evaluates whether the save command is enabled.
                switch (e.PropertyName)
                {
                    case ColorManagementColorSpacePropertyName:
                        this.SelectedItemsHolder.UnitaryPrintQualitySetting.ColorManagementColorSpace =
                            this.ColorManagementColorSpace;

                        break;
                    case nameof(this.SelectedPrintQualityPreset):
                        this.SaveCurrentColorSettingsCommand.RaiseCanExecuteChanged();
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the <see cref="SelectedItemsHolder"/>.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event arguments.</param>
        private void SelectedItemsHolder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only HasChildren matters here. It turns preview on or off for the three editors
                // that have a color picker; the black editor is not updated.
                if (e.PropertyName == nameof(this.SelectedItemsHolder.HasChildren))
                {
                    this.FilterLabPresetAdministrationViewModel.PreviewAvailable = this.SelectedItemsHolder.HasChildren;
                    this.FilterRgbPresetAdministrationViewModel.PreviewAvailable = this.SelectedItemsHolder.HasChildren;
                    this.FilterGrayPresetAdministrationViewModel.PreviewAvailable = this.SelectedItemsHolder.HasChildren;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }
        /// <summary>
        /// Handles the <see cref="LantavoPrintQualitySetting.PropertyChanged"/> event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event arguments.</param>
        private void UnitaryPrintQualitySetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Each named filter chain is copied into its own editor under its own flag. The
                // color space goes through the property setter and its equality check.
                switch (e.PropertyName)
                {
                    case ColorManagementColorSpacePropertyName:
                        this.ColorManagementColorSpace = this.SelectedItemsHolder.UnitaryPrintQualitySetting.ColorManagementColorSpace;
                        break;
                    case nameof(this.SelectedItemsHolder.UnitaryPrintQualitySetting.FilterChainLab):
                        CopyDataFromSettingToViewModel(
                            ref this._interlockedLab,
                            this.FilterLabPresetAdministrationViewModel.CopyDataFromItemToViewModel,
                            this.SelectedItemsHolder.UnitaryPrintQualitySetting.FilterChainLab);
                        break;
                    case nameof(this.SelectedItemsHolder.UnitaryPrintQualitySetting.FilterChainRgb):
                        CopyDataFromSettingToViewModel(
                            ref this._interlockedRgb,
                            this.FilterRgbPresetAdministrationViewModel.CopyDataFromItemToViewModel,
                            this.SelectedItemsHolder.UnitaryPrintQualitySetting.FilterChainRgb);
                        break;
                    case nameof(this.SelectedItemsHolder.UnitaryPrintQualitySetting.FilterChainGray):
                        CopyDataFromSettingToViewModel(
                            ref this._interlockedGray,
                            this.FilterGrayPresetAdministrationViewModel.CopyDataFromItemToViewModel,
                            this.SelectedItemsHolder.UnitaryPrintQualitySetting.FilterChainGray);
                        break;
                    case nameof(this.SelectedItemsHolder.UnitaryPrintQualitySetting.FilterChainBlack):
                        CopyDataFromSettingToViewModel(
                            ref this._interlockedBlack,
                            this.FilterBlackPresetAdministrationViewModel.CopyDataFromItemToViewModel,
                            this.SelectedItemsHolder.UnitaryPrintQualitySetting.FilterChainBlack);
                        break;
                    // A null or empty property name means that all properties changed, so the
                    // color space and all four filter chains are refreshed. The ICC part is not
                    // refreshed here; it has its own handler.
                    case null:
                    case "":
                        {
                            this.ColorManagementColorSpace =
                                this.SelectedItemsHolder.UnitaryPrintQualitySetting.ColorManagementColorSpace;
                            CopyDataFromSettingToViewModel(
                                ref this._interlockedLab,
                                this.FilterLabPresetAdministrationViewModel.CopyDataFromItemToViewModel,
                                this.SelectedItemsHolder.UnitaryPrintQualitySetting.FilterChainLab);
                            CopyDataFromSettingToViewModel(
                                ref this._interlockedRgb,
                                this.FilterRgbPresetAdministrationViewModel.CopyDataFromItemToViewModel,
                                this.SelectedItemsHolder.UnitaryPrintQualitySetting.FilterChainRgb);
                            CopyDataFromSettingToViewModel(
                                ref this._interlockedGray,
                                this.FilterGrayPresetAdministrationViewModel.CopyDataFromItemToViewModel,
                                this.SelectedItemsHolder.UnitaryPrintQualitySetting.FilterChainGray);
                            CopyDataFromSettingToViewModel(
                                ref this._interlockedBlack,
                                this.FilterBlackPresetAdministrationViewModel.CopyDataFromItemToViewModel,
                                this.SelectedItemsHolder.UnitaryPrintQualitySetting.FilterChainBlack);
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
        /// Handles the PropertyChanged event of the unitary ICC setting.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event arguments.</param>
        private void UnitaryPrintQualitySettingUnitaryIccSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Any ICC property change copies the whole ICC setting into the view model,
                // whatever the property name. Changes caused by CopyDataFromViewModelToIccSetting
                // are skipped by its flag.
                this.CopyDataFromIccSettingToViewModel();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }


        /// <summary>
        /// Handles the PropertyChanged event of inner view models.
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event args</param>
        private void ColorManagementPresetAdministrationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Every property change on the color management editor rebuilds the ICC setting
                // from the editor. While the editor is being filled from the setting, the ICC flag
                // is ToViewModel, so these calls do nothing.
                this.CopyDataFromViewModelToIccSetting();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of inner view models.
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event args</param>
        private void FilterLabPresetAdministrationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // CurrentColorPickerMode and PreviewAvailable are excluded because they describe
                // editor state, not chain data. Without this check, changing either one would
                // rebuild and reassign the Lab chain. PreviewAvailable is set from
                // SelectedItemsHolder_PropertyChanged.
                if (e.PropertyName != nameof(this.FilterLabPresetAdministrationViewModel.CurrentColorPickerMode)
                    && e.PropertyName != nameof(this.FilterLabPresetAdministrationViewModel.PreviewAvailable))
                {
                    CopyDataFromViewModelToSetting<LantavoFilterChain>(
                        ref this._interlockedLab,
                        this.FilterLabPresetAdministrationViewModel.CopyDataFromViewModelToItem,
                        filterChain => this.SelectedItemsHolder.UnitaryPrintQualitySetting.FilterChainLab = filterChain);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of inner view models.
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event args</param>
        private void FilterRgbPresetAdministrationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The same exclusions as for the Lab editor. Only changes to real filter values
                // rebuild and assign a new RGB chain.
                if (e.PropertyName != nameof(this.FilterRgbPresetAdministrationViewModel.CurrentColorPickerMode)
                    && e.PropertyName != nameof(this.FilterRgbPresetAdministrationViewModel.PreviewAvailable))
                {
                    CopyDataFromViewModelToSetting<LantavoFilterChain>(
                        ref this._interlockedRgb,
                        this.FilterRgbPresetAdministrationViewModel.CopyDataFromViewModelToItem,
                        filterChain => this.SelectedItemsHolder.UnitaryPrintQualitySetting.FilterChainRgb = filterChain);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of inner view models.
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event args</param>
        private void FilterGrayPresetAdministrationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The same exclusions as for the Lab editor. Only changes to real filter values
                // rebuild and assign a new gray chain.
                if (e.PropertyName != nameof(this.FilterGrayPresetAdministrationViewModel.CurrentColorPickerMode)
                    && e.PropertyName != nameof(this.FilterGrayPresetAdministrationViewModel.PreviewAvailable))
                {
                    CopyDataFromViewModelToSetting<LantavoFilterChain>(
                        ref this._interlockedGray,
                        this.FilterGrayPresetAdministrationViewModel.CopyDataFromViewModelToItem,
                        filterChain => this.SelectedItemsHolder.UnitaryPrintQualitySetting.FilterChainGray = filterChain);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of inner view models.
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event args</param>
        private void FilterBlackPresetAdministrationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The black editor's handler has no property name filter. Every change it raises
                // rebuilds the black chain, except during a copy into the editor, when the black
                // flag makes this call a no-op.
                CopyDataFromViewModelToSetting<LantavoFilterChain>(
                    ref this._interlockedBlack,
                    this.FilterBlackPresetAdministrationViewModel.CopyDataFromViewModelToItem,
                    filterChain => this.SelectedItemsHolder.UnitaryPrintQualitySetting.FilterChainBlack = filterChain);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }
        #endregion // Event Handling
    }
}
