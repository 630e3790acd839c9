/*
 * Keeps the original-size part of the current scan setting in step with the ribbon: which
 * page-size preset is checked, its orientation, and a custom width and length kept within the
 * active scanner's limits. The provider's active page sizes are mirrored into a local list, and a
 * synchronized holder wraps each one as a checkable preset. Changes to the setting come in through
 * ScanSettingChanged and are pulled into the view by UpdateFromScanSetting. Changes made in the
 * view go back into ScanSetting.ScanSize from the preset handler and This_PropertyChanged. The
 * constructor subscribes to four event sources, and Cleanup must run to detach them again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.DorraRo;
using De.DorraRo.Model;
using GalaSoft.MvvmLight.Command;
using Ninject;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    /// <summary>
    /// This class is the viewmodel behind the <see cref="View.LantavoRibbonGroupOriginalSetting"/> view.
    /// </summary>
    public class LantavoRibbonGroupOriginalSettingViewModel : LantavoJobScanSettingHolderViewModelBase
    {
        #region private fields

        /// <summary>
        /// Local mirror of the provider's active page sizes, merged by UpdateSelectablePageSizes;
        /// it is the wrapper's SourceItems, so presets are built from its entries.
        /// </summary>
        private readonly LantavoObservableCollection<LantavoPageSizeHelper> _selectablePageSizes = new LantavoObservableCollection<LantavoPageSizeHelper>();
        private readonly ILantavoPageSizeProvider _pageSizeProvider;
        /// <summary>
        /// Held while AdjustPageSizeIsChecked rewrites the checked states. Monitor locks are
        /// reentrant, so when that loop triggers CheckablePageSize_PropertyChanged on the same
        /// thread, the lock there does not block.
        /// </summary>
        private readonly object _lockAdjustingIsChecked = new object();
        /// <summary>
        /// True only during the loop in AdjustPageSizeIsChecked, so that unchecking done there is
        /// not undone by CheckablePageSize_PropertyChanged re-checking the preset.
        /// </summary>
        private bool _isAdjustingIsChecked;
        private LantavoOrientation _selectedPageSizeOrientation = LantavoOrientation.Portrait;
        private readonly ILantavoScannerController _scannerController;
        private readonly ILantavoScanController _scanController;

        #endregion

        #region public properties

        #region ScanLength

        /// <summary>
        /// The <see cref="CustomScanLength" /> property's name.
        /// </summary>
        public const string CustomScanLengthPropertyName = "CustomScanLength";

        /// <summary>
        /// Kept between MinimumScanLength and MaximumScanLength when scanner limits are applied;
        /// This_PropertyChanged copies it into ScanSize.Height only in CustomSize mode.
        /// </summary>
        private double _customScanLength;

        /// <summary>
        /// Sets and gets the CustomScanLength property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double CustomScanLength
        {
            get
            {
                return _customScanLength;
            }

            set
            {
                // The equality guard matters: each raised change runs This_PropertyChanged, which
                // may write into ScanSetting.ScanSize.
                if (_customScanLength == value)
                {
                    return;
                }
                _customScanLength = value;
                RaisePropertyChanged(CustomScanLengthPropertyName);
            }
        }


        #endregion

        #region ScanWidth

        /// <summary>
        /// The <see cref="CustomScanWidth" /> property's name.
        /// </summary>
        public const string CustomScanWidthPropertyName = "CustomScanWidth";

        /// <summary>
        /// Mirrors the custom length: clamped to the width limits and copied into ScanSize.Width
        /// only in CustomSize mode.
        /// </summary>
        private double _customScanWidth;

        /// <summary>
        /// Sets and gets the CustomScanWidth property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double CustomScanWidth
        {
            get
            {
                return _customScanWidth;
            }

            set
            {
                if (_customScanWidth == value)
                {
                    return;
                }
                _customScanWidth = value;
                RaisePropertyChanged(CustomScanWidthPropertyName);
            }
        }


        #endregion

        #region MaximumScanWidth

        /// <summary>
        /// The <see cref="MaximumScanWidth" /> property's name.
        /// </summary>
        public const string MaximumScanWidthPropertyName = "MaximumScanWidth";

        /// <summary>
        /// Used both to clamp the custom width and to decide landscape: a page fits landscape only
        /// if its longer side is no more than this width.
        /// </summary>
        private double _maximumScanWidth;

        /// <summary>
        /// Sets and gets the MaximumScanWidth property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double MaximumScanWidth
        {
            get
            {
                return _maximumScanWidth;
            }

            set
            {
                if (_maximumScanWidth == value)
                {
                    return;
                }
                _maximumScanWidth = value;
                RaisePropertyChanged(MaximumScanWidthPropertyName);
            }
        }

        #endregion

        #region MaximumScanLength

        /// <summary>
        /// The <see cref="MaximumScanLength" /> property's name.
        /// </summary>
        public const string MaximumScanLengthPropertyName = "MaximumScanLength";

        private double _maximumScanLength;

        /// <summary>
        /// Sets and gets the MaximumScanLength property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double MaximumScanLength
        {
            get
            {
                return _maximumScanLength;
            }

            set
            {
                if (_maximumScanLength == value)
                {
                    return;
                }
                _maximumScanLength = value;
                RaisePropertyChanged(MaximumScanLengthPropertyName);
            }
        }

        #endregion

        #region MinimumScanWidth

        /// <summary>
        /// The <see cref="MinimumScanWidth" /> property's name.
        /// </summary>
        public const string MinimumScanWidthPropertyName = "MinimumScanWidth";

        private double _minimumScanWidth;

        /// <summary>
        /// Sets and gets the MinimumScanWidth property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double MinimumScanWidth
        {
            get
            {
                return _minimumScanWidth;
            }

            set
            {
                if (_minimumScanWidth == value)
                {
                    return;
                }
                _minimumScanWidth = value;
                RaisePropertyChanged(MinimumScanWidthPropertyName);
            }
        }

        #endregion

        #region MinimumScanLength

        /// <summary>
        /// The <see cref="MinimumScanLength" /> property's name.
        /// </summary>
        public const string MinimumScanLengthPropertyName = "MinimumScanLength";

        private double _minimumScanLength;

        /// <summary>
        /// Sets and gets the MinimumScanLength property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double MinimumScanLength
        {
            get
            {
                return _minimumScanLength;
            }

            set
            {
                if (_minimumScanLength == value)
                {
                    return;
                }
                _minimumScanLength = value;
                RaisePropertyChanged(MinimumScanLengthPropertyName);
            }
        }

        #endregion

        #region SelectedPageSizeOrientation

        /// <summary>
        /// The <see cref="SelectedPageSizeOrientation" /> property's name.
        /// </summary>
        public const string SelectedPageSizeOrientationPropertyName = "SelectedPageSizeOrientation";

        /// <summary>
        /// Sets and gets the SelectedPageSizeOrientation property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public LantavoOrientation SelectedPageSizeOrientation
        {
            get
            {
                return _selectedPageSizeOrientation;
            }

            set
            {
                if (_selectedPageSizeOrientation == value)
                {
                    return;
                }
                _selectedPageSizeOrientation = value;
                RaisePropertyChanged(SelectedPageSizeOrientationPropertyName);
            }
        }

        #endregion

        #region PageSizeOrientationLandscapeAllowed

        /// <summary>
        /// The <see cref="PageSizeOrientationLandscapeAllowed" /> property's name.
        /// </summary>
        public const string PageSizeOrientationLandscapeAllowedPropertyName = "PageSizeOrientationLandscapeAllowed";

        /// <summary>
        /// Derived from the checked preset and MaximumScanWidth; when it turns false, Landscape is
        /// switched back to Portrait.
        /// </summary>
        private bool _pageSizeOrientationLandscapeAllowed;

        /// <summary>
        /// Sets and gets the PageSizeOrientationLandscapeAllowed property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool PageSizeOrientationLandscapeAllowed
        {
            get
            {
                return _pageSizeOrientationLandscapeAllowed;
            }

            private set
            {
                if (_pageSizeOrientationLandscapeAllowed == value)
                {
                    return;
                }
                _pageSizeOrientationLandscapeAllowed = value;
                RaisePropertyChanged(PageSizeOrientationLandscapeAllowedPropertyName);
            }
        }

        #endregion

        #region SelectablePageSizesWrapper

        /// <summary>
        /// Holds the page sizes as checkable presets; AdjustPageSizeIsChecked sets its SelectedItem
        /// to the checked one, or to null when none matches.
        /// </summary>
        private readonly LantavoSynchronizedCollectionHolder<LantavoPageSizeHelper, LantavoCheckablePreset<LantavoPageSizeHelper>> _selectablePageSizesWrapper;

        /// <summary>
        /// The wrapper that holds the page sizes as checkable values.
        /// </summary>
        public LantavoSynchronizedCollectionHolder<LantavoPageSizeHelper, LantavoCheckablePreset<LantavoPageSizeHelper>> SelectablePageSizesWrapper
        {
            get
            {
                return _selectablePageSizesWrapper;
            }
        }


        #endregion

        #region SetScanModeCommand

        private RelayCommand<LantavoCutMode> _setScanModeCommand;

        /// <summary>
        /// Returns an instance of RelayCommand, which represents the command for changing the scan mode.
        /// </summary>
        public RelayCommand<LantavoCutMode> SetScanModeCommand
        {
            get
            {
                // Created on first access; it can execute only while ScanSetting is not null, and
                // UpdateFromScanSetting raises CanExecuteChanged to refresh that.
                return
                    _setScanModeCommand ?? (_setScanModeCommand = new RelayCommand<LantavoCutMode>((templateId) =>
                        {
                            try
                            {
                                // Automatic height and width are turned on only for Intelligent
                                // and off for every other mode.
                                ScanSetting.ScanMode = templateId;
                                ScanSetting.AutomaticHeight = templateId == LantavoCutMode.Intelligent;
                                ScanSetting.AutomaticWidth = templateId == LantavoCutMode.Intelligent;
                                switch (templateId)
                                {
                                    // Original takes the checked preset in the selected
                                    // orientation; if nothing is checked, a newly constructed size
                                    // is written instead.
                                    case LantavoCutMode.Original:
                                        ScanSetting.ScanSize.UpdateFrom(CurrentSelectedScanSize());
                                        break;
                                    case LantavoCutMode.CustomSize:
                                        // CustomSize writes the current custom fields; any other
                                        // mode leaves ScanSize as it is.
                                        ScanSetting.ScanSize.Update(CustomScanWidth, CustomScanLength);
                                        break;
                                }
                            }
                            catch (Exception exc)
                            {
                                // Failures are only traced, so a failed command leaves the setting
                                // partly updated.
                                LantavoTracer.TraceException(exc);
                            }
                        }, (templateId) => ScanSetting != null));
            }
        }

        #endregion

        #endregion

        #region constructor

        /// <summary>Initializes a new instance of the <see cref="LantavoRibbonGroupOriginalSettingViewModel"/> class.</summary>
        [Inject]
        public LantavoRibbonGroupOriginalSettingViewModel(ILantavoProviders providers, ILantavoScannerController scannerController, ILantavoScanController scanController) : base(providers)
        {
            // The base constructor has already received providers before this check runs.
            if (providers == null)
                throw new ArgumentNullException("providers");
            if (scannerController == null)
                throw new ArgumentNullException("scannerController");
            if (scanController == null)
                throw new ArgumentNullException("scanController");
            _scannerController = scannerController;
            _scanController = scanController;
            

            // The page size provider is required because the selectable list and its change events
            // come from it.
            if (providers.PageSizeProvider == null)
                throw new ArgumentException("PageSizeProvider");
            _pageSizeProvider = providers.PageSizeProvider;
            // Later page size changes arrive through this event; entries already present are
            // taken over once the wrapper is set up.
            _pageSizeProvider.PageSizeHelperProvider.ActiveListEntries.CollectionChanged += PageSizeProviderActiveListEntries_CollectionChanged;

            // The holder gets three delegates: build a checkable preset from a page size, read the
            // page size back, and clean up a preset by detaching the handler that
            // ConvertFromPageSize attached.
            _selectablePageSizesWrapper = new LantavoSynchronizedCollectionHolder<LantavoPageSizeHelper, LantavoCheckablePreset<LantavoPageSizeHelper>>(ConvertFromPageSize, ConvertToPageSize, CleanPageSize);
            _selectablePageSizesWrapper.SourceItems = _selectablePageSizes;
            UpdateSelectablePageSizes();

            _scannerController.PropertyChanged += ScannerController_PropertyChanged;
            // The limits are written to the backing fields, so no PropertyChanged is raised here.
            // The custom values are then clamped; with minimum 50, maximum 300 and a custom value
            // of 0, Max(50, 0) gives 50 and Min(300, 50) gives 50.
            if (_scannerController.ActiveScanner != null)
            {
                _maximumScanWidth = _scannerController.ActiveScanner.MaximumSize.X;
                _maximumScanLength = _scannerController.ActiveScanner.MaximumSize.Y;
                _minimumScanWidth = _scannerController.ActiveScanner.MinimumSize.X;
                _minimumScanLength = _scannerController.ActiveScanner.MinimumSize.Y;
                _customScanLength = Math.Min(MaximumScanLength, Math.Max(MinimumScanLength, _customScanLength));
                _customScanWidth = Math.Min(MaximumScanWidth, Math.Max(MinimumScanWidth, _customScanWidth));
            }

            // These subscriptions come after all fields are set; UpdateFromScanSetting then pulls
            // in the initial state and needs the wrapper to exist already.
            PropertyChanged += This_PropertyChanged;
            ScanSettingChanged += This_ScanSettingChanged;
            UpdateFromScanSetting();
        }


        #endregion

        #region private methods

        /// <summary>
        /// Pulls the scan setting into the view: checked preset, custom values (only in CustomSize
        /// mode) and orientation. With no ScanSetting, only the presets are re-adjusted and the
        /// command is refreshed.
        /// </summary>
        private void UpdateFromScanSetting()
        {
            // The orientation is read before the presets are adjusted, because checking a preset
            // can run CheckablePageSize_PropertyChanged, which rewrites ScanSize.
            var pageSizeOrientation = LantavoOrientation.Portrait;
            if (ScanSetting != null)
                pageSizeOrientation = ScanSetting.ScanSize.Orientation;
            AdjustPageSizeIsChecked();
            if (ScanSetting != null)
            {
                if(ScanSetting.ScanMode == LantavoCutMode.CustomSize)
                {
                    // Out-of-range values are clamped: a height of 500 with a maximum length of
                    // 432 gives 432.
                    CustomScanLength = Math.Min(MaximumScanLength, Math.Max(MinimumScanLength, ScanSetting.ScanSize.Height));
                    CustomScanWidth = Math.Min(MaximumScanWidth, Math.Max(MinimumScanWidth, ScanSetting.ScanSize.Width));
                }
                // A real change here runs This_PropertyChanged, which writes the checked preset
                // back into ScanSize in this orientation.
                SelectedPageSizeOrientation = pageSizeOrientation;
            }
            SetScanModeCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Builds the checkable preset for one page size. Its second argument is the local entry
        /// matching the current ScanSize within 0.01 in either orientation; for example, a 210x297
        /// entry matches a setting of 297x210.
        /// </summary>
        private LantavoCheckablePreset<LantavoPageSizeHelper> ConvertFromPageSize(LantavoPageSizeHelper PageSize)
        {
            LantavoPageSizeHelper equalPageSize = null;
            if (ScanSetting != null)
            {
                var size = ScanSetting.ScanSize;
                // try to match the exact page size - or use turned orientation
                equalPageSize = _selectablePageSizes.FirstOrDefault(x => x.Width.AlmostEquals(size.Width, 0.01) &&
                                                                                        x.Height.AlmostEquals(size.Height, 0.01) ||
                                                      (x.Width.AlmostEquals(size.Height, 0.01) && x.Height.AlmostEquals(size.Width, 0.01)));
            }
            var ret = new LantavoCheckablePreset<LantavoPageSizeHelper>(PageSize, equalPageSize);
            ret.PropertyChanged += CheckablePageSize_PropertyChanged;
            return ret;
        }

        /// <summary>
        /// Reverse conversion for the holder: unwraps the page size.
        /// </summary>
        private LantavoPageSizeHelper ConvertToPageSize(LantavoCheckablePreset<LantavoPageSizeHelper> checkablePageSize)
        {
            return checkablePageSize.Value;
        }

        /// <summary>
        /// Undoes the subscription made in ConvertFromPageSize so that removed presets no longer
        /// reach CheckablePageSize_PropertyChanged.
        /// </summary>
        private void CleanPageSize(LantavoPageSizeHelper PageSize, LantavoCheckablePreset<LantavoPageSizeHelper> checkablePageSize)
        {
            checkablePageSize.PropertyChanged -= CheckablePageSize_PropertyChanged;
        }

        /// <summary>
        /// Re-derives which preset is checked from ScanSetting.ScanSize, using the same
        /// either-orientation match as ConvertFromPageSize. When nothing matches, a warning is
        /// traced and SelectedItem stays null.
        /// </summary>
        private void AdjustPageSizeIsChecked()
        {
            lock (_lockAdjustingIsChecked)
            {
                _selectablePageSizesWrapper.SelectedItem = null;

                LantavoPageSizeHelper equalPageSize = null;
                if (ScanSetting != null)
                {
                    var size = ScanSetting.ScanSize;
                    // try to match the exact page size - or use turned orientation
                    equalPageSize = _selectablePageSizes.FirstOrDefault(x => x.Width.AlmostEquals(size.Width, 0.01) &&
                                                                                            x.Height.AlmostEquals(size.Height, 0.01) ||
                                                          (x.Width.AlmostEquals(size.Height, 0.01) && x.Height.AlmostEquals(size.Width, 0.01)));
                    if (equalPageSize == null)
                    {
                        LantavoTracer.TraceWarning("No page size found for size {0}x{1}", size.Width, size.Height);
                    }
                }

                // While the flag is set, unchecking caused by AdjustIsChecked is not reverted by
                // the preset handler.
                _isAdjustingIsChecked = true;
                foreach (var checkableSize in _selectablePageSizesWrapper.Items)
                {
                    checkableSize.AdjustIsChecked(equalPageSize);
                    if (checkableSize.IsChecked)
                    {
                        // When more than one preset ends up checked, the last one in Items becomes
                        // SelectedItem.
                        _selectablePageSizesWrapper.SelectedItem = checkableSize;
                    }
                }
                _isAdjustingIsChecked = false;
            }
        }

        /// <summary>
        /// Merges the provider's current list into the local one without rebuilding it. With local
        /// [A, B] and provider [B, C]: A is removed; B is kept and taken off the copy so it is not
        /// added twice; C is appended, giving [B, C]. New entries go to the end, so the local order
        /// can differ from the provider's.
        /// </summary>
        private void UpdateSelectablePageSizes()
        {
            var listProviderEntries = _pageSizeProvider.PageSizeHelperProvider.ActiveListEntries.ToList();
            if (listProviderEntries != null)
            {
                foreach (var item in _selectablePageSizes.ToList())
                {
                    if (!listProviderEntries.Contains(item))
                        _selectablePageSizes.Remove(item);
                    else 
                        listProviderEntries.Remove(item);
                }
                foreach (var item in listProviderEntries)
                {
                    _selectablePageSizes.Add(item);
                }
            }
        }

        /// <summary>
        /// Size of the first checked preset in the selected orientation, or a newly constructed
        /// size when none is checked.
        /// </summary>
        private LantavoMillimeterSize CurrentSelectedScanSize()
        {
            var returnSize = new LantavoMillimeterSize();
            var selectedCheckablePageSize = _selectablePageSizesWrapper.Items.FirstOrDefault(x => x.IsChecked);
            if (selectedCheckablePageSize != null)
            {
                returnSize = CurrentSelectedScanSize(selectedCheckablePageSize.Value);
            }
            return returnSize;
        }

        /// <summary>
        /// Orders the preset's sides by orientation: 297x210 becomes 210x297 for Portrait and
        /// 297x210 for Landscape. Any other orientation value, or a null preset, returns the new
        /// size unchanged.
        /// </summary>
        private LantavoMillimeterSize CurrentSelectedScanSize(LantavoPageSizeHelper value)
        {
            var returnSize = new LantavoMillimeterSize();
            if (value != null)
            {
                switch (SelectedPageSizeOrientation)
                {
                    case LantavoOrientation.Portrait:
                        returnSize.Width = Math.Min(value.Width, value.Height);
                        returnSize.Height = Math.Max(value.Width, value.Height);
                        break;
                    case LantavoOrientation.Landscape:
                        returnSize.Width = Math.Max(value.Width, value.Height);
                        returnSize.Height = Math.Min(value.Width, value.Height);
                        break;
                }
            }
            return returnSize;
        }

        #endregion

        #region private event handlers

        /// <summary>
        /// Reacts only to IsChecked. When a preset becomes checked, its size is written into
        /// ScanSetting and the checked states are re-derived. When one becomes unchecked outside
        /// AdjustPageSizeIsChecked, it is checked again, so clicking the checked preset cannot
        /// clear the selection.
        /// </summary>
        private void CheckablePageSize_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "IsChecked")
                {
                    var checkable = sender as LantavoCheckablePreset<LantavoPageSizeHelper>;
                    if (checkable != null)
                    {
                        if (checkable.IsChecked)
                        {
                            // Example: a 210x297 page on a scanner with maximum width 216 has
                            // longer side 297 > 216, so Landscape is not allowed and the
                            // orientation falls back to Portrait.
                            PageSizeOrientationLandscapeAllowed = Math.Max(checkable.Value.Width, checkable.Value.Height) <= MaximumScanWidth;
                            if (!PageSizeOrientationLandscapeAllowed)
                            {
                                if (SelectedPageSizeOrientation == LantavoOrientation.Landscape)
                                {
                                    SelectedPageSizeOrientation = LantavoOrientation.Portrait;
                                }
                            }
                            // Uses the preset that was just checked rather than the first checked
                            // one in Items, which may still be the previous one at this point.
                            ScanSetting.ScanSize.UpdateFrom(CurrentSelectedScanSize(checkable.Value));
                            AdjustPageSizeIsChecked();
                        }
                        else
                        {
                            lock (_lockAdjustingIsChecked)
                            {
                                if (!_isAdjustingIsChecked)
                                {

                                    checkable.IsChecked = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached only when the sender is not a checkable page-size preset.
                        LantavoTracer.TraceThisCannotHappen(
                            "Unexpected sender: {0}.",
                            sender.GetTypeRepresentation());
                    }
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// An empty property name is treated as a change to the whole setting, so the page size
        /// list is re-merged as well. A ScanSize change only pulls the size state; other names are
        /// ignored.
        /// </summary>
        private void This_ScanSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(e.PropertyName))
                {
                    UpdateSelectablePageSizes();
                    UpdateFromScanSetting();
                }
                else
                {
                    if (e.PropertyName == "ScanSize")
                    {
                        UpdateFromScanSetting();
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Pushes view changes into ScanSetting. Custom values are written only in CustomSize mode.
        /// A new MaximumScanWidth re-evaluates whether landscape is allowed. A new orientation
        /// re-applies the checked preset. Changes to the other limits trigger nothing here.
        /// </summary>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case CustomScanLengthPropertyName:
                        if (ScanSetting != null && ScanSetting.ScanMode == LantavoCutMode.CustomSize)
                        {
                            ScanSetting.ScanSize.Height = CustomScanLength;
                        }
                        break;
                    case CustomScanWidthPropertyName:
                        if (ScanSetting != null && ScanSetting.ScanMode == LantavoCutMode.CustomSize)
                        {
                            ScanSetting.ScanSize.Width = CustomScanWidth;
                        }
                        break;
                    case MaximumScanWidthPropertyName:
                        var activeEntry = SelectablePageSizesWrapper.Items.FirstOrDefault(x => x.IsChecked);
                        if (activeEntry != null)
                        {
                            PageSizeOrientationLandscapeAllowed = Math.Max(activeEntry.Value.Width, activeEntry.Value.Height) <= MaximumScanWidth;
                            if (!PageSizeOrientationLandscapeAllowed && SelectedPageSizeOrientation == LantavoOrientation.Landscape)
                            {
                                SelectedPageSizeOrientation = LantavoOrientation.Portrait;
                            }
                        }
                        break;
                    case SelectedPageSizeOrientationPropertyName:
                        var size = CurrentSelectedScanSize();
                        // A size with no positive area is not written, so the current ScanSize is
                        // kept.
                        if (size.Area > 0)
                        {
                            if (ScanSetting != null)
                            {
                                ScanSetting.ScanSize.UpdateFrom(size);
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

        /// <summary>
        /// Keeps the local list in step with the provider; checked states are not re-derived here.
        /// </summary>
        private void PageSizeProviderActiveListEntries_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                UpdateSelectablePageSizes();
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Limits are set through the properties, so their change events fire; MaximumScanWidth,
        /// for example, re-checks landscape. The custom values are clamped only after all four
        /// limits are updated, and in CustomSize mode a changed value flows into ScanSize. When the
        /// active scanner becomes null, the old limits stay in place.
        /// </summary>
        private void ScannerController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "ActiveScanner")
                {
                    if (_scannerController.ActiveScanner != null)
                    {
                        MaximumScanWidth = _scannerController.ActiveScanner.MaximumSize.X;
                        MaximumScanLength = _scannerController.ActiveScanner.MaximumSize.Y;
                        MinimumScanWidth = _scannerController.ActiveScanner.MinimumSize.X;
                        MinimumScanLength = _scannerController.ActiveScanner.MinimumSize.Y;
                        CustomScanLength = Math.Min(MaximumScanLength, Math.Max(MinimumScanLength, CustomScanLength));
                        CustomScanWidth = Math.Min(MaximumScanWidth, Math.Max(MinimumScanWidth, CustomScanWidth));
                    }
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        #endregion

 /// <summary>
 /// Detaches the four subscriptions made in the constructor before the base cleanup runs; the
 /// handlers on individual presets are removed only through CleanPageSize.
 /// </summary>
 public override void Cleanup()
        {
            _pageSizeProvider.PageSizeHelperProvider.ActiveListEntries.CollectionChanged -= PageSizeProviderActiveListEntries_CollectionChanged;
            PropertyChanged -= This_PropertyChanged;
            ScanSettingChanged -= This_ScanSettingChanged;
            _scannerController.PropertyChanged -= ScannerController_PropertyChanged;


            base.Cleanup();
        }
    }
}
