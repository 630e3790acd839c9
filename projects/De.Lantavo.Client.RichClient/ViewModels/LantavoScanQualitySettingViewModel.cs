/*
 * Lets the user pick a scan quality preset for the selected job page and edit its color, gray and
 * black filter settings, keeping three filter editor view models and the base class's ScanSetting
 * in step in both directions. Presets from the provider are filtered by the setting's color mode
 * into _scanQualityPresets, which a holder mirrors as checkable wrappers. Checking a wrapper
 * applies its preset to ScanSetting, and each setting change re-runs
 * AdjustScanQualityPresetIsChecked so the check mark follows whichever preset fits. Filter edits
 * pass through per-chain integer flags switched with Interlocked, so a copy in one direction
 * suppresses the echo in the other. Two commands save the current setting as a new preset through
 * the messenger or copy it to sibling job files, and Cleanup detaches every handler the
 * constructor attached.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Ninject;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.DorraRo;
using De.DalnoVel;
using De.DorraRo.Localization;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    /// <summary>
    /// ScanSetting, SelectedItemsHolder, IsTemplate and the selection helpers come from the base
    /// class. Each event handler and command body here catches and traces exceptions rather than
    /// letting them reach the event source.
    /// </summary>
    public class LantavoScanQualitySettingViewModel : LantavoJobScanSettingHolderViewModelBase
    {
        /// <summary>
        /// States of the per-chain guard flags: idle, a copy from ScanSetting into an editor in
        /// progress, or a copy from an editor into ScanSetting in progress.
        /// </summary>
        private const int INTERLOCKED_IDLE = 0;
        private const int INTERLOCKED_TO_VIEWMODEL = 1;
        private const int INTERLOCKED_FROM_VIEWMODEL = 2;

        /// <summary>
        /// Used only to queue the histogram calculations behind the color pickers.
        /// </summary>
        private ILantavoFilterChainManager _filterChainManager;
        /// <summary>
        /// Exposes _scanQualityPresets as LantavoCheckablePreset items built by
        /// ConvertFromScanQualityPreset and released by CleanScanQualityPreset. Its SelectedItem is
        /// the preset the list shows as chosen.
        /// </summary>
        public LantavoSynchronizedCollectionHolder<LantavoScanQualityPreset, LantavoCheckablePreset<LantavoScanQualityPreset>> ScanQualityPresetsWrapper { get; }
        /// <summary>
        /// The presets allowed for the current color mode. UpdateFilteredScanQualityPresets edits
        /// it in place, removing and adding single items, rather than replacing it.
        /// </summary>
        private readonly ObservableCollection<LantavoScanQualityPreset> _scanQualityPresets = new ObservableCollection<LantavoScanQualityPreset>();
        /// <summary>
        /// Guard flags for the color chain, the gray view of the mono chain, and the black view,
        /// which covers the mono chain plus the monochrome scanner setting. Because gray and black
        /// keep separate flags, a FilterChainMono write started from one editor does not block the
        /// copy into the other.
        /// </summary>
        private int _interlockedColor;
        private int _interlockedGray;
        private int _interlockedBlack;

        private readonly ILantavoScanQualityPresetProvider _scanQualityPresetProvider;
        private readonly ILantavoFeatureManager _featureManager;
        /// <summary>
        /// Guards _isAdjustingIsChecked, which is true while AdjustScanQualityPresetIsChecked sets
        /// check marks. The wrapper and checkable-preset handlers read it to tell those
        /// programmatic changes from user ones. Monitor locks are re-entrant, so handlers raised
        /// synchronously inside the adjustment pass can take the lock again on the same thread.
        /// </summary>
        private readonly object _lockAdjustingIsChecked = new object();
        private bool _isAdjustingIsChecked;

        /// <summary>
        /// The three filter editors are owned by this view model. Their PropertyChanged events push
        /// edits into ScanSetting, and the ColorPickerRequested events of the RGB and gray editors
        /// start histogram-based corrections.
        /// </summary>
        public LantavoFilterRgbPresetAdministrationViewModel FilterRgbPresetAdministrationViewModel { get; } = new LantavoFilterRgbPresetAdministrationViewModel();
        public LantavoFilterGrayPresetAdministrationViewModel FilterGrayPresetAdministrationViewModel { get; } = new LantavoFilterGrayPresetAdministrationViewModel();
        public LantavoFilterBlackPresetAdministrationViewModel FilterBlackPresetAdministrationViewModel { get; } = new LantavoFilterBlackPresetAdministrationViewModel();

        private RelayCommand _applyCurrentColorSettingsToAllCommand;
        /// <summary>
        /// Created lazily on first access. It copies the selected page's print and scan quality to
        /// sibling job files, and any failure is traced instead of thrown.
        /// </summary>
        public RelayCommand ApplyCurrentColorSettingsToAllCommand => _applyCurrentColorSettingsToAllCommand ?? (_applyCurrentColorSettingsToAllCommand = new RelayCommand(() =>
        {
            try
            {
                ExtractAndApplyCurrentColorSettingsToAll();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }));

        private RelayCommand _saveCurrentColorSettingsCommand;
        /// <summary>
        /// Created lazily. It sends the administration message for the scan quality preset type
        /// before the add-new-preset message that carries the extracted preset. It can execute only
        /// while the PresetSetup/PresetAdmin feature is active and SelectedItem is null, which
        /// AdjustScanQualityPresetIsChecked sets when no listed preset is checked.
        /// </summary>
        public RelayCommand SaveCurrentColorSettingsCommand => _saveCurrentColorSettingsCommand ?? (_saveCurrentColorSettingsCommand = new RelayCommand(() =>
        {
            try
            {
                var scanQualityPreset = ExtractCurrentScanQualityPreset();
                // A null extraction result sends no message.
                if (scanQualityPreset != null)
                {
                    Messenger.Default.Send(new LantavoPresetAdministrationMessageObject(typeof(LantavoScanQualityPreset)));
                    Messenger.Default.Send(new LantavoPresetAdministrationAddNewPresetMessageObject(scanQualityPreset, typeof(LantavoScanQualityPreset)));
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }, () => _featureManager.FeatureActive("PresetSetup", "PresetAdmin") && ScanQualityPresetsWrapper?.SelectedItem == null));

        /// <summary>
        /// Ninject calls this constructor. The preset provider, filter chain manager and feature
        /// manager are null-checked here, while providers is handed to the base class. Cleanup
        /// detaches exactly the set of handlers attached below.
        /// </summary>
        [Inject]
        public LantavoScanQualitySettingViewModel(ILantavoScanQualityPresetProvider scanQualityPresetProvider, ILantavoProviders providers, ILantavoFilterChainManager filterChainManager, ILantavoFeatureManager featureManager)
            : base(providers)
        {
            if (scanQualityPresetProvider == null)
            {
                throw new ArgumentNullException("scanQualityPresetProvider");
            }

            if (filterChainManager == null)
            {
                throw new ArgumentNullException("filterChainManager");
            }

            _featureManager = featureManager ?? throw new ArgumentNullException(nameof(featureManager));

            _featureManager.FeaturesChanged += FeatureManager_FeaturesChanged;

            _scanQualityPresetProvider = scanQualityPresetProvider;
            // Any change to the provider's active list refilters the presets.
            _scanQualityPresetProvider.ActiveListEntries.CollectionChanged += ScanQualityPresetProviderActiveListEntries_CollectionChanged;

            ScanQualityPresetsWrapper = new LantavoSynchronizedCollectionHolder<LantavoScanQualityPreset, LantavoCheckablePreset<LantavoScanQualityPreset>>(ConvertFromScanQualityPreset, ConvertToScanQualityPreset, CleanScanQualityPreset);
            ScanQualityPresetsWrapper.SourceItems = _scanQualityPresets;
            ScanQualityPresetsWrapper.PropertyChanged += ScanQualityPresetsWrapper_PropertyChanged;

            _filterChainManager = filterChainManager;
            PropertyChanged += This_PropertyChanged;
            // ScanSettingChanged comes from the base class and drives all copies from the setting
            // into the editors.
            ScanSettingChanged += This_ScanSettingChanged;
            SelectedItemsHolder.PropertyChanged += SelectedItemsHolder_PropertyChanged;
            FilterRgbPresetAdministrationViewModel.PropertyChanged += FilterRgbPresetAdministrationViewModel_PropertyChanged;
            FilterRgbPresetAdministrationViewModel.ColorPickerRequested += FilterRgbPresetAdministrationViewModel_ColorPickerRequested;
            FilterGrayPresetAdministrationViewModel.PropertyChanged += FilterGrayPresetAdministrationViewModel_PropertyChanged;
            FilterGrayPresetAdministrationViewModel.ColorPickerRequested += FilterGrayPresetAdministrationViewModel_ColorPickerRequested;
            FilterBlackPresetAdministrationViewModel.PropertyChanged += FilterBlackPresetAdministrationViewModel_PropertyChanged;
        }

        /// <summary>
        /// Requires the first selected item to be a LantavoJobPage. With any other selection,
        /// selectedJobPage is null and the JobFile access throws, which the calling command catches
        /// and traces.
        /// </summary>
        private LantavoScanQualityPreset ExtractCurrentScanQualityPreset()
        {
            var selectedJobPage = SelectedItemsHolder.SelectedItems.FirstOrDefault() as LantavoJobPage;
            return LantavoScanQualityPreset.ExtractScanQualityPreset(selectedJobPage.JobFile);
        }

        /// <summary>
        /// Copies the selected page's print quality, taken from its first LantavoJobArea child, and
        /// its scan quality to the other job files of the enclosing job item. This happens only for
        /// ImageCopy or Mirror jobs and only for files with the same color mode.
        /// </summary>
        private void ExtractAndApplyCurrentColorSettingsToAll()
        {
            LantavoPrintQualityPreset printQualityPreset = null;
            LantavoScanQualityPreset scanQualityPreset = null;

            var jobPage = SelectedItemsHolder.SelectedItems.FirstOrDefault() as LantavoJobPage;
            ILantavoJobCreationListItem current = jobPage;
            LantavoJobItem jobItem = null;
            var applyToAll = false;
            // Climbs the parent chain from the page until a LantavoJobItem is found or the root is
            // reached. The page itself is never tested.
            while (jobItem == null && current.Parent != null)
            {
                current = current.Parent;
                jobItem = current as LantavoJobItem;
            }

            var jobArea = jobPage.Children.FirstOrDefault() as LantavoJobArea;
            var jobFile = jobPage.JobFile;
            if (jobItem != null && (jobItem.JobType == LantavoJobTypes.ImageCopy || jobItem.JobType == LantavoJobTypes.Mirror))
            {
                // True when every job file shares the source file's color mode. Example: three
                // files, two Rgb including the source and one Gray, give 3 against 2, so the
                // result is false and the user is asked.
                applyToAll = jobItem.JobFiles.Count() == jobItem.JobFiles.Count(x => x.ScanSetting.ColorMode == jobFile.ScanSetting.ColorMode);
                if (!applyToAll)
                {
                    var title = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_CantApplyAllScanQualityPresetTitle");
                    // The dialog defaults to No. Answering Yes does not widen the target set,
                    // because the loop below still skips files of a different color mode, so in
                    // the example only the other Rgb file changes.
                    applyToAll = MessageBox.Show(LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_CantApplyAllScanQualityPresetNotification"), title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes;
                }

                if (applyToAll)
                {
                    printQualityPreset = LantavoPrintQualityPreset.ExtractPrintQualityPreset(jobArea);
                    scanQualityPreset = LantavoScanQualityPreset.ExtractScanQualityPreset(jobFile);
                    foreach (var jobFileTarget in jobItem.JobFiles)
                    {
                        // Skips the source file itself, which already has these settings.
                        if (jobFileTarget != jobFile && jobFileTarget.ScanSetting.ColorMode == jobFile.ScanSetting.ColorMode)
                        {
                            jobFileTarget.ApplyPrintQualityPreset(printQualityPreset);
                            scanQualityPreset.ApplySettingTo(jobFileTarget.ScanSetting);
                        }
                    }
                }
            }
            else
            {
                // Reached when no job item was found above the page or its type is neither
                // ImageCopy nor Mirror. Nothing is changed.
                LantavoTracer.TraceInfo("Couldn't apply print quality settings, because the related job item couldn't be found or the job is not a copy job.");
            }
        }

        /// <summary>
        /// The holder's conversion callback. It passes the first filtered preset that fits the
        /// current ScanSetting, or null if none fits, along with the wrapped preset, and it
        /// subscribes to the wrapper's changes. CleanScanQualityPreset removes that subscription.
        /// </summary>
        private LantavoCheckablePreset<LantavoScanQualityPreset> ConvertFromScanQualityPreset(LantavoScanQualityPreset scanQualityPreset)
        {
            var subSetting = this._scanQualityPresets.FirstOrDefault(x => x.IsFitting(base.ScanSetting));
            var viewModel = new LantavoCheckablePreset<LantavoScanQualityPreset>(scanQualityPreset, subSetting);
            viewModel.PropertyChanged += CheckableScanQualityPreset_PropertyChanged;
            return viewModel;
        }

        /// <summary>
        /// Unwraps a checkable item back to its preset for the holder.
        /// </summary>
        private LantavoScanQualityPreset ConvertToScanQualityPreset(LantavoCheckablePreset<LantavoScanQualityPreset> checkableScanQualityPreset)
        {
            return checkableScanQualityPreset.Value;
        }

        /// <summary>
        /// Undoes the subscription made in ConvertFromScanQualityPreset, so a removed wrapper no
        /// longer reacts to IsChecked changes.
        /// </summary>
        private void CleanScanQualityPreset(LantavoScanQualityPreset scanQualityPreset, LantavoCheckablePreset<LantavoScanQualityPreset> checkableScanQualityPreset)
        {
            checkableScanQualityPreset.PropertyChanged -= CheckableScanQualityPreset_PropertyChanged;
        }

        /// <summary>
        /// This method will adjust is checked for personalized scan quality setting.
        /// We need to avoid, that the personalized preset is checked, when a fitting preset already exists.
        /// </summary>
        private void AdjustScanQualityPresetIsChecked()
        {
            // FirstOrDefault takes the first fitting preset in list order, so when several presets
            // fit, only that one is passed to AdjustIsChecked. The flag is raised before any item
            // is touched. It stops the unchecked-item handler from re-checking items and stops the
            // wrapper handler from forcing IsChecked on the new SelectedItem.
            lock (_lockAdjustingIsChecked)
            {
                var itemToCheck = this._scanQualityPresets.FirstOrDefault(x => x.IsFitting(base.ScanSetting));
                var isSelected = false;

                _isAdjustingIsChecked = true;
                foreach (var item in ScanQualityPresetsWrapper.Items)
                {
                    item.AdjustIsChecked(itemToCheck);

                    // When more than one item ends up checked, the last one in Items becomes
                    // SelectedItem.
                    if (item.IsChecked)
                    {
                        ScanQualityPresetsWrapper.SelectedItem = item;
                        isSelected = true;
                    }
                }

                // With no checked item the selection is cleared, which lets
                // SaveCurrentColorSettingsCommand execute if the feature is active.
                if (!isSelected)
                {
                    ScanQualityPresetsWrapper.SelectedItem = null;
                }

                _isAdjustingIsChecked = false;
            }
        }

        /// <summary>
        /// Chooses the presets allowed for the current color mode and brings _scanQualityPresets in
        /// line with them using single removals and additions. Rgb keeps ColorActive presets, and
        /// Mono and Gray keep BlackAndWhiteOrGrayActive ones. With no job item in the selection, no
        /// ScanSetting, or any other color mode, the list is left as it is. The check marks are
        /// re-adjusted in every case.
        /// </summary>
        private void UpdateFilteredScanQualityPresets()
        {
            List<LantavoScanQualityPreset> toBeSet;
            if (GetCurrentJobItemFromSelection() == null || ScanSetting == null)
            {
                toBeSet = null;
            }
            else if (ScanSetting.ColorMode == LantavoColorMode.Rgb)
            {
                toBeSet = _scanQualityPresetProvider.ActiveListEntries.Where(x => x.ColorActive).ToList();
            }
            else if (ScanSetting.ColorMode == LantavoColorMode.Mono || ScanSetting.ColorMode == LantavoColorMode.Gray)
            {
                toBeSet = _scanQualityPresetProvider.ActiveListEntries.Where(x => x.BlackAndWhiteOrGrayActive).ToList();
            }
            else
            {
                toBeSet = null;
            }

            if (toBeSet != null)
            {
                // Iterates over a copy because the loop removes from the live collection. Kept
                // presets are struck from toBeSet so that only new ones remain. Example: current
                // A, B and target B, C removes A, keeps B in place and appends C, giving B, C.
                foreach (var preset in _scanQualityPresets.ToList())
                {
                    if (!toBeSet.Contains(preset))
                    {
                        _scanQualityPresets.Remove(preset);
                    }
                    else
                    {
                        toBeSet.Remove(preset);
                    }
                }

                // New presets go to the end, so the list order can differ from the provider's
                // order.
                foreach (var preset in toBeSet)
                {
                    _scanQualityPresets.Add(preset);
                }
            }

            AdjustScanQualityPresetIsChecked();
        }


        /// <summary>
        /// Copies the monochrome scanner-specific setting into the black editor under the given
        /// flag. CompareExchange claims the flag only when it is idle, and the field is then
        /// re-read. The copy therefore also runs when the flag was already TO_VIEWMODEL, as in a
        /// nested copy in the same direction, but it is skipped while a FROM_VIEWMODEL copy is
        /// active. Only the call that found the flag idle resets it, in finally, so the outermost
        /// call restores idle even when the copy throws.
        /// </summary>
        private void CopyDataFromSettingToViewModel(ref int interlocked, LantavoScannerSpecificSetting scannerSpecificSetting)
        {
            if (scannerSpecificSetting == null)
            {
                return;
            }

            var previousState = Interlocked.CompareExchange(ref interlocked, INTERLOCKED_TO_VIEWMODEL, INTERLOCKED_IDLE);
            if (interlocked == INTERLOCKED_TO_VIEWMODEL)
            {
                try
                {
                    this.FilterBlackPresetAdministrationViewModel.CopyDataFromItemToViewModel(scannerSpecificSetting);
                }
                finally
                {
                    if (previousState == INTERLOCKED_IDLE)
                    {
                        Interlocked.Exchange(ref interlocked, INTERLOCKED_IDLE);
                    }
                }
            }
        }
        /// <summary>
        /// The reverse of the method above for the monochrome scanner setting. It guards with the
        /// _interlockedBlack field directly, claims FROM_VIEWMODEL, and writes the black editor's
        /// values into the given setting object in place.
        /// </summary>
        private void CopyDataFromViewModelToSetting(ref int interlocked, LantavoScannerSpecificSetting scannerSpecificSetting)
        {
            if (scannerSpecificSetting == null)
            {
                return;
            }

            var previousState = Interlocked.CompareExchange(ref this._interlockedBlack, INTERLOCKED_FROM_VIEWMODEL, INTERLOCKED_IDLE);
            if (this._interlockedBlack == INTERLOCKED_FROM_VIEWMODEL)
            {
                try
                {
                    this.FilterBlackPresetAdministrationViewModel.CopyDataFromViewModelToItem(scannerSpecificSetting);
                }
                finally
                {
                    if (previousState == INTERLOCKED_IDLE)
                    {
                        Interlocked.Exchange(ref this._interlockedBlack, INTERLOCKED_IDLE);
                    }
                }
            }
        }

        /// <summary>
        /// Generic form for filter chains. The caller passes the flag and the copy method of the
        /// target editor, and a null chain does nothing and leaves the flag untouched. Example: on
        /// a FilterChainColor change the flag goes from 0 to 1 and the RGB editor is filled. If
        /// that editor's PropertyChanged handler runs during the copy, its CompareExchange to 2
        /// fails because the flag is 1, so nothing is written back. Finally the flag returns to 0.
        /// </summary>
        private static void CopyDataFromSettingToViewModel<TFilterChain>(ref int interlocked, TFilterChain filterChain, Action<TFilterChain> copyDataFromItemToViewModel)
            where TFilterChain : LantavoFilterChain
        {
            if (filterChain == null)
            {
                return;
            }

            var previousState = Interlocked.CompareExchange(ref interlocked, INTERLOCKED_TO_VIEWMODEL, INTERLOCKED_IDLE);
            if (interlocked == INTERLOCKED_TO_VIEWMODEL)
            {
                try
                {
                    copyDataFromItemToViewModel(filterChain);
                }
                finally
                {
                    if (previousState == INTERLOCKED_IDLE)
                    {
                        Interlocked.Exchange(ref interlocked, INTERLOCKED_IDLE);
                    }
                }
            }
        }
        /// <summary>
        /// Builds a chain from a new TFilterChain through CreateFilters, lets the editor fill it,
        /// then hands it to setFilterChain, so the existing chain in ScanSetting is never read. If
        /// that assignment raises ScanSettingChanged synchronously, the flag is still
        /// FROM_VIEWMODEL and the copy back into the same editor is skipped.
        /// </summary>
        private static void CopyDataFromViewModelToSetting<TFilterChain>(ref int interlocked, Action<TFilterChain> setFilterChain, Action<TFilterChain> copyDataFromViewModelToItem)
            where TFilterChain : LantavoFilterChain, new()
        {
            var previousState = Interlocked.CompareExchange(ref interlocked, INTERLOCKED_FROM_VIEWMODEL, INTERLOCKED_IDLE);
            if (interlocked == INTERLOCKED_FROM_VIEWMODEL)
            {
                try
                {
                    var filterChain = new TFilterChain().CreateFilters();
                    copyDataFromViewModelToItem(filterChain);
                    setFilterChain(filterChain);
                }
                finally
                {
                    if (previousState == INTERLOCKED_IDLE)
                    {
                        Interlocked.Exchange(ref interlocked, INTERLOCKED_IDLE);
                    }
                }
            }
        }

        /// <summary>
        /// An async void event handler. Awaiting inside try lets the catch trace failures of the
        /// dispatched call, which would otherwise surface on the synchronization context. The save
        /// command's CanExecute reads the feature state, so it is re-queried after each feature
        /// change.
        /// </summary>
        private async void FeatureManager_FeaturesChanged(object sender, EventArgs e)
        {
            try
            {
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    SaveCurrentColorSettingsCommand.RaiseCanExecuteChanged();
                });
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// A non-null SelectedItem set outside an adjustment pass, such as the user choosing a list
        /// entry, is turned into a check, and the IsChecked handler then applies that preset to
        /// ScanSetting. The save command is re-queried on every selection change because its
        /// CanExecute requires SelectedItem to be null.
        /// </summary>
        private void ScanQualityPresetsWrapper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                var propertyName = e.PropertyName;

                switch (propertyName)
                {
                    case nameof(ScanQualityPresetsWrapper.SelectedItem):
                        if (ScanQualityPresetsWrapper.SelectedItem != null)
                        {
                            lock (_lockAdjustingIsChecked)
                            {
                                if (!_isAdjustingIsChecked)
                                {
                                    ScanQualityPresetsWrapper.SelectedItem.IsChecked = true;
                                }
                            }
                        }

                        SaveCurrentColorSettingsCommand.RaiseCanExecuteChanged();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// The RGB and gray editors offer a preview only when the selection has children and this
        /// is not a template. This_PropertyChanged computes the same value when IsTemplate changes.
        /// </summary>
        private void SelectedItemsHolder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(SelectedItemsHolder.HasChildren):
                        var previewAvailable = SelectedItemsHolder.HasChildren && !IsTemplate;
                        FilterRgbPresetAdministrationViewModel.PreviewAvailable = previewAvailable;
                        FilterGrayPresetAdministrationViewModel.PreviewAvailable = previewAvailable;
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Routes each ScanSetting property change to the editors that show it. ColorMode changes
        /// the allowed presets, FilterChainMono feeds both the gray and black editors under their
        /// own flags, and ScannerSettingMonochrome feeds the black editor. Every case re-adjusts
        /// the check marks, because any of these changes can alter which preset fits.
        /// </summary>
        private void This_ScanSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                var propertyName = e.PropertyName;

                switch (propertyName)
                {
                    case nameof(ScanSetting.ColorMode):
                        UpdateFilteredScanQualityPresets();
                        AdjustScanQualityPresetIsChecked();
                        break;
                    case nameof(ScanSetting.ScannerId):
                        AdjustScanQualityPresetIsChecked();
                        break;

                    case nameof(ScanSetting.FilterChainColor):
                        CopyDataFromSettingToViewModel(ref _interlockedColor, base.ScanSetting?.FilterChainColor, FilterRgbPresetAdministrationViewModel.CopyDataFromItemToViewModel);
                        AdjustScanQualityPresetIsChecked();
                        break;

                    case nameof(ScanSetting.FilterChainMono):
                        CopyDataFromSettingToViewModel(ref _interlockedGray, base.ScanSetting?.FilterChainMono, FilterGrayPresetAdministrationViewModel.CopyDataFromItemToViewModel);
                        CopyDataFromSettingToViewModel(ref _interlockedBlack, base.ScanSetting?.FilterChainMono, FilterBlackPresetAdministrationViewModel.CopyDataFromItemToViewModel);
                        AdjustScanQualityPresetIsChecked();
                        break;

                    case nameof(ScanSetting.ScannerSettingMonochrome):
                        CopyDataFromSettingToViewModel(ref _interlockedBlack, base.ScanSetting?.ScannerSettingMonochrome);
                        AdjustScanQualityPresetIsChecked();
                        break;

                    // An empty or null property name stands for a change of the whole setting, as
                    // CheckableScanQualityPreset_PropertyChanged sends after applying a preset.
                    // Every editor is refreshed and the preset list is refiltered.
                    case "":
                    case null:
                        CopyDataFromSettingToViewModel(ref _interlockedColor, base.ScanSetting?.FilterChainColor, FilterRgbPresetAdministrationViewModel.CopyDataFromItemToViewModel);
                        CopyDataFromSettingToViewModel(ref _interlockedGray, base.ScanSetting?.FilterChainMono, FilterGrayPresetAdministrationViewModel.CopyDataFromItemToViewModel);
                        CopyDataFromSettingToViewModel(ref _interlockedBlack, base.ScanSetting?.FilterChainMono, FilterBlackPresetAdministrationViewModel.CopyDataFromItemToViewModel);
                        // Each of these calls claims and releases its flag in turn, so the two
                        // black copies do not block each other.
                        CopyDataFromSettingToViewModel(ref _interlockedBlack, base.ScanSetting?.ScannerSettingMonochrome);

                        UpdateFilteredScanQualityPresets();
                        AdjustScanQualityPresetIsChecked();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Returns early when there is no ScanSetting to write to. CurrentColorPickerMode and
        /// PreviewAvailable are view-only state, and PreviewAvailable is set by this class, so
        /// neither rebuilds the chain. Any other property rebuilds FilterChainColor from the RGB
        /// editor.
        /// </summary>
        private void FilterRgbPresetAdministrationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (base.ScanSetting == null)
            {
                return;
            }

            try
            {
                switch (e.PropertyName)
                {
                    case nameof(FilterRgbPresetAdministrationViewModel.CurrentColorPickerMode):
                    case nameof(FilterRgbPresetAdministrationViewModel.PreviewAvailable):
                        break;
                    default:
                        CopyDataFromViewModelToSetting<LantavoScanFilterChainColor>(ref this._interlockedColor, filterChain => this.ScanSetting.FilterChainColor = filterChain, this.FilterRgbPresetAdministrationViewModel.CopyDataFromViewModelToItem);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Gray edits rebuild FilterChainMono under _interlockedGray, which leaves the black editor
        /// free to be refreshed from the new chain.
        /// </summary>
        private void FilterGrayPresetAdministrationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (base.ScanSetting == null)
            {
                return;
            }

            try
            {
                switch (e.PropertyName)
                {
                    // nameof yields only the member name, so these RGB names match any gray editor
                    // property of the same name. ControlIsEnabled is ignored here as well.
                    case nameof(FilterRgbPresetAdministrationViewModel.CurrentColorPickerMode):
                    case nameof(FilterRgbPresetAdministrationViewModel.PreviewAvailable):
                    case nameof(FilterGrayPresetAdministrationViewModel.ControlIsEnabled):
                        break;
                    default:
                        CopyDataFromViewModelToSetting<LantavoScanFilterChainMono>(ref this._interlockedGray, filterChain => this.ScanSetting.FilterChainMono = filterChain, this.FilterGrayPresetAdministrationViewModel.CopyDataFromViewModelToItem);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Black edits write both the mono chain and, in place, ScannerSettingMonochrome, each
        /// under _interlockedBlack in turn. ControlIsEnabled is set by This_PropertyChanged from
        /// IsTemplate and is skipped.
        /// </summary>
        private void FilterBlackPresetAdministrationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (base.ScanSetting == null)
            {
                return;
            }

            try
            {
                switch (e.PropertyName)
                {
                    case nameof(FilterBlackPresetAdministrationViewModel.ControlIsEnabled):
                        break;
                    default:
                        CopyDataFromViewModelToSetting<LantavoScanFilterChainMono>(ref this._interlockedBlack, filterChain => this.ScanSetting.FilterChainMono = filterChain, this.FilterBlackPresetAdministrationViewModel.CopyDataFromViewModelToItem);
                        // A null ScannerSettingMonochrome makes this call return without any
                        // change.
                        CopyDataFromViewModelToSetting(ref this._interlockedBlack, this.ScanSetting.ScannerSettingMonochrome);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Checking a preset applies it to ScanSetting and re-runs the adjustment so the check
        /// marks match the new setting. It then replays a whole-setting change so the editors and
        /// the preset list pick up the new values.
        /// </summary>
        private void CheckableScanQualityPreset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(LantavoCheckablePreset<LantavoScanQualityPreset>.IsChecked):
                        var checkableScanQualityPreset = sender as LantavoCheckablePreset<LantavoScanQualityPreset>;
                        if (checkableScanQualityPreset != null)
                        {
                            if (checkableScanQualityPreset.IsChecked)
                            {
                                checkableScanQualityPreset.Value.ApplySettingTo(ScanSetting);
                                AdjustScanQualityPresetIsChecked();
                                This_ScanSettingChanged(this, new PropertyChangedEventArgs(string.Empty));
                            }
                            else
                            {
                                // Outside an adjustment pass, an unchecked item is checked again
                                // at once, so the user cannot clear the current preset directly.
                                lock (_lockAdjustingIsChecked)
                                {
                                    if (!_isAdjustingIsChecked)
                                    {
                                        checkableScanQualityPreset.IsChecked = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Any sender other than a checkable scan quality preset is traced
                            // rather than thrown.
                            LantavoTracer.TraceThisCannotHappen("Unexpected sender: {0}.", sender.GetTypeRepresentation());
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
        /// In templates the black editor is enabled and previews are off. Outside templates the
        /// black editor is disabled and previews depend on the selection having children.
        /// </summary>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(IsTemplate):
                        var previewAvailable = SelectedItemsHolder.HasChildren && !IsTemplate;
                        FilterBlackPresetAdministrationViewModel.ControlIsEnabled = IsTemplate;
                        FilterRgbPresetAdministrationViewModel.PreviewAvailable = previewAvailable;
                        FilterGrayPresetAdministrationViewModel.PreviewAvailable = previewAvailable;
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Changes to the provider's list refilter and re-check the presets. With no job item or
        /// ScanSetting, the current list is kept.
        /// </summary>
        private void ScanQualityPresetProviderActiveListEntries_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                UpdateFilteredScanQualityPresets();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Each picker mode queues a histogram calculation for the current job area and the
        /// requested rectangle. The callback dispatches the matching correction at normal priority
        /// without awaiting it. The setting that is corrected is the one reached through the area
        /// handed to the callback, not this view model's ScanSetting. The RGB editor supports
        /// black, white and gray points, and any other mode is traced as a warning.
        /// </summary>
        private void FilterRgbPresetAdministrationViewModel_ColorPickerRequested(object sender, LantavoColorPickerEventArgs e)
        {
            try
            {
                switch (e.Mode)
                {
                    case LantavoColorPickerMode.BlackPointColorPicker:
                        _filterChainManager.EnqueueColorPickerCalculation(base.GetCurrentJobAreaFromSelection(false), e.Rectangle, (LantavoHistogram histogram, LantavoJobArea area) =>
                        {
                            LantavoDispatcherHelper.RunNormalPriorityAsync(() => LantavoFilterChainManager.ApplyColorPickerRgbBlackPoint(histogram, area.JobPage.JobFile.ScanSetting));
                        });
                        break;

                    case LantavoColorPickerMode.WhitePointColorPicker:
                        _filterChainManager.EnqueueColorPickerCalculation(base.GetCurrentJobAreaFromSelection(false), e.Rectangle, (LantavoHistogram histogram, LantavoJobArea area) =>
                        {
                            LantavoDispatcherHelper.RunNormalPriorityAsync(() => LantavoFilterChainManager.ApplyColorPickerRgbWhitePoint(histogram, area.JobPage.JobFile.ScanSetting));
                        });
                        break;

                    case LantavoColorPickerMode.GrayPointColorPicker:
                        _filterChainManager.EnqueueColorPickerCalculation(base.GetCurrentJobAreaFromSelection(false), e.Rectangle, (LantavoHistogram histogram, LantavoJobArea area) =>
                        {
                            LantavoDispatcherHelper.RunNormalPriorityAsync(() => LantavoFilterChainManager.ApplyColorPickerGrayCorrection(histogram, area.JobPage.JobFile.ScanSetting));
                        });
                        break;

                    default:
                        LantavoTracer.TraceWarning("Unexpected color picker moder {0}", e.Mode);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// The gray editor's picker supports only black and white points, so a gray-point request
        /// falls to the default branch and is only traced.
        /// </summary>
        private void FilterGrayPresetAdministrationViewModel_ColorPickerRequested(object sender, LantavoColorPickerEventArgs e)
        {
            try
            {
                switch (e.Mode)
                {
                    case LantavoColorPickerMode.BlackPointColorPicker:
                        _filterChainManager.EnqueueColorPickerCalculation(base.GetCurrentJobAreaFromSelection(false), e.Rectangle, (LantavoHistogram histogram, LantavoJobArea area) =>
                        {
                            LantavoDispatcherHelper.RunNormalPriorityAsync(() => LantavoFilterChainManager.ApplyColorPickerGrayBlackPoint(histogram, area.JobPage.JobFile.ScanSetting));
                        });
                        break;

                    case LantavoColorPickerMode.WhitePointColorPicker:
                        _filterChainManager.EnqueueColorPickerCalculation(base.GetCurrentJobAreaFromSelection(false), e.Rectangle, (LantavoHistogram histogram, LantavoJobArea area) =>
                        {
                            LantavoDispatcherHelper.RunNormalPriorityAsync(() => LantavoFilterChainManager.ApplyColorPickerGrayWhitePoint(histogram, area.JobPage.JobFile.ScanSetting));
                        });
                        break;

                    default:
                        LantavoTracer.TraceWarning("Unexpected color picker moder {0}", e.Mode);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Detaches every handler the constructor attached before calling the base cleanup.
        /// Afterwards the provider, feature manager and editors no longer reach this view model
        /// through those events.
        /// </summary>
        public override void Cleanup()
        {
            _featureManager.FeaturesChanged -= FeatureManager_FeaturesChanged;

            this._scanQualityPresetProvider.ActiveListEntries.CollectionChanged -= ScanQualityPresetProviderActiveListEntries_CollectionChanged;
            ScanQualityPresetsWrapper.PropertyChanged -= ScanQualityPresetsWrapper_PropertyChanged;
            PropertyChanged -= This_PropertyChanged;
            ScanSettingChanged -= This_ScanSettingChanged;

            base.SelectedItemsHolder.PropertyChanged -= SelectedItemsHolder_PropertyChanged;
            FilterRgbPresetAdministrationViewModel.PropertyChanged -= FilterRgbPresetAdministrationViewModel_PropertyChanged;
            FilterRgbPresetAdministrationViewModel.ColorPickerRequested -= FilterRgbPresetAdministrationViewModel_ColorPickerRequested;
            FilterGrayPresetAdministrationViewModel.PropertyChanged -= FilterGrayPresetAdministrationViewModel_PropertyChanged;
            FilterGrayPresetAdministrationViewModel.ColorPickerRequested -= FilterGrayPresetAdministrationViewModel_ColorPickerRequested;
            FilterBlackPresetAdministrationViewModel.PropertyChanged -= FilterBlackPresetAdministrationViewModel_PropertyChanged;

            base.Cleanup();
        }
    }
}
