/*
 * Keeps the cut-mode ribbon's local state in step with the placement and scaling settings of the
 * selected job items: the cut mode, the roll width and cut length, the landscape flag and its
 * matching page size ids, the scale factor, auto-scale and a media-size calculator. Changes flow
 * both ways. Events from the selected-items holder and from its placement and scaling settings
 * update the local properties. Changes to the local properties reach Own_PropertyChanged, which
 * writes them back through SetPlacement and SetScaling, but only for copy or scan jobs. Two guards
 * stop the loop: UpdateScaling, UpdateCurrentCutMode and UpdateCutModeIsLandscape detach
 * Own_PropertyChanged while they load values from the holder, and SetPlacement and SetScaling
 * raise _changing so the setting handlers skip the echoes of their own writes. Cleanup releases
 * the subscriptions made in the constructor and the one on the last job item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using De.DorraRo;
using De.DorraRo.Localization;
using De.DorraRo.Model;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Printer;
using GalaSoft.MvvmLight.Command;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    /// <summary>
    /// LantavoRibbonGroupCutModeViewModel is the ViewModel for the CutMode RibbonGroup and derived visual controls.
    /// </summary>
    public class LantavoRibbonGroupCutModeViewModel : LantavoJobSelectedItemsHolderViewModelBase
    {
        /// <summary>
        /// True only while SetPlacement or SetScaling write to the holder's settings.
        /// UnitaryPlacementSetting_PropertyChanged and UnitaryScalingSetting_PropertyChanged check
        /// it to ignore the change events those writes raise. It is reset in a finally block, so an
        /// exception during a write does not leave the handlers muted.
        /// </summary>
        private bool _changing;

        /// <summary>
        /// The job item whose PropertyChanged is currently handled by JobItem_PropertyChanged.
        /// SelectedItemsHolder_SelectedItemsChanged swaps the subscription when the selection moves
        /// to another job, and Cleanup removes the last one.
        /// </summary>
        private LantavoJobItem _lastJobItem;

        /// <summary>
        /// <see cref="List{T}"/>s with <see cref="LantavoMediaSize"/>s for <see cref="LantavoMediaSizeGroup"/>.
        /// </summary>
        private Dictionary<LantavoMediaSizeGroup, List<LantavoMediaSize>> _mediaSizes;

        /// <summary>
        /// Determine if selected job item is a copy job.
        /// </summary>
        private bool _isCopyJob;

        #region Properties

        #region CurrentCutMode, (Changed)

        /// <summary>
        /// The <see cref="CurrentCutMode" /> property's name.
        /// </summary>
        public const string CurrentCutModePropertyName = "CurrentCutMode";

        private LantavoCutMode _currentCutMode;

        /// <summary>
        /// Gets the CurrentCutMode property.
        /// </summary>
        public LantavoCutMode CurrentCutMode
        {
            get
            {
                return _currentCutMode;
            }

            set
            {
                // The equality guard matters beyond saving a notification: each raised change
                // reaches Own_PropertyChanged, which pushes placement to the holder, so
                // re-assigning the same mode must not trigger a write.
                if (_currentCutMode == value)
                {
                    return;
                }

                _currentCutMode = value;
                // Unless the handler is detached, as in UpdateCurrentCutMode, this notification
                // makes Own_PropertyChanged call SetPlacement with the new mode.
                RaisePropertyChanged(CurrentCutModePropertyName);
            }
        }

        #endregion

        #region CutModeIsLandscape, (Changed)

        /// <summary>
        /// The <see cref="CutModeIsLandscape" /> property's name.
        /// </summary>
        public const string CutModeIsLandscapePropertyName = "CutModeIsLandscape";

        private bool _cutModeIsLandscape;

        /// <summary>
        /// Gets the CutModeIsLandscape property.
        /// </summary>
        public bool CutModeIsLandscape
        {
            get
            {
                return _cutModeIsLandscape;
            }

            set
            {
                if (_cutModeIsLandscape == value)
                {
                    return;
                }

                _cutModeIsLandscape = value;
                // The flag decides between PageSizeIdForLandscape and PageSizeIdForPortrait in
                // SetPlacement, and a change makes Own_PropertyChanged call SetPlacement right
                // away.
                RaisePropertyChanged(CutModeIsLandscapePropertyName);
            }
        }

        #endregion

        #region WidthForCutMode, (Changed)

        /// <summary>
        /// The <see cref="WidthForCutMode" /> property's name.
        /// </summary>
        public const string WidthForCutModePropertyName = "WidthForCutMode";

        private double _widthForCutMode;

        /// <summary>
        /// Gets the WidthForCutMode property.
        /// </summary>
        public double WidthForCutMode
        {
            get
            {
                return _widthForCutMode;
            }

            set
            {
                // Exact double comparison: any difference, however small, counts as a change and
                // fires the whole chain in Own_PropertyChanged.
                if (_widthForCutMode == value)
                {
                    return;
                }

                _widthForCutMode = value;
                // Changing the width has the widest effect in Own_PropertyChanged: auto-scale is
                // dropped when the width becomes 0, both page size ids are recalculated, and
                // placement and scaling are both written back.
                RaisePropertyChanged(WidthForCutModePropertyName);
            }
        }

        #endregion

        #region LengthForCutMode, (Changed)

        /// <summary>
        /// The <see cref="LengthForCutMode" /> property's name.
        /// </summary>
        public const string LengthForCutModePropertyName = "LengthForCutMode";

        private double _lengthForCutMode;

        /// <summary>
        /// Gets the LengthForCutMode property.
        /// </summary>
        public double LengthForCutMode
        {
            get
            {
                return _lengthForCutMode;
            }

            set
            {
                if (_lengthForCutMode == value)
                {
                    return;
                }

                _lengthForCutMode = value;
                // A new cut length is written to the holder through SetPlacement, where continuous
                // placement uses it, and through SetScaling.
                RaisePropertyChanged(LengthForCutModePropertyName);
            }
        }

        #endregion

        #region PageSizeIdForLandscape, (Changed)

        /// <summary>
        /// The <see cref="PageSizeIdForLandscape" /> property's name.
        /// </summary>
        public const string PageSizeIdForLandscapePropertyName = "PageSizeIdForLandscape";

        private int _pageSizeIdForLandscape;

        /// <summary>
        /// Gets the PageSizeIdForLandscape property.
        /// </summary>
        public int PageSizeIdForLandscape
        {
            get
            {
                return _pageSizeIdForLandscape;
            }

            set
            {
                if (_pageSizeIdForLandscape == value)
                {
                    return;
                }

                _pageSizeIdForLandscape = value;
                // Raising this from CalculatePageSizeIdsForCutMode re-enters Own_PropertyChanged
                // while the width change is still being handled, so SetPlacement can run more than
                // once for one width change.
                RaisePropertyChanged(PageSizeIdForLandscapePropertyName);
            }
        }

        #endregion

        #region PageSizeIdForPortrait, (Changed)

        /// <summary>
        /// The <see cref="PageSizeIdForPortrait" /> property's name.
        /// </summary>
        public const string PageSizeIdForPortraitPropertyName = "PageSizeIdForPortrait";

        private int _pageSizeIdForPortrait;

        /// <summary>
        /// Gets the PageSizeIdForPortrait property.
        /// </summary>
        public int PageSizeIdForPortrait
        {
            get
            {
                return _pageSizeIdForPortrait;
            }

            set
            {
                if (_pageSizeIdForPortrait == value)
                {
                    return;
                }

                _pageSizeIdForPortrait = value;
                // Same re-entry as the landscape id: a change here calls SetPlacement before the
                // outer width handling has finished.
                RaisePropertyChanged(PageSizeIdForPortraitPropertyName);
            }
        }

        #endregion

        #region SelectableMediaHeightsForCutMode, (ReadOnly)

        /// <summary>
        /// The collection instance is created once in the constructor and afterwards only cleared
        /// and refilled, so bindings to it stay attached; UpdateSelectableMediaHeightsForCutMode
        /// owns its contents.
        /// </summary>
        private LantavoObservableCollection<LantavoMediaSize> _selectableMediaHeightsForCutMode;

        /// <summary>
        /// Gets the SelectableMediaHeightsForCutMode property.
        /// </summary>
        public LantavoObservableCollection<LantavoMediaSize> SelectableMediaHeightsForCutMode => _selectableMediaHeightsForCutMode;

        #endregion

        #region ScaleFactor, (Changed)

        /// <summary>
        /// The <see cref="ScaleFactor" /> property's name.
        /// </summary>
        public const string ScaleFactorPropertyName = "ScaleFactor";

        /// <summary>
        /// Feeds both the fixed scale written by SetScaling and the check against the calculator's
        /// selected sizes in Own_PropertyChanged.
        /// </summary>
        private double _scaleFactor;

        /// <summary>
        /// Gets the ScaleFactor property.
        /// </summary>
        public double ScaleFactor
        {
            get
            {
                return _scaleFactor;
            }

            set
            {
                if (_scaleFactor == value)
                {
                    return;
                }

                _scaleFactor = value;
                // While Own_PropertyChanged is attached, each raised change turns auto-scale off
                // and makes SetScaling write the factor. It also clears the calculator selection
                // when the value no longer matches it.
                RaisePropertyChanged(ScaleFactorPropertyName);
            }
        }

        #endregion

        #region IsAutoScale, (Changed)

        /// <summary>
        /// The <see cref="IsAutoScale" /> property's name.
        /// </summary>
        public const string IsAutoScalePropertyName = "IsAutoScale";

        /// <summary>
        /// UpdateScaling sets it from the holder's ScaleBy; Own_PropertyChanged clears it when the
        /// width becomes 0 or a scale factor changes.
        /// </summary>
        private bool _isAutoScale;

        /// <summary>
        /// Gets the IsAutoScale property.
        /// </summary>
        public bool IsAutoScale
        {
            get
            {
                return _isAutoScale;
            }

            set
            {
                if (_isAutoScale == value)
                {
                    return;
                }

                _isAutoScale = value;
                // Raising this runs SetScaling, which writes either ScaleBy with Width and Height,
                // or ScaleBy with a fixed factor, to the holder.
                RaisePropertyChanged(IsAutoScalePropertyName);
            }
        }

        #endregion

        #region IsBypassSelected, (Changed)

        /// <summary>
        /// The <see cref="IsBypassSelected" /> property's name.
        /// </summary>
        public const string IsBypassSelectedPropertyName = "IsBypassSelected";

        /// <summary>
        /// Set only from SelectedItemsHolder_PropertyChanged when the holder's feeder type changes;
        /// a change makes Own_PropertyChanged call SetPlacement.
        /// </summary>
        private bool _isBypassSelected;

        /// <summary>
        /// Gets the IsBypassSelected property.
        /// </summary>
        public bool IsBypassSelected
        {
            get
            {
                return _isBypassSelected;
            }

            // The setter is private because the value only mirrors the holder's feeder type.
            private set
            {
                if (_isBypassSelected == value)
                {
                    return;
                }

                _isBypassSelected = value;
                RaisePropertyChanged(IsBypassSelectedPropertyName);
            }
        }

        #endregion

        #region SelectableMediaSizeGroupsForCalculator, (ReadOnly)

        /// <summary>
        /// Holds the four groups that are keys in _mediaSizes. RefreshMediaSizesForCalculator only
        /// picks a group contained here, so lookups in _mediaSizes with that group find their key.
        /// </summary>
        private LantavoObservableCollection<LantavoMediaSizeGroup> _selectableMediaSizeGroupsForCalculator;

        /// <summary>
        /// Gets the SelectableMediaSizeGroupsForCalculator property.
        /// </summary>
        public LantavoObservableCollection<LantavoMediaSizeGroup> SelectableMediaSizeGroupsForCalculator => _selectableMediaSizeGroupsForCalculator;

        #endregion

        #region SourceMediaSizeGroupForCalculator, (Changed)

        /// <summary>
        /// The <see cref="SourceMediaSizeGroupForCalculator" /> property's name.
        /// </summary>
        public const string SourceMediaSizeGroupForCalculatorPropertyName = "SourceMediaSizeGroupForCalculator";

        /// <summary>
        /// When this changes, Own_PropertyChanged refills SelectableSourceMediaSizesForCalculator
        /// from the matching list in _mediaSizes.
        /// </summary>
        private LantavoMediaSizeGroup _sourceMediaSizeGroupForCalculator;

        /// <summary>
        /// Gets the SourceMediaSizeGroupForCalculator property.
        /// </summary>
        public LantavoMediaSizeGroup SourceMediaSizeGroupForCalculator
        {
            get
            {
                return _sourceMediaSizeGroupForCalculator;
            }

            set
            {
                if (_sourceMediaSizeGroupForCalculator == value)
                {
                    return;
                }

                _sourceMediaSizeGroupForCalculator = value;
                RaisePropertyChanged(SourceMediaSizeGroupForCalculatorPropertyName);
            }
        }
        #endregion

        #region TargetMediaSizeGroupForCalculator, (Changed)

        /// <summary>
        /// The <see cref="TargetMediaSizeGroupForCalculator" /> property's name.
        /// </summary>
        public const string TargetMediaSizeGroupForCalculatorPropertyName = "TargetMediaSizeGroupForCalculator";

        /// <summary>
        /// Counterpart of the source group; a change refills
        /// SelectableTargetMediaSizesForCalculator.
        /// </summary>
        private LantavoMediaSizeGroup _targetMediaSizeGroupForCalculator;

        /// <summary>
        /// Gets the TargetMediaSizeGroupForCalculator property.
        /// </summary>
        public LantavoMediaSizeGroup TargetMediaSizeGroupForCalculator
        {
            get
            {
                return _targetMediaSizeGroupForCalculator;
            }

            set
            {
                if (_targetMediaSizeGroupForCalculator == value)
                {
                    return;
                }

                _targetMediaSizeGroupForCalculator = value;
                RaisePropertyChanged(TargetMediaSizeGroupForCalculatorPropertyName);
            }
        }
        #endregion

        #region SelectableSourceMediaSizesForCalculator, (ReadOnly)

        /// <summary>
        /// Replaced in place with the sizes of SourceMediaSizeGroupForCalculator; the constructor
        /// fills it with the ISO sizes.
        /// </summary>
        private LantavoObservableCollection<LantavoMediaSize> _selectableSourceMediaSizesForCalculator;

        /// <summary>
        /// Gets the SelectableSourceMediaSizesForCalculator property.
        /// </summary>
        public LantavoObservableCollection<LantavoMediaSize> SelectableSourceMediaSizesForCalculator => _selectableSourceMediaSizesForCalculator;

        #endregion

        #region SelectableTargetMediaSizesForCalculator, (ReadOnly)

        /// <summary>
        /// Same as the source list, but for the target group.
        /// </summary>
        private LantavoObservableCollection<LantavoMediaSize> _selectableTargetMediaSizesForCalculator;

        /// <summary>
        /// Gets the SelectableTargetMediaSizesForCalculator property.
        /// </summary>
        public LantavoObservableCollection<LantavoMediaSize> SelectableTargetMediaSizesForCalculator => _selectableTargetMediaSizesForCalculator;

        #endregion

        #region CalculatorMediaSizeSource, (Changed)

        /// <summary>
        /// The <see cref="CalculatorMediaSizeSource" /> property's name.
        /// </summary>
        public const string CalculatorMediaSizeSourcePropertyName = "CalculatorMediaSizeSource";

        /// <summary>
        /// Together with the target size this drives the scale factor: a change makes
        /// Own_PropertyChanged recompute ScaleFactor from the pair.
        /// </summary>
        private LantavoMediaSize _calculatorMediaSizeSource;

        /// <summary>
        /// Gets the CalculatorMediaSizeSource property.
        /// </summary>
        public LantavoMediaSize CalculatorMediaSizeSource
        {
            get
            {
                return _calculatorMediaSizeSource;
            }

            set
            {
                if (_calculatorMediaSizeSource == value)
                {
                    return;
                }

                // Own_PropertyChanged sets this to null when the scale factor no longer matches
                // the pair, which re-enters the handler and re-runs the factor calculation.
                _calculatorMediaSizeSource = value;
                RaisePropertyChanged(CalculatorMediaSizeSourcePropertyName);
            }
        }
        #endregion

        #region CalculatorMediaSizeTarget, (Changed)

        /// <summary>
        /// The <see cref="CalculatorMediaSizeTarget" /> property's name.
        /// </summary>
        public const string CalculatorMediaSizeTargetPropertyName = "CalculatorMediaSizeTarget";

        /// <summary>
        /// Target half of the calculator pair, handled exactly like the source.
        /// </summary>
        private LantavoMediaSize _calculatorMediaSizeTarget;

        /// <summary>
        /// Gets the CalculatorMediaSizeTarget property.
        /// </summary>
        public LantavoMediaSize CalculatorMediaSizeTarget
        {
            get
            {
                return _calculatorMediaSizeTarget;
            }

            set
            {
                if (_calculatorMediaSizeTarget == value)
                {
                    return;
                }

                _calculatorMediaSizeTarget = value;
                RaisePropertyChanged(CalculatorMediaSizeTargetPropertyName);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// The <see cref="RelayCommand" />s to set the scalings' factor and <see cref="LantavoMediaSize"/>s.
        /// </summary>
        #region RelayCommands

        #region SetScalingFactorCommand

        private RelayCommand<double> _setScalingFactorCommand;

        /// <summary>
        /// Gets the SetScalingFactorCommand ICommand.
        /// </summary>
        public RelayCommand<double> SetScalingFactorCommand => _setScalingFactorCommand ??
                    (_setScalingFactorCommand = new RelayCommand<double>(
                        x =>
                        {
                            try
                            {
                                // Goes through the property setter, so Own_PropertyChanged turns
                                // off auto-scale and writes the factor with SetScaling; an
                                // exception there is traced rather than passed to the UI.
                                ScaleFactor = x;
                            }
                            catch (Exception ex)
                            {
                                LantavoTracer.TraceException(ex);
                            }
                        },
                        false));

        #endregion

        #region SetLengthForCutModeCommand

        /// <summary>
        /// The command takes one of the entries offered in SelectableMediaHeightsForCutMode.
        /// </summary>
        private RelayCommand<LantavoMediaSize> _setLengthForCutModeCommand;

        /// <summary>
        /// Gets the SetLengthForCutModeCommand ICommand.
        /// </summary>
        public RelayCommand<LantavoMediaSize> SetLengthForCutModeCommand => _setLengthForCutModeCommand ??
                    (_setLengthForCutModeCommand = new RelayCommand<LantavoMediaSize>(
                        x =>
                            {
                                try
                                {
                                    // The cut length is the Y dimension of the chosen media size.
                                    // A null argument throws here and ends in the trace below,
                                    // leaving the length unchanged.
                                    LengthForCutMode = x.Y;
                                }
                                catch (Exception ex)
                                {
                                    LantavoTracer.TraceException(ex);
                                }
                            },
                        false));
        #endregion

        #endregion

        /// <summary>
        /// Initializes a new instance of the LantavoRibbonGroupCutModeViewModel class.
        /// </summary>
        /// <param name="providers">Providers for easy access to global data</param>
        public LantavoRibbonGroupCutModeViewModel(ILantavoProviders providers)
            : base(providers)
        {
            // The collections exist before any event subscription, because the handlers attached
            // below use them.
            _selectableMediaHeightsForCutMode = new LantavoObservableCollection<LantavoMediaSize>();
            _selectableSourceMediaSizesForCalculator = new LantavoObservableCollection<LantavoMediaSize>();
            _selectableTargetMediaSizesForCalculator = new LantavoObservableCollection<LantavoMediaSize>();

            // The calculator offers exactly these four groups, matching the four keys put into
            // _mediaSizes below.
            _selectableMediaSizeGroupsForCalculator = new LantavoObservableCollection<LantavoMediaSizeGroup>
                      {
                          LantavoMediaSizeGroup.Iso,
                          LantavoMediaSizeGroup.Arch,
                          LantavoMediaSizeGroup.Ansi,
                          LantavoMediaSizeGroup.Din
                      };

            // These handlers keep the holder referencing this instance until Cleanup detaches
            // them, so Cleanup has to be called when the ribbon group is discarded.
            SelectedItemsHolder.UnitaryPlacementSetting.PropertyChanged += UnitaryPlacementSetting_PropertyChanged;
            SelectedItemsHolder.UnitaryScalingSetting.PropertyChanged += UnitaryScalingSetting_PropertyChanged;
            SelectedItemsHolder.PropertyChanged += SelectedItemsHolder_PropertyChanged;
            SelectedItemsHolder.SelectedItemsChanged += SelectedItemsHolder_SelectedItemsChanged;

            // Own_PropertyChanged is where local property changes become holder writes.
            // UpdateScaling, UpdateCurrentCutMode and UpdateCutModeIsLandscape detach it
            // temporarily.
            PropertyChanged += Own_PropertyChanged;

            // Fixed reference sizes for the calculator, keyed by group. Only X and the display
            // name are set on each entry.
            _mediaSizes = new Dictionary<LantavoMediaSizeGroup, List<LantavoMediaSize>>();
            _mediaSizes[LantavoMediaSizeGroup.Ansi] = new List<LantavoMediaSize>();
            _mediaSizes[LantavoMediaSizeGroup.Arch] = new List<LantavoMediaSize>();
            _mediaSizes[LantavoMediaSizeGroup.Iso] = new List<LantavoMediaSize>();
            _mediaSizes[LantavoMediaSizeGroup.Din] = new List<LantavoMediaSize>();

            // Entries are added in ascending size, and that is the order the calculator lists show
            // them in.
            _mediaSizes[LantavoMediaSizeGroup.Ansi].Add(CreateInchMediaSize("ANSI A", 8.5));
            _mediaSizes[LantavoMediaSizeGroup.Ansi].Add(CreateInchMediaSize("ANSI B", 11));
            _mediaSizes[LantavoMediaSizeGroup.Ansi].Add(CreateInchMediaSize("ANSI C", 17));
            _mediaSizes[LantavoMediaSizeGroup.Ansi].Add(CreateInchMediaSize("ANSI D", 22));
            _mediaSizes[LantavoMediaSizeGroup.Ansi].Add(CreateInchMediaSize("ANSI E", 34));

            _mediaSizes[LantavoMediaSizeGroup.Arch].Add(CreateInchMediaSize("ARCH A", 9));
            _mediaSizes[LantavoMediaSizeGroup.Arch].Add(CreateInchMediaSize("ARCH B", 12));
            _mediaSizes[LantavoMediaSizeGroup.Arch].Add(CreateInchMediaSize("ARCH C", 18));
            _mediaSizes[LantavoMediaSizeGroup.Arch].Add(CreateInchMediaSize("ARCH D", 24));
            _mediaSizes[LantavoMediaSizeGroup.Arch].Add(CreateInchMediaSize("ARCH E", 30));
            _mediaSizes[LantavoMediaSizeGroup.Arch].Add(CreateInchMediaSize("ARCH E", 36));

            // Metric groups take their values in millimetres without conversion, and the display
            // name is the given text unchanged.
            _mediaSizes[LantavoMediaSizeGroup.Iso].Add(CreateMediaSize("ISO A4", 210));
            _mediaSizes[LantavoMediaSizeGroup.Iso].Add(CreateMediaSize("ISO A3", 297));
            _mediaSizes[LantavoMediaSizeGroup.Iso].Add(CreateMediaSize("ISO A2", 420));
            _mediaSizes[LantavoMediaSizeGroup.Iso].Add(CreateMediaSize("ISO A1", 594));
            _mediaSizes[LantavoMediaSizeGroup.Iso].Add(CreateMediaSize("ISO A0", 841));

            _mediaSizes[LantavoMediaSizeGroup.Din].Add(CreateMediaSize("ISO B4", 257));
            _mediaSizes[LantavoMediaSizeGroup.Din].Add(CreateMediaSize("ISO B3", 364));
            _mediaSizes[LantavoMediaSizeGroup.Din].Add(CreateMediaSize("ISO B2", 515));
            _mediaSizes[LantavoMediaSizeGroup.Din].Add(CreateMediaSize("ISO B1", 728));
            _mediaSizes[LantavoMediaSizeGroup.Din].Add(CreateMediaSize("880", 880));

            // Backing fields are set directly, so no PropertyChanged is raised during
            // construction. For that reason the lists are filled by hand below instead of through
            // Own_PropertyChanged.
            _sourceMediaSizeGroupForCalculator = LantavoMediaSizeGroup.Iso;
            _targetMediaSizeGroupForCalculator = LantavoMediaSizeGroup.Iso;

            // fill media sizes for calculator
            _selectableSourceMediaSizesForCalculator.ClearAndAdd(_mediaSizes[SourceMediaSizeGroupForCalculator]);
            _selectableTargetMediaSizesForCalculator.ClearAndAdd(_mediaSizes[TargetMediaSizeGroupForCalculator]);
        }

        /// <summary>
        /// Reacts to four of the holder's properties. Unlike the placement and scaling handlers, it
        /// does not check _changing.
        /// </summary>
        private void SelectedItemsHolder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A new feeder media size changes both the roll width and which cut lengths fit,
                // so the heights, the width and the calculator groups are refreshed together.
                // UpdateWidthForCutMode raises the width change that recalculates the page size
                // ids and writes placement.
                if (e.PropertyName == "UnitaryFeederMediaSizeId")
                {
                    UpdateSelectableMediaHeightsForCutMode();
                    UpdateWidthForCutMode();
                    RefreshMediaSizesForCalculator();

                    // A feeder media size id of -1 forces manual cut mode; in a copy or scan job,
                    // SetPlacement then switches placement to length-bound.
                    if (SelectedItemsHolder.UnitaryFeederMediaSizeId == -1)
                    {
                        CurrentCutMode = LantavoCutMode.Manual;
                    }
                }
                else if (e.PropertyName == "UnitaryTarget")
                {
                    // A different target printer brings its own media sizes and maximum length, so
                    // heights and width are recomputed. The calculator groups depend only on the
                    // job and are left alone.
                    UpdateSelectableMediaHeightsForCutMode();
                    UpdateWidthForCutMode();
                }
                else if (e.PropertyName == "UnitaryFeederType")
                {
                    // Mirrors the feeder type into IsBypassSelected, whose change triggers
                    // SetPlacement.
                    IsBypassSelected = (SelectedItemsHolder.UnitaryFeederType == LantavoFeederType.BypassFeeder);
                }
                else if (e.PropertyName == "UnitaryUserRotation")
                {
                    // SetPlacement ends by readjusting each page's orientation with the user
                    // rotation, so a rotation change reruns it.
                    SetPlacement();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Pulls the holder's placement back into the cut-mode properties when it is changed by
        /// anything other than SetPlacement.
        /// </summary>
        private void UnitaryPlacementSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "PageSizeId":
                    case "PlacementMode":
                        {
                            // Skipped while SetPlacement is writing. Otherwise each of its
                            // intermediate writes, such as PageSizeId before PlacementMode, would
                            // re-derive CurrentCutMode.
                            if (!_changing)
                            {
                                UpdateCurrentCutMode();
                            }

                            break;
                        }

                    case "PageSizeWidth":
                    case "PageSizeHeight":
                        {
                            if (!_changing)
                            {
                                // Only the landscape flag depends on the page dimensions.
                                UpdateCutModeIsLandscape();
                            }

                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Pulls ScaleBy and Factor back from the holder; the other scaling properties SetScaling
        /// writes, such as Width and Height, are not read back.
        /// </summary>
        private void UnitaryScalingSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == LantavoUnitaryScalingSetting.ScaleByPropertyName ||
                    e.PropertyName == LantavoUnitaryScalingSetting.FactorPropertyName)
                {
                    // Skipped during SetScaling, so its own writes are not read back into
                    // IsAutoScale and ScaleFactor.
                    if (!_changing)
                    {
                        UpdateScaling();
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// The blocks here are independent if statements, so one property name can run more than
        /// one reaction. The setters called here raise further notifications that re-enter this
        /// method.
        /// </summary>
        private void Own_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == WidthForCutModePropertyName)
                {
                    // Auto-scale is switched off when the width becomes 0, which happens with no
                    // printer or no matching media size. It is never switched on here.
                    IsAutoScale = IsAutoScale && (0 != WidthForCutMode);
                    // Runs before the SetPlacement block below, so single placement uses ids that
                    // match the new width.
                    CalculatePageSizeIdsForCutMode();
                }

                // Each value that SetPlacement reads leads to a placement write.
                if (e.PropertyName == CurrentCutModePropertyName
                    || e.PropertyName == LengthForCutModePropertyName
                    || e.PropertyName == WidthForCutModePropertyName
                    || e.PropertyName == PageSizeIdForPortraitPropertyName
                    || e.PropertyName == PageSizeIdForLandscapePropertyName
                    || e.PropertyName == CutModeIsLandscapePropertyName
                    || e.PropertyName == IsBypassSelectedPropertyName)
                {
                    SetPlacement();
                }

                if (e.PropertyName == ScaleFactorPropertyName)
                {
                    // A new factor means fixed scaling, so auto-scale is dropped; that raises its
                    // own change and a nested SetScaling.
                    IsAutoScale = false;

                    var scaleFactor = ScaleFactor;
                    // Keeps the calculator pair only if it still yields this factor; a null result
                    // also counts as a mismatch. A factor produced by the calculator matches its
                    // pair, so the selection stays, while a different factor typed afterwards
                    // clears both sizes.
                    if (scaleFactor != LantavoMediaSize.CalculateScalingFactor(CalculatorMediaSizeSource, CalculatorMediaSizeTarget))
                    {
                        CalculatorMediaSizeSource = null;
                        CalculatorMediaSizeTarget = null;
                    }
                }

                if (e.PropertyName == ScaleFactorPropertyName
                    || e.PropertyName == LengthForCutModePropertyName
                    || e.PropertyName == WidthForCutModePropertyName
                    || e.PropertyName == IsAutoScalePropertyName)
                {
                    // Runs after the auto-scale step above, so SetScaling sees the updated
                    // IsAutoScale.
                    SetScaling();
                }

                if (e.PropertyName == CalculatorMediaSizeSourcePropertyName ||
                    e.PropertyName == CalculatorMediaSizeTargetPropertyName)
                {
                    // If CalculateScalingFactor returns null, the current factor is kept, and
                    // assigning an equal value raises no change.
                    ScaleFactor = LantavoMediaSize.CalculateScalingFactor(CalculatorMediaSizeSource, CalculatorMediaSizeTarget) ?? ScaleFactor;
                }
                else if (e.PropertyName == SourceMediaSizeGroupForCalculatorPropertyName)
                {
                    // The group is expected to be one of the four keys in _mediaSizes; any other
                    // value makes this lookup throw, and the catch below traces it.
                    SelectableSourceMediaSizesForCalculator.ClearAndAdd(_mediaSizes[SourceMediaSizeGroupForCalculator]);
                }
                else if (e.PropertyName == TargetMediaSizeGroupForCalculatorPropertyName)
                {
                    SelectableTargetMediaSizesForCalculator.ClearAndAdd(_mediaSizes[TargetMediaSizeGroupForCalculator]);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// A selection has changed.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        private void SelectedItemsHolder_SelectedItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                var jobItem = GetCurrentJobItemFromSelection();
                // Only copy or scan jobs get placement and scaling written. With no job item the
                // flag is false, and SetPlacement and SetScaling do nothing. The flag is refreshed
                // on every selection change, even when the job item stays the same.
                _isCopyJob = jobItem?.JobType.HasAny(LantavoJobTypes.Copy | LantavoJobTypes.Scan) == true;
                // Subscriptions are swapped only when the job item itself changes. The old handler
                // is removed first, the lists are rebuilt, and then the new item is subscribed.
                if (jobItem != _lastJobItem)
                {
                    if (_lastJobItem != null)
                    {
                        _lastJobItem.PropertyChanged -= JobItem_PropertyChanged;
                    }

                    // Both calls read the job item from the current selection, not from
                    // _lastJobItem, so they already see the new item.
                    UpdateSelectableMediaHeightsForCutMode();
                    RefreshMediaSizesForCalculator();

                    _lastJobItem = jobItem;
                    if (jobItem != null)
                    {
                        jobItem.PropertyChanged += JobItem_PropertyChanged;
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// A JobItem has changed.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event parameters</param>
        private void JobItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only the media size group matters here: it decides which cut lengths are offered
                // and which calculator groups are preselected.
                if (e.PropertyName == "MediaSizeGroup")
                {
                    UpdateSelectableMediaHeightsForCutMode();
                    RefreshMediaSizesForCalculator();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Build a <see cref="LantavoMediaSize"/> in inch size.
        /// </summary>
        /// <param name="name">Name of the size</param>
        /// <param name="value">Value in inch</param>
        /// <returns>The new <see cref="LantavoMediaSize"/>.</returns>
        private static LantavoMediaSize CreateInchMediaSize(string name, double value)
        {
            // The inch value is converted to millimetres in X and kept in the display name; for
            // example, ARCH A with 9 gives X = 9 × 25.4 = 228.6.
            var result = new LantavoMediaSize { X = value * 25.4 };
            // The format 0.# drops a zero fraction and keeps at most one decimal digit, so 11
            // shows as 11 and 8.5 as 8.5, with the current culture's decimal separator.
            result.DisplayName = LantavoLocalization.CurrentCulture.Culture.Format("{0}: {1:0.#}''", name, value);
            return result;
        }

        /// <summary>
        /// Build a <see cref="LantavoMediaSize"/> with a display name
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="value">Value</param>
        /// <returns>The new <see cref="LantavoMediaSize"/>.</returns>
        private static LantavoMediaSize CreateMediaSize(string name, double value)
        {
            // Used for metric sizes, whose value is already in millimetres.
            var result = new LantavoMediaSize { X = value };
            result.DisplayName = name;
            return result;
        }

        /// <summary>
        /// Refresh the media sizes in the calculator
        /// </summary>
        private void RefreshMediaSizesForCalculator()
        {
            // None when nothing is selected.
            LantavoMediaSizeGroup mediaSizeGroup = CurrentMediaSizeGroup();
            // Only an exact match with one of the four calculator groups switches both sides; None
            // or a combination of flags leaves the calculator groups as they are.
            if (SelectableMediaSizeGroupsForCalculator.Contains(mediaSizeGroup))
            {
                SourceMediaSizeGroupForCalculator = mediaSizeGroup;
                TargetMediaSizeGroupForCalculator = mediaSizeGroup;
            }
        }

        /// <summary>
        /// Update the scaling from XAML models.
        /// </summary>
        private void UpdateScaling()
        {
            try
            {
                // Detached so that loading values from the holder does not run SetScaling and
                // write them straight back; the finally block reattaches it even after an
                // exception.
                PropertyChanged -= Own_PropertyChanged;
                // PageSize and Paper are the two ScaleBy values SetScaling writes in auto mode, so
                // either one reads back as auto-scale.
                IsAutoScale = (SelectedItemsHolder.UnitaryScalingSetting.ScaleBy == LantavoScaleBy.PageSize || SelectedItemsHolder.UnitaryScalingSetting.ScaleBy == LantavoScaleBy.Paper);
                // With the handler detached, loading the factor does not clear the calculator
                // selection either.
                ScaleFactor = SelectedItemsHolder.UnitaryScalingSetting.Factor;
            }
            finally
            {
                PropertyChanged += Own_PropertyChanged;
            }
        }

        /// <summary>
        /// Update the "Width" of cut mode
        /// </summary>
        private void UpdateWidthForCutMode()
        {
            // The width is the X of the printer media size whose id equals the holder's feeder
            // media size id. It is 0 when there is no printer or no match, and Own_PropertyChanged
            // then turns off auto-scale.
            var printer = SelectedItemsHolder.UnitaryTarget as LantavoInstalledPrinter;
            if (printer == null)
            {
                WidthForCutMode = 0;
                return;
            }

            // PrinterStateInfo and its media size list are read without a null check once a
            // printer is selected.
            LantavoMediaSize mediaSize = printer.PrinterStateInfo.MediaSizes.MediaSizes.FirstOrDefault(x => x.Id == SelectedItemsHolder.UnitaryFeederMediaSizeId);
            if (mediaSize != null)
            {
                WidthForCutMode = mediaSize.X;
            }
            else
            {
                WidthForCutMode = 0;
            }
        }

        /// <summary>
        /// Calculate the PageSizeIds for cut mode
        /// </summary>
        private void CalculatePageSizeIdsForCutMode()
        {
            // Only user-tagged page sizes count, and the query is enumerated twice, once per
            // orientation. If any provider in the chain is null, both ids end up -2.
            var pageSizeHelpers = Providers?.PageSizeProvider?.PageSizeHelperProvider?.ActiveListEntries.Where(x => x.TagType == LantavoTagType.User);
            // A landscape entry is one whose Height equals the roll width, and a portrait entry
            // one whose Width equals it, both compared exactly. For width 914, a page 1219 wide
            // and 914 high is the landscape match, and one 914 wide and 1219 high is the portrait
            // match.
            LantavoPageSizeHelper landscapePageSizeHelper = pageSizeHelpers?.FirstOrDefault(x => x.Height == WidthForCutMode);
            if (landscapePageSizeHelper != null)
            {
                PageSizeIdForLandscape = landscapePageSizeHelper.Id;
            }
            else
            {
                LantavoTracer.TraceWarning("Landscape page size with a width of {0} is missing.", WidthForCutMode);
                // -2 marks that no page size matched. UpdateCurrentCutMode reads the same id as
                // continuous placement, and ContinuousPlacement writes it.
                PageSizeIdForLandscape = -2;
            }

            LantavoPageSizeHelper portraitPageSizeHelper = pageSizeHelpers?.FirstOrDefault(x => x.Width == WidthForCutMode);
            if (portraitPageSizeHelper != null)
            {
                PageSizeIdForPortrait = portraitPageSizeHelper.Id;
            }
            else
            {
                LantavoTracer.TraceWarning("Portrait page size with a width of {0} is missing.", WidthForCutMode);
                PageSizeIdForPortrait = -2;
            }
        }

        /// <summary>
        /// Update <see cref="CurrentCutMode"/>
        /// </summary>
        private void UpdateCurrentCutMode()
        {
            try
            {
                // Detached so the derived mode is not written back through SetPlacement.
                PropertyChanged -= Own_PropertyChanged;
                switch (SelectedItemsHolder.UnitaryPlacementSetting.PlacementMode)
                {
                    // Maps the holder's placement to a cut mode: length-bound is Manual, Defined
                    // with id -2 is ContinuousPlacement, any other Defined id is SinglePlacement,
                    // and every other mode is None.
                    case LantavoPlacementMode.LenghtBound:
                        CurrentCutMode = LantavoCutMode.Manual;
                        break;

                    case LantavoPlacementMode.Defined:
                        if (SelectedItemsHolder.UnitaryPlacementSetting.PageSizeId == -2)
                        {
                            CurrentCutMode = LantavoCutMode.ContinuousPlacement;
                        }
                        else
                        {
                            CurrentCutMode = LantavoCutMode.SinglePlacement;
                        }

                        break;
                    default:
                        CurrentCutMode = LantavoCutMode.None;
                        break;
                }
            }
            finally
            {
                PropertyChanged += Own_PropertyChanged;
            }
        }

        /// <summary>
        /// Update <see cref="CutModeIsLandscape"/>
        /// </summary>
        private void UpdateCutModeIsLandscape()
        {
            // Outside Defined placement the flag is left unchanged.
            if (SelectedItemsHolder.UnitaryPlacementSetting.PlacementMode == LantavoPlacementMode.Defined)
            {
                try
                {
                    PropertyChanged -= Own_PropertyChanged;
                    var height = SelectedItemsHolder.UnitaryPlacementSetting.PageSizeHeight;
                    var width = SelectedItemsHolder.UnitaryPlacementSetting.PageSizeWidth;
                    // Landscape only when both sizes are known and the height is the smaller one:
                    // 914 high and 1219 wide gives true, and equal sizes give false.
                    CutModeIsLandscape = height < width && height != null && width != null;
                }
                finally
                {
                    PropertyChanged += Own_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Return the maximum length of the current printer
        /// </summary>
        /// <param name="printer">Selected Printer</param>
        /// <returns>maximum length</returns>
        protected static double CurrentMaximumLength(LantavoPrinterInfo printer)
        {
            // The longest printable length is the largest of the printer's maximum Y and that of
            // each installed non-bypass feeder. A printer at 1000 with feeders at 1500 and 800
            // gives 1500, and a null printer gives 0.
            double currentMaximaLength = 0;
            if (printer != null)
            {
                currentMaximaLength = printer.MaximumSize.Y;
                foreach (var feeder in printer.PrinterStateInfo.Feeders.Where(x => x.Installed.Installed && x.Type != LantavoFeederType.BypassFeeder))
                {
                    currentMaximaLength = Math.Max(currentMaximaLength, feeder.MaximumSize.Y);
                }
            }

            return currentMaximaLength;
        }

        /// <summary>
        /// Update <see cref="SelectableMediaHeightsForCutMode"/>
        /// </summary>
        private void UpdateSelectableMediaHeightsForCutMode()
        {
            // Cleared first, so the list stays empty when there is no printer or no media size
            // list.
            SelectableMediaHeightsForCutMode.Clear();

            var printer = SelectedItemsHolder.UnitaryTarget as LantavoInstalledPrinter;
            // Computed before the null check; CurrentMaximumLength handles a null printer itself.
            double currentMaximaLength = CurrentMaximumLength(printer);

            if (printer?.PrinterStateInfo?.MediaSizes?.MediaSizes != null)
            {
                var mediaSizeGroup = LantavoMediaSizeGroup.None;
                var jobItem = GetCurrentJobItemFromSelection();
                if (jobItem != null)
                {
                    mediaSizeGroup = jobItem.MediaSizeGroup;
                }

                // An ANSI or ARCH job is offered only ANSI or ARCH long-cut sizes. Any other job,
                // including no job with group None, gets only long-cut sizes outside those two
                // groups.
                if (mediaSizeGroup.HasFlag(LantavoMediaSizeGroup.Ansi) || mediaSizeGroup.HasFlag(LantavoMediaSizeGroup.Arch))
                {
                    foreach (var mediaSize in printer.PrinterStateInfo.MediaSizes.MediaSizes.Where(x => x.CutType == LantavoMediaCutType.LongCut && (x.Group.HasFlag(LantavoMediaSizeGroup.Ansi) || x.Group.HasFlag(LantavoMediaSizeGroup.Arch))).OrderBy(x => x.Y))
                    {
                        // A size is offered when a maximum length is known, its Y fits within it,
                        // and no entry with the same Y is listed yet. Since sizes are sorted by Y,
                        // the first of each length wins: with maximum 1500 and lengths 841, 841,
                        // 1189 and 1682, the list gets one 841 and 1189.
                        if (currentMaximaLength > 0 && mediaSize.Y <= currentMaximaLength && SelectableMediaHeightsForCutMode.FirstOrDefault(y => y.Y == mediaSize.Y) == null)
                        {
                            SelectableMediaHeightsForCutMode.Add(mediaSize);
                        }
                    }
                }
                else
                {
                    // Same filter and ordering as above, for the complementary set of groups.
                    foreach (var mediaSize in printer.PrinterStateInfo.MediaSizes.MediaSizes.Where(x => x.CutType == LantavoMediaCutType.LongCut && !(x.Group.HasFlag(LantavoMediaSizeGroup.Ansi) || x.Group.HasFlag(LantavoMediaSizeGroup.Arch))).OrderBy(x => x.Y))
                    {
                        if (currentMaximaLength > 0 && mediaSize.Y <= currentMaximaLength && SelectableMediaHeightsForCutMode.FirstOrDefault(y => y.Y == mediaSize.Y) == null)
                        {
                            SelectableMediaHeightsForCutMode.Add(mediaSize);
                        }
                    }
                }
            }
        }

        private LantavoMediaSizeGroup CurrentMediaSizeGroup()
        {
            LantavoMediaSizeGroup result = LantavoMediaSizeGroup.None;
            LantavoJobItem jobItem = GetCurrentJobItemFromSelection();
            if (jobItem != null)
            {
                result = jobItem.MediaSizeGroup;
            }

            return result;
        }

        /// <summary>
        /// Set <see cref="ILantavoJobCreationListItem"/> placement.
        /// </summary>
        private void SetPlacement()
        {
            try
            {
                // Set before any write, so the placement handler ignores the holder's echoes; the
                // finally block clears it.
                this._changing = true;
                // For other job types the holder's placement is left untouched.
                if (_isCopyJob)
                {
                    switch (CurrentCutMode)
                    {
                        case LantavoCutMode.Manual:
                            // Manual cut means length-bound placement in any orientation.
                            SelectedItemsHolder.UnitaryPlacementSetting.PlacementMode = LantavoPlacementMode.LenghtBound;
                            SelectedItemsHolder.UnitaryPlacementSetting.PageSizeOrientation = LantavoOrientation.All;
                            break;
                        case LantavoCutMode.SinglePlacement:
                            // Single placement uses one of the page size ids found for the roll
                            // width.
                            if (CutModeIsLandscape)
                            {
                                SelectedItemsHolder.UnitaryPlacementSetting.PageSizeId = PageSizeIdForLandscape;
                                var pageSizeHelper = Providers.PageSizeProvider.PageSizeHelperProvider.FindActiveListEntryById(PageSizeIdForLandscape);
                                if (pageSizeHelper != null)
                                {
                                    // The landscape entry was matched by its Height against the
                                    // roll width, so its Width becomes the page height here. If no
                                    // entry exists for the id, for example -2, only the id and
                                    // orientation are written.
                                    SelectedItemsHolder.UnitaryPlacementSetting.PageSizeHeight = pageSizeHelper.Width;
                                    SelectedItemsHolder.UnitaryPlacementSetting.PageSizeWidth = WidthForCutMode;
                                }

                                SelectedItemsHolder.UnitaryPlacementSetting.PageSizeOrientation = LantavoOrientation.Landscape;
                            }
                            else
                            {
                                SelectedItemsHolder.UnitaryPlacementSetting.PageSizeId = PageSizeIdForPortrait;
                                var pageSizeHelper = Providers.PageSizeProvider.PageSizeHelperProvider.FindActiveListEntryById(PageSizeIdForPortrait);
                                if (pageSizeHelper != null)
                                {
                                    // The portrait entry was matched by its Width, so its Height
                                    // is the page length.
                                    SelectedItemsHolder.UnitaryPlacementSetting.PageSizeHeight = pageSizeHelper.Height;
                                    SelectedItemsHolder.UnitaryPlacementSetting.PageSizeWidth = WidthForCutMode;
                                }

                                SelectedItemsHolder.UnitaryPlacementSetting.PageSizeOrientation = LantavoOrientation.Portrait;
                            }

                            // The placement mode is written after the page size values.
                            SelectedItemsHolder.UnitaryPlacementSetting.PlacementMode = LantavoPlacementMode.Defined;
                            break;
                        case LantavoCutMode.ContinuousPlacement:
                            // Continuous placement writes the explicit cut length and roll width
                            // together with the -2 id.
                            SelectedItemsHolder.UnitaryPlacementSetting.PageSizeHeight = LengthForCutMode;
                            SelectedItemsHolder.UnitaryPlacementSetting.PageSizeWidth = WidthForCutMode;
                            SelectedItemsHolder.UnitaryPlacementSetting.PageSizeId = -2;
                            SelectedItemsHolder.UnitaryPlacementSetting.PlacementMode = LantavoPlacementMode.Defined;
                            // The orientation is derived from the width and length pair rather
                            // than from the landscape flag.
                            SelectedItemsHolder.UnitaryPlacementSetting.PageSizeOrientation = new LantavoMillimeterSize(WidthForCutMode, LengthForCutMode).Orientation;
                            break;
                        case LantavoCutMode.None:
                            break;
                    }

                    // Read from the holder directly, not from IsBypassSelected, so it is current
                    // even when this runs from another property's notification.
                    var isBypassSelected = SelectedItemsHolder.UnitaryFeederType == LantavoFeederType.BypassFeeder;
                    if (isBypassSelected)
                    {
                        // With the bypass feeder, placement is forced to Defined and content is
                        // fitted to the placement page; this overrides the length-bound mode that
                        // Manual set above.
                        SelectedItemsHolder.UnitaryPlacementSetting.PlacementMode = LantavoPlacementMode.Defined;
                        SelectedItemsHolder.UnitaryScalingSetting.DoFitToPlacementPage = true;
                    }
                    else
                    {
                        SelectedItemsHolder.UnitaryScalingSetting.DoFitToPlacementPage = false;
                    }

                    // Each child page with a page detail gets its orientation adjusted for the
                    // bypass feeder and the user rotation.
                    foreach (var page in SelectedItemsHolder.Children)
                    {
                        if (page != null && page.PageDetail != null)
                        {
                            SelectedItemsHolder.UnitaryPlacementSetting.AdjustPageSizeOrientation(isBypassSelected, SelectedItemsHolder.UnitaryUserRotation, page.PageDetail.Size);
                        }
                    }
                }
            }
            finally
            {
                this._changing = false;
            }
        }

        /// <summary>
        /// Set <see cref="ILantavoJobCreationListItem"/> scaling.
        /// </summary>
        private void SetScaling()
        {
            try
            {
                // Same guard as in SetPlacement, here for the scaling handler.
                this._changing = true;

                if (_isCopyJob)
                {
                    if (IsAutoScale)
                    {
                        // A rotation by 90 or 270 scales by paper, any other by page size; these
                        // are the two values UpdateScaling reads back as auto-scale.
                        switch (SelectedItemsHolder.UnitaryUserRotation)
                        {
                            case LantavoRotation.Rotate90:
                            case LantavoRotation.Rotate270:
                                SelectedItemsHolder.UnitaryScalingSetting.ScaleBy = LantavoScaleBy.Paper;
                                break;

                            case LantavoRotation.NoRotation:
                            case LantavoRotation.Rotate180:
                            default:
                                SelectedItemsHolder.UnitaryScalingSetting.ScaleBy = LantavoScaleBy.PageSize;
                                break;
                        }

                        // Width and Height both receive the roll width.
                        SelectedItemsHolder.UnitaryScalingSetting.Width = WidthForCutMode;
                        SelectedItemsHolder.UnitaryScalingSetting.Height = WidthForCutMode;
                    }
                    else
                    {
                        // A factor of 0 or less writes nothing, so the holder keeps its previous
                        // scaling.
                        if (ScaleFactor > 0)
                        {
                            SelectedItemsHolder.UnitaryScalingSetting.ScaleBy = LantavoScaleBy.Scale;
                            SelectedItemsHolder.UnitaryScalingSetting.Factor = ScaleFactor;
                        }
                    }
                }
            }
            finally
            {
                this._changing = false;
            }
        }

        /// <summary>
        /// Final actions to close the story object
        /// </summary>
        public override void Cleanup()
        {
            // Detaches every handler the constructor attached, plus the one on the last job item,
            // before the base class finishes.
            PropertyChanged -= Own_PropertyChanged;
            SelectedItemsHolder.UnitaryPlacementSetting.PropertyChanged -= UnitaryPlacementSetting_PropertyChanged;
            SelectedItemsHolder.UnitaryScalingSetting.PropertyChanged -= UnitaryScalingSetting_PropertyChanged;
            SelectedItemsHolder.PropertyChanged -= SelectedItemsHolder_PropertyChanged;
            SelectedItemsHolder.SelectedItemsChanged -= SelectedItemsHolder_SelectedItemsChanged;

            if (_lastJobItem != null)
            {
                _lastJobItem.PropertyChanged -= JobItem_PropertyChanged;
            }

            base.Cleanup();
        }
    }
}
