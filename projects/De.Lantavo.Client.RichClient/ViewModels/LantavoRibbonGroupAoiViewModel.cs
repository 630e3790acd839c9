/*
 * Lets the user edit an area of interest inside the scaled page of the selected job area, and
 * keeps it in step with a shared preview settings container. A private HelperRectangle holds the
 * geometry: an outer size, four borders, and an inner width and height, all in the frame of the
 * page's current rotation. Edits to the bound border, offset and size properties pass through the
 * class's own PropertyChanged handler into that rectangle. From there they go out to the container
 * as fractions of the unrotated outer size. Container changes flow back the other way and reach
 * the bound properties through the dispatcher helper. Selecting a matching job area, or changing
 * its rotation, scaling or page size, recomputes the image size, rebuilds or rotates the rectangle
 * and refills the list of fitting page sizes. Most handlers expect both the container, which
 * arrives only by message, and the rectangle to be set before edits come in.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using De.Lantavo.Client.RichClient.ViewModelsNew.Helper;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo;
using De.DorraRo.Model;



namespace De.Lantavo.Client.RichClient.ViewModels
{
    /// <summary>
    /// Subclasses supply JobType, which decides which preview settings container messages and which
    /// selected job areas this instance accepts.
    /// </summary>
    public abstract class LantavoRibbonGroupAoiViewModel : LantavoJobSelectedItemsHolderViewModelBase
    {
        #region Fields

        /// <summary>
        /// There is one guard per guarded property. Each setter stores and announces a new value
        /// only when entering its own guard reports success, and the using statement leaves the
        /// guard block again on dispose.
        /// </summary>
        private readonly LantavoBlockGuard _blockGuardAoiHeight = new LantavoBlockGuard();

        private readonly LantavoBlockGuard _blockGuardAoiWidth = new LantavoBlockGuard();

        private readonly LantavoBlockGuard _blockGuardAoiOffsetY = new LantavoBlockGuard();

        private readonly LantavoBlockGuard _blockGuardAoiOffsetX = new LantavoBlockGuard();

        private readonly LantavoBlockGuard _blockGuardBorderTop = new LantavoBlockGuard();

        private readonly LantavoBlockGuard _blockGuardBorderBottom = new LantavoBlockGuard();

        private readonly LantavoBlockGuard _blockGuardBorderLeft = new LantavoBlockGuard();

        private readonly LantavoBlockGuard _blockGuardBorderRight = new LantavoBlockGuard();

        /// <summary>
        /// Holds the area of interest as fractions of the unrotated outer size, as written by
        /// ApplyValuesToAreaPreviewSettingsContainer. It is received by message and replaced, with
        /// its change subscription moved along, whenever a matching container message arrives.
        /// </summary>
        private LantavoAreaPreviewSettingsContainer _areaPreviewSettingsContainer;

        /// <summary>
        /// The job area whose PropertyChanged event is currently subscribed. It is null when the
        /// selection holds no area of a matching job type.
        /// </summary>
        private LantavoJobArea _currentJobArea;

        /// <summary>
        /// Zero digits, so ImageWidth and ImageHeight show whole numbers, with halves rounded away
        /// from zero: 148.5 becomes 149.
        /// </summary>
        private const int ROUNDING_DIGITS = 0;

        private const MidpointRounding ROUNDING_METHOD = MidpointRounding.AwayFromZero;

        /// <summary>
        /// Slack added to the outer size when UpdatePages checks whether a page size fits, so a
        /// page at most 0.1 larger than the outer size in either direction still counts as fitting.
        /// </summary>
        private const double TOLERANCE_MM = 0.1;

        /// <summary>
        /// The scaled page width and height before rounding, in the unrotated orientation. They
        /// become the outer size of each newly built HelperRectangle, which is then rotated to the
        /// area's rotation.
        /// </summary>
        private double _imageWidthNotRounded;

        private double _imageHeightNotRounded;

        /// <summary>
        /// Working geometry of the area of interest in the current rotation. It stays null until a
        /// selection with non-zero unrounded sizes has been handled, and all edits from the bound
        /// properties and from the container end up in this one instance.
        /// </summary>
        private HelperRectangle _helperRectangle;

        private readonly ILantavoPageSizeProvider _pageSizeProvider;

        /// <summary>
        /// Backing list for Pages. UpdatePages clears and refills this same instance, so bindings
        /// see collection change notifications instead of a new Pages value.
        /// </summary>
        private ObservableCollection<LantavoPageSize> _pages = new ObservableCollection<LantavoPageSize>();

        /// <summary>
        /// Created lazily by the command getter and then reused, so every binding gets the same
        /// command instance.
        /// </summary>
        private RelayCommand _resetAoiCommand;

        private RelayCommand<LantavoPageSize> _setPageCommand;

        #endregion

        #region Constructors

        /// <summary>
        /// Validates the providers and subscribes to the active page size list, the selection and
        /// its own property changes. It then asks by message for the area preview settings
        /// container, which arrives later through HandleAreaPreviewSettingsContainerMessage.
        /// JobType is read here, in the base constructor, so a subclass must return it without
        /// relying on its own constructor having run.
        /// </summary>
        protected LantavoRibbonGroupAoiViewModel(ILantavoProviders providers)
            : base(providers)
        {
            #region Parameter Checks

            if (providers == null)
            {
                throw new System.ArgumentNullException("providers");
            }

            if (providers.PageSizeProvider == null)
            {
                throw new System.ArgumentException("PageSizeProvider");
            }

            #endregion

            // Kept because UpdatePages reads its active list entries on every refresh.
            _pageSizeProvider = providers.PageSizeProvider;

            // Register on property changed notification of page sizes collection
            _pageSizeProvider.PageSizeHelperProvider.ActiveListEntries.CollectionChanged +=
                PageSizeProvider_ActivePageSizesCollectionChanged;

            // A selection change is the point where the job area, the image size and the helper
            // rectangle are set up.
            SelectedItemsHolder.SelectedItemsChanged += SelectedItemsHolder_SelectedItemsChanged;
            // Own property changes are routed to LantavoRibbonGroupAoiViewModel_PropertyChanged.
            // That is how edits of the bound properties reach the helper rectangle; the setters
            // themselves do no geometry work.
            PropertyChanged += LantavoRibbonGroupAoiViewModel_PropertyChanged;

            // Message registrations and sends
            Messenger.Default.Register<LantavoAreaPreviewSettingsContainerMessageObject>(this,
                HandleAreaPreviewSettingsContainerMessage);
            // Registration comes before this request, so a reply carrying the container can
            // already be received.
            Messenger.Default.Send(new LantavoRequestAreaPreviewSettingsContainerMessageObject(JobType));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Compared with HasAny, not equality, against the job type of container messages and of
        /// the selected job item.
        /// </summary>
        protected abstract LantavoJobTypes JobType { get; }

        #region Commands

        /// <summary>
        /// Sets the four borders to zero one after another, and each assignment goes through the
        /// property-changed handler. With chaining on, BorderTop calls SetChainedBorders(0) and
        /// clears all borders at once. Either way the inner area ends up filling the outer size, so
        /// outer 200 by 100 gives inner 200 by 100 at offset 0,0. Borders already at zero raise
        /// nothing, since the setters ignore equal values.
        /// </summary>
        public RelayCommand ResetAoiCommand
        {
            get
            {
                return _resetAoiCommand ?? (_resetAoiCommand = new RelayCommand(
                    () =>
                    {
                        try
                        {
                            BorderTop = 0;
                            BorderBottom = 0;
                            BorderLeft = 0;
                            BorderRight = 0;
                        }
                        catch (Exception e)
                        {
                            LantavoTracer.TraceException(e);
                        }
                    }));
            }
        }

        /// <summary>
        /// Resizes the inner area to the chosen page's height and then width, keeping the top and
        /// left borders where the new size fits. It then writes the relative result to the
        /// container. The command itself sets none of the bound properties.
        /// </summary>
        public RelayCommand<LantavoPageSize> SetPageCommand
        {
            get
            {
                return _setPageCommand ?? (_setPageCommand = new RelayCommand<LantavoPageSize>(
                    x =>
                    {
                        try
                        {
                            // Does nothing until a selection has built the rectangle, and nothing
                            // for a null page.
                            if (_helperRectangle != null && x != null)
                            {
                                _helperRectangle.SetInnerSizeByPageSize(x);

                                // The container gets fractions of the unrotated page, whatever the
                                // current rotation.
                                ApplyValuesToAreaPreviewSettingsContainer();
                            }
                        }
                        catch (Exception e)
                        {
                            LantavoTracer.TraceException(e);
                        }
                    }));
            }
        }

        #endregion

        #region Areas of interest (aoi)

        #region Borders

        public const string BorderTopPropertyName = "BorderTop";

        private double _borderTop;

        /// <summary>
        /// Distance from the top outer edge to the area of interest, in the units of the rotated
        /// image. While AreBordersChained is set, the property-changed handler applies a change
        /// here to all four borders.
        /// </summary>
        public double BorderTop
        {
            get
            {
                return _borderTop;
            }

            set
            {
                // Exact comparison, so only a different value passes. Feedback from
                // UpdateUiAoiProperties that repeats the stored value therefore stays silent.
                if (_borderTop != value)
                {
                    using (var blockHelper = _blockGuardBorderTop.EnterBlock())
                    {
                        if (blockHelper.Successful)
                        {
                            _borderTop = value;

                            RaisePropertyChanged(BorderTopPropertyName);
                        }
                    }
                }
            }
        }

        public const string BorderBottomPropertyName = "BorderBottom";

        private double _borderBottom;

        public double BorderBottom
        {
            get
            {
                return _borderBottom;
            }

            set
            {
                if (_borderBottom != value)
                {
                    using (var blockHelper = _blockGuardBorderBottom.EnterBlock())
                    {
                        if (blockHelper.Successful)
                        {
                            _borderBottom = value;

                            RaisePropertyChanged(BorderBottomPropertyName);
                        }
                    }
                }
            }
        }

        public const string BorderLeftPropertyName = "BorderLeft";

        private double _borderLeft;

        public double BorderLeft
        {
            get
            {
                return _borderLeft;
            }

            set
            {
                if (_borderLeft != value)
                {
                    using (var blockHelper = _blockGuardBorderLeft.EnterBlock())
                    {
                        if (blockHelper.Successful)
                        {
                            _borderLeft = value;

                            RaisePropertyChanged(BorderLeftPropertyName);
                        }
                    }
                }
            }
        }

        public const string BorderRightPropertyName = "BorderRight";

        private double _borderRight;

        public double BorderRight
        {
            get
            {
                return _borderRight;
            }

            set
            {
                if (_borderRight != value)
                {
                    using (var blockHelper = _blockGuardBorderRight.EnterBlock())
                    {
                        if (blockHelper.Successful)
                        {
                            _borderRight = value;

                            RaisePropertyChanged(BorderRightPropertyName);
                        }
                    }
                }
            }
        }

        #endregion

        #region Aoi Size and Offset

        public const string AoiOffsetXPropertyName = "AoiOffsetX";

        private double _aoiOffsetX;

        /// <summary>
        /// The left border seen as an offset. The handler moves the area and keeps its width where
        /// it fits, whereas BorderLeft resizes the area.
        /// </summary>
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
                    using (var blockHelper = _blockGuardAoiOffsetX.EnterBlock())
                    {
                        if (blockHelper.Successful)
                        {
                            _aoiOffsetX = value;

                            RaisePropertyChanged(AoiOffsetXPropertyName);
                        }
                    }
                }
            }
        }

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
                    using (var blockHelper = _blockGuardAoiOffsetY.EnterBlock())
                    {
                        if (blockHelper.Successful)
                        {
                            _aoiOffsetY = value;

                            RaisePropertyChanged(AoiOffsetYPropertyName);
                        }
                    }
                }
            }
        }

        public const string AoiWidthPropertyName = "AoiWidth";

        private double _aoiWidth;

        /// <summary>
        /// Inner width. The handler keeps the left border and takes the difference from the right
        /// border; it moves the left border only when the right border reaches zero.
        /// </summary>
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
                    using (var blockHelper = _blockGuardAoiWidth.EnterBlock())
                    {
                        if (blockHelper.Successful)
                        {
                            _aoiWidth = value;

                            RaisePropertyChanged(AoiWidthPropertyName);
                        }
                    }
                }
            }
        }

        public const string AoiHeightPropertyName = "AoiHeight";

        private double _aoiHeight;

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
                    using (var blockHelper = _blockGuardAoiHeight.EnterBlock())
                    {
                        if (blockHelper.Successful)
                        {
                            _aoiHeight = value;

                            RaisePropertyChanged(AoiHeightPropertyName);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// The <see cref="AreBordersChainedPropertyName" /> property's name.
        /// </summary>
        public const string AreBordersChainedPropertyName = "AreBordersChained";

        private bool _areBordersChained;

        /// <summary>
        /// Sets and gets the AreBordersChained property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool AreBordersChained
        {
            get
            {
                return _areBordersChained;
            }

            set
            {
                if (_areBordersChained != value)
                {
                    _areBordersChained = value;
                    RaisePropertyChanged(AreBordersChainedPropertyName);
                }
            }
        }

        #endregion

        /// <summary>
        /// The <see cref="ShowAoi" /> property's name.
        /// </summary>
        public const string ShowAoiPropertyName = "ShowAoi";

        private bool _showAoi;

        /// <summary>
        /// Gets and sets a flag indicating whether aoi indicators should be
        /// displayed on the preview or not. Changes to that property's value raise the PropertyChanged event.
        /// </summary>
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
        /// The <see cref="ShowAoiIsEnabled" /> property's name.
        /// </summary>
        public const string ShowAoiIsEnabledPropertyName = "ShowAoiIsEnabled";

        /// <summary>
        /// Written in this class only by the container change handler; nothing here sends it back
        /// to the container.
        /// </summary>
        private bool _showAoiIsEnabled;

        /// <summary>
        /// Sets and gets the ShowAoiIsEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ShowAoiIsEnabled
        {
            get
            {
                return _showAoiIsEnabled;
            }

            set
            {
                if (_showAoiIsEnabled != value)
                {
                    _showAoiIsEnabled = value;
                    RaisePropertyChanged(ShowAoiIsEnabledPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ImageWidth" /> property's name.
        /// </summary>
        public const string ImageWidthPropertyName = "ImageWidth";

        /// <summary>
        /// Rounded scaled page size after rotation, used for display. The geometry uses the
        /// unrounded fields instead.
        /// </summary>
        private double _imageWidth;

        /// <summary>
        /// Gets and sets the width and envelope of the current job item. Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double ImageWidth
        {
            get
            {
                return _imageWidth;
            }

            set
            {
                if (_imageWidth != value)
                {
                    _imageWidth = value;

                    RaisePropertyChanged(ImageWidthPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ImageHeight" /> property's name.
        /// </summary>
        public const string ImageHeightPropertyName = "ImageHeight";

        private double _imageHeight;

        /// <summary>
        /// Gets and sets the height and envelope of the current job item. Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double ImageHeight
        {
            get
            {
                return _imageHeight;
            }

            set
            {
                if (_imageHeight != value)
                {
                    _imageHeight = value;

                    RaisePropertyChanged(ImageHeightPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="Pages" /> property's name.
        /// </summary>
        public const string PagesPropertyName = "Pages";

        /// <summary>
        /// Gets and sets the collection of page sizes. Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<LantavoPageSize> Pages
        {
            get
            {
                return _pages;
            }

            private set
            {
                if (_pages != value)
                {
                    _pages = value;
                    RaisePropertyChanged(PagesPropertyName);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds the page list whenever the provider's active entries change. The work goes to
        /// the dispatcher helper without being awaited, and any exception inside is traced rather
        /// than thrown.
        /// </summary>
        private void PageSizeProvider_ActivePageSizesCollectionChanged(
            object sender,
            EventArgs e)
        {
            LantavoDispatcherHelper.RunNormalPriorityAsync(
                () =>
                {
                    try
                    {
                        UpdatePages();
                    }
                    catch (Exception exc)
                    {
                        LantavoTracer.TraceException(exc);
                    }
                });
        }

        /// <summary>
        /// Turns each change of a bound property into one HelperRectangle edit, followed by a write
        /// of the relative values to the container. The values arrive in the current rotation, the
        /// same frame the rectangle is kept in.
        /// </summary>
        private void LantavoRibbonGroupAoiViewModel_PropertyChanged(
            object sender,
            PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Sends the flag to the container, then refreshes the bound values from the
                    // rectangle so they are current when the indicators appear.
                    case ShowAoiPropertyName:
                        // Synchronize show aoi
                        _areaPreviewSettingsContainer.ShowAoi = ShowAoi;
                        UpdateUiAoiProperties();

                        break;

                    #region Aoi indicators changed layer side => modify helper rectangle

                    case BorderTopPropertyName:
                        // With chaining on, the new top value becomes the size of all four
                        // borders, capped by SetChainedBorders at half the smaller outer side.
                        if (AreBordersChained)
                        {
                            _helperRectangle.SetChainedBorders(BorderTop);
                        }
                        else
                        {
                            _helperRectangle.UpdateInnerTop(BorderTop);
                        }

                        ApplyValuesToAreaPreviewSettingsContainer();
                        break;

                    // There is no chaining branch here or for left and right. These edits move one
                    // border and clear the rectangle's chained flag if the value changed, while
                    // AreBordersChained keeps its value until UpdateUiAoiProperties copies the
                    // flag back.
                    case BorderBottomPropertyName:
                        _helperRectangle.UpdateInnerBottom(BorderBottom);

                        ApplyValuesToAreaPreviewSettingsContainer();
                        break;

                    // Feeds the absolute height straight in. The top border is kept and the bottom
                    // border absorbs the change.
                    case AoiHeightPropertyName:
                        _helperRectangle.UpdateInnerHeight(AoiHeight);

                        ApplyValuesToAreaPreviewSettingsContainer();
                        break;

                    // Moves the area vertically with its height kept, shrinking the height only
                    // when the bottom border reaches zero.
                    case AoiOffsetYPropertyName:
                        _helperRectangle.UpdateOffsetY(AoiOffsetY);

                        ApplyValuesToAreaPreviewSettingsContainer();
                        break;

                    case BorderLeftPropertyName:
                        _helperRectangle.UpdateInnerLeft(BorderLeft);

                        ApplyValuesToAreaPreviewSettingsContainer();
                        break;

                    case BorderRightPropertyName:
                        _helperRectangle.UpdateInnerRight(BorderRight);

                        ApplyValuesToAreaPreviewSettingsContainer();
                        break;

                    case AoiWidthPropertyName:
                        _helperRectangle.UpdateInnerWidth(AoiWidth);

                        ApplyValuesToAreaPreviewSettingsContainer();
                        break;

                    case AoiOffsetXPropertyName:
                        _helperRectangle.UpdateOffsetX(AoiOffsetX);

                        ApplyValuesToAreaPreviewSettingsContainer();
                        break;

                    // Switching chaining on snaps all borders to BorderTop. Switching it off
                    // changes no geometry and writes nothing to the container.
                    case AreBordersChainedPropertyName:
                        if (AreBordersChained)
                        {
                            _helperRectangle.SetChainedBorders(BorderTop);

                            ApplyValuesToAreaPreviewSettingsContainer();
                        }
                        break;

                        #endregion
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Handles the message carrying the <see cref="LantavoAreaPreviewSettingsContainer"/>
        /// </summary>
        /// <param name="messageObject"></param>
        private void HandleAreaPreviewSettingsContainerMessage(
            LantavoAreaPreviewSettingsContainerMessageObject messageObject)
        {
            // Accepts a container only from messages whose job type matches JobType by HasAny. A
            // matching message with a null container leaves this instance with no container and no
            // subscription.
            try
            {
                if (messageObject == null)
                {
                    LantavoTracer.TraceWarning(
                        "Can't handle the LantavoAreaPreviewSettingsContainerMessageObject, because the message is null");
                    return;
                }

                if (LantavoJobDefinitionExtensions.HasAny(messageObject.JobType, JobType))
                {
                    // Unregister of event of olf container
                    if (_areaPreviewSettingsContainer != null)
                    {
                        // The previous container is dropped first, so only one container at a time
                        // drives this view model.
                        _areaPreviewSettingsContainer.PropertyChanged -= AreaPreviewSettingsContainer_PropertyChanged;
                    }

                    _areaPreviewSettingsContainer = messageObject.Container;

                    // register on change event
                    if (_areaPreviewSettingsContainer != null)
                    {
                        _areaPreviewSettingsContainer.PropertyChanged += AreaPreviewSettingsContainer_PropertyChanged;
                    }
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Applies outside changes of the container to this view model. Flag changes are copied to
        /// the bound properties through the dispatcher helper. For a size or offset change, the
        /// relative value is scaled by the outer size of an unrotated copy and applied to that
        /// copy. The copy is then rotated back to the current rotation and copied into the
        /// rectangle, and the bound properties are refreshed.
        /// </summary>
        private async void AreaPreviewSettingsContainer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case ShowAoiPropertyName:
                        // Awaited, so the flag is set before the handler returns to its caller's
                        // continuation.
                        await LantavoDispatcherHelper.RunNormalPriorityAsync(() => { ShowAoi = _areaPreviewSettingsContainer.ShowAoi; });
                        break;

                    case ShowAoiIsEnabledPropertyName:
                        await LantavoDispatcherHelper.RunNormalPriorityAsync(
                            () => { ShowAoiIsEnabled = _areaPreviewSettingsContainer.ShowAoiIsEnabled; });
                        break;

                        #region Area indicators changed from outside

                    case AoiHeightPropertyName:
                    {
                        // Working on an unrotated copy matches the frame of the container's
                        // fractions. With outer 200 by 100 stored rotated by 90 as 100 by 200, a
                        // relative height of 0.5 becomes 50, half of the unrotated height 100, and
                        // after rotating back it is the inner width.
                        HelperRectangle helper = new HelperRectangle(_helperRectangle);
                        helper.ApplyRotation(LantavoRotation.Unrotated);

                        helper.UpdateInnerHeight(_areaPreviewSettingsContainer.AoiHeight * helper.OuterHeight);

                        helper.ApplyRotation(_helperRectangle.Rotation);

                        // CopyContent also carries over the copy's chained flag, which the Update
                        // call cleared if the value changed.
                        _helperRectangle.CopyContent(helper);
                        UpdateUiAoiProperties();
                    }
                        break;

                    case AoiOffsetXPropertyName:
                    {
                        // Same steps as the height case, with the offset scaled by the unrotated
                        // outer width.
                        HelperRectangle helper = new HelperRectangle(_helperRectangle);
                        helper.ApplyRotation(LantavoRotation.Unrotated);

                        helper.UpdateOffsetX(_areaPreviewSettingsContainer.AoiOffsetX * helper.OuterWidth);

                        helper.ApplyRotation(_helperRectangle.Rotation);

                        _helperRectangle.CopyContent(helper);
                        UpdateUiAoiProperties();
                    }
                        break;

                    case AoiOffsetYPropertyName:
                    {
                        // Same steps, with the offset scaled by the unrotated outer height.
                        HelperRectangle helper = new HelperRectangle(_helperRectangle);
                        helper.ApplyRotation(LantavoRotation.Unrotated);

                        helper.UpdateOffsetY(_areaPreviewSettingsContainer.AoiOffsetY * helper.OuterHeight);

                        helper.ApplyRotation(_helperRectangle.Rotation);

                        _helperRectangle.CopyContent(helper);
                        UpdateUiAoiProperties();
                    }
                        break;

                    case AoiWidthPropertyName:
                    {
                        // Same steps, with the width scaled by the unrotated outer width.
                        HelperRectangle helper = new HelperRectangle(_helperRectangle);
                        helper.ApplyRotation(LantavoRotation.Unrotated);

                        helper.UpdateInnerWidth(_areaPreviewSettingsContainer.AoiWidth * helper.OuterWidth);

                        helper.ApplyRotation(_helperRectangle.Rotation);

                        _helperRectangle.CopyContent(helper);
                        UpdateUiAoiProperties();
                    }
                        break;

                        #endregion
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Reacts to a new selection. It leaves the old area and adopts the selected area if its
        /// job item's type matches. It then recomputes the image size, rebuilds the rectangle from
        /// the container's fractions in the area's rotation, and refills the page list.
        /// </summary>
        private async void SelectedItemsHolder_SelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Set event registration => one time only
                if (_currentJobArea != null)
                {
                    // Unsubscribing before anything else prevents a second subscription when the
                    // same area stays selected, and releases an area that is no longer in range.
                    _currentJobArea.PropertyChanged -= CurrentJobArea_PropertyChanged;
                }

                var currentPage = GetCurrentJobAreaFromSelection(true);

                // All links from the area down to the job item must be present; otherwise the area
                // is treated as out of range.
                if (currentPage?.JobPage?.JobFile?.JobItem != null &&
                    LantavoJobDefinitionExtensions.HasAny(currentPage.JobPage.JobFile.JobItem.JobType, JobType))
                {
                    // If in range 
                    _currentJobArea = currentPage;

                    // Set event registration => one time only
                    _currentJobArea.PropertyChanged += CurrentJobArea_PropertyChanged;

                    // Awaited, so the unrounded sizes used next belong to the new area.
                    await UpdateMaximumValues();

                    // The rectangle is rebuilt only when both unrounded sizes are non-zero;
                    // otherwise _helperRectangle keeps whatever it held before.
                    if (_currentJobArea != null && _imageWidthNotRounded != 0
                        && _imageHeightNotRounded != 0)
                    {
                        // Built unrotated from the container's fractions and then rotated, because
                        // those fractions refer to the unrotated page. The container must have
                        // arrived by now, since this constructor reads it.
                        _helperRectangle = new HelperRectangle(
                            _imageWidthNotRounded,
                            _imageHeightNotRounded,
                            _areaPreviewSettingsContainer);

                        _helperRectangle.ApplyRotation(_currentJobArea.UnitaryEffectiveRotation);
                    }

                    // Runs even when no new rectangle was built, so the list then follows the
                    // previous rectangle, or ends empty if there is none.
                    UpdatePages();
                }
                else
                {
                    // If not in range
                    _currentJobArea = null;
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Keeps the geometry in step with changes of the selected area. Rotation and scaling
        /// changes are followed only while ShowAoi is set; page size changes are followed whenever
        /// the new page size is not null.
        /// </summary>
        private async void CurrentJobArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(LantavoJobArea.UnitaryEffectiveRotation):
                        if (ShowAoi)
                        {
                            await UpdateMaximumValues();

                            // A rotation only re-orients the existing geometry, so its position
                            // relative to the page is kept.
                            _helperRectangle.ApplyRotation(_currentJobArea.UnitaryEffectiveRotation);

                            UpdatePages();

                            UpdateUiAoiProperties();
                        }
                        break;

                    case nameof(LantavoJobArea.UnitaryScalingPercentage):
                        if (ShowAoi)
                        {
                            await UpdateMaximumValues();

                            // Scaling changes the outer size, so the rectangle is rebuilt from the
                            // container's fractions rather than rotated. This keeps the area at
                            // the same fractions of the page.
                            _helperRectangle = new HelperRectangle(
                                _imageWidthNotRounded,
                                _imageHeightNotRounded,
                                _areaPreviewSettingsContainer);

                            _helperRectangle.ApplyRotation(_currentJobArea.UnitaryEffectiveRotation);

                            UpdatePages();

                            UpdateUiAoiProperties();
                        }
                        break;

                    // Checks for a non-null page size instead of ShowAoi.
                    case nameof(LantavoJobArea.SelectedPageSize):
                        if (_currentJobArea?.SelectedPageSize != null)
                        {
                            await UpdateMaximumValues();

                            _helperRectangle = new HelperRectangle(
                                _imageWidthNotRounded,
                                _imageHeightNotRounded,
                                _areaPreviewSettingsContainer);

                            if (_currentJobArea != null)
                            {
                                _helperRectangle.ApplyRotation(_currentJobArea.UnitaryEffectiveRotation);
                            }

                            UpdatePages();

                            UpdateUiAoiProperties();
                        }

                        break;
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Rebuilds the page list from the active page sizes. Each entry is offered as given and
        /// with its sides swapped, whenever that orientation fits the rectangle's current outer
        /// size plus TOLERANCE_MM. For outer 210 by 297 and an entry 210 by 297, the first test
        /// passes (210 ≤ 210.1, 297 ≤ 297.1) and the swapped test fails (297 &gt; 210.1), so only
        /// the portrait entry is added. A square entry that fits is added twice.
        /// </summary>
        private void UpdatePages()
        {
            // Cleared first, so the list ends empty when there is no rectangle.
            _pages.Clear();

            if (_helperRectangle != null)
            {
                foreach (LantavoPageSizeHelper pageSizeEntry in _pageSizeProvider.PageSizeHelperProvider.ActiveListEntries)
                {
                    if (pageSizeEntry.Width <= _helperRectangle.OuterWidth + TOLERANCE_MM
                        && pageSizeEntry.Height <= _helperRectangle.OuterHeight + TOLERANCE_MM)
                    {
                        LantavoPageSize page = new LantavoPageSize
                                             {
                                                 Height =
                                                     pageSizeEntry.Height,
                                                 Width =
                                                     pageSizeEntry.Width
                                             };

                        page.DisplayName = pageSizeEntry.DisplayName + " (portrait)";

                        _pages.Add(page);
                    }

                    // Sides swapped: the entry's height is tested against the outer width and its
                    // width against the outer height.
                    if (pageSizeEntry.Height <= _helperRectangle.OuterWidth + TOLERANCE_MM
                        && pageSizeEntry.Width <= _helperRectangle.OuterHeight + TOLERANCE_MM)
                    {
                        LantavoPageSize page = new LantavoPageSize
                                             {
                                                 Width =
                                                     pageSizeEntry.Height,
                                                 Height =
                                                     pageSizeEntry.Width
                                             };

                        page.DisplayName = pageSizeEntry.DisplayName + " (landscape)";

                        _pages.Add(page);
                    }
                }
            }
        }

        /// <summary>
        /// if <see cref="_helperRectangle"/> and <see cref="_areaPreviewSettingsContainer"/> are not null, this method
        /// applies the values in the <param cref="_helperRectangle"></param>. Those values are stored in the <see cref="_areaPreviewSettingsContainer"/>
        /// and therefor made available about to the user interface.
        /// </summary>
        /// <remarks> ApplyValuesToAreaPreviewSettingsContainer() and UpdateUiAoiProperties() may seem redundant, but one never 
        /// knows where <see cref="_helperRectangle"/> or <see cref="_areaPreviewSettingsContainer"/> come from.</remarks>
        private void ApplyValuesToAreaPreviewSettingsContainer()
        {
            // Works on an unrotated copy, so the container gets fractions of the unrotated page
            // whatever the current rotation. An unrotated outer 200 by 100 with left 20, top 10
            // and inner 160 by 80 gives offsets of 0.1 and 0.1 and sizes of 0.8 and 0.8.
            if (_helperRectangle != null && _areaPreviewSettingsContainer != null)
            {
                HelperRectangle helper = new HelperRectangle(_helperRectangle);
                helper.ApplyRotation(LantavoRotation.Unrotated);

                _areaPreviewSettingsContainer.AoiOffsetY = helper.OffsetYRel;
                _areaPreviewSettingsContainer.AoiOffsetX = helper.OffsetXRel;
                _areaPreviewSettingsContainer.AoiHeight = helper.InnerHeightRel;
                _areaPreviewSettingsContainer.AoiWidth = helper.InnerWidthRel;
            }
        }

        /// <summary>
        /// If <see cref="_helperRectangle"/> is not null, this method
        /// updates the user interface by setting the values of <see cref="_helperRectangle"/> to the properties,
        /// which are connetcted (have a binding) to user interface elements.
        /// </summary>
        private void UpdateUiAoiProperties()
        {
            if (_helperRectangle != null)
            {
                // Copies absolute values in the current rotation. Each setter that changes raises
                // PropertyChanged, so the property-changed handler feeds the same value back into
                // the rectangle. There the Update methods find it unchanged and leave the geometry
                // as is, before the handler writes the container again.
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    AoiHeight = _helperRectangle.InnerHeight;
                    AoiWidth = _helperRectangle.InnerWidth;
                    AoiOffsetX = _helperRectangle.OffsetX;
                    AoiOffsetY = _helperRectangle.OffsetY;

                    // Chaining is switched off before the borders are set, so that BorderTop
                    // does not re-chain all borders with an outdated flag.
                    if (!_helperRectangle.BordersAreChained)
                    {
                        AreBordersChained = false;
                    }

                    BorderBottom = _helperRectangle.InnerBottom;
                    // If chaining is still on, the handler of BorderTop re-chains all borders to
                    // this value, which the rectangle already holds.
                    BorderTop = _helperRectangle.InnerTop;
                    BorderLeft = _helperRectangle.InnerLeft;
                    BorderRight = _helperRectangle.InnerRight;

                    // Switching chaining on is done last, so that the border values above do not
                    // trigger chaining with an outdated value.
                    AreBordersChained = _helperRectangle.BordersAreChained;
                });
            }
        }

        /// <summary>
        /// Recomputes the unrounded scaled page size and the rounded, rotation-aware display size.
        /// A 210 by 297 page at 50 percent gives 105 and 148.5, shown as ImageWidth 105 and
        /// ImageHeight 149, or swapped to 149 by 105 when rotated by 90 or 270.
        /// </summary>
        private async Task UpdateMaximumValues()
        {
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                // Without a page size only the display values are zeroed; the unrounded fields
                // keep their previous values.
                if (_currentJobArea?.SelectedPageSize != null)
                {
                    _imageWidthNotRounded = _currentJobArea.SelectedPageSize.Width *
                                            _currentJobArea.UnitaryScalingPercentage / 100.0;

                    _imageHeightNotRounded = _currentJobArea.SelectedPageSize.Height *
                                             _currentJobArea.UnitaryScalingPercentage / 100.0;

                    switch (_currentJobArea.UnitaryEffectiveRotation)
                    {
                        case LantavoRotation.Unrotated:
                        case LantavoRotation.Rotation180:
                            ImageWidth = Math.Round(_imageWidthNotRounded, ROUNDING_DIGITS, ROUNDING_METHOD);
                            ImageHeight = Math.Round(_imageHeightNotRounded, ROUNDING_DIGITS, ROUNDING_METHOD);
                            break;

                        // Quarter turns swap the sides for display only; the unrounded fields stay
                        // in the page's own orientation.
                        case LantavoRotation.Rotation90:
                        case LantavoRotation.Rotation270:
                            ImageHeight = Math.Round(_imageWidthNotRounded, ROUNDING_DIGITS, ROUNDING_METHOD);
                            ImageWidth = Math.Round(_imageHeightNotRounded, ROUNDING_DIGITS, ROUNDING_METHOD);
                            break;

                        // Any other rotation value zeroes the display size but leaves the
                        // unrounded values computed above.
                        default:
                            ImageHeight = 0;
                            ImageWidth = 0;
                            break;
                    }
                }
                else
                {
                    ImageHeight = 0;
                    ImageWidth = 0;
                }
            });
        }

        private void ResetUiValues()
        {
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                BorderLeft = 0;
                BorderRight = 0;
                BorderTop = 0;
                BorderBottom = 0;
                AoiHeight = 0;
                AoiWidth = 0;
                AoiOffsetX = 0;
                AoiOffsetY = 0;
            });
        }

        #endregion

        #region Subclass

        /// <summary>
        /// This class represents an area and describes a bordered rectangle.
        /// </summary>
        private class HelperRectangle
        {
            #region Fields

            #endregion

            #region Constructors

            #region Public

            /// <summary>
            /// Takes left and top explicitly and derives right and bottom, so that left + width +
            /// right equals the outer width and top + height + bottom the outer height. For outer
            /// width 200, left 20 and width 160, right becomes 20. The values are stored as given,
            /// without clamping.
            /// </summary>
            public HelperRectangle(
                double outerWidth,
                double outerHeight,
                double innerWidth,
                double innerHeight,
                double innerLeft,
                double innerTop,
                LantavoRotation rotation)
            {
                OuterWidth = outerWidth;
                OuterHeight = outerHeight;
                InnerWidth = innerWidth;
                InnerHeight = innerHeight;
                InnerLeft = innerLeft;
                InnerTop = innerTop;

                InnerRight = outerWidth - innerLeft - innerWidth;
                InnerBottom = outerHeight - innerTop - innerHeight;

                Rotation = rotation;
            }

            public HelperRectangle(
                double outerWidth,
                double outerHeight,
                double innerWidth,
                double innerHeight,
                double innerLeft,
                double innerTop)
                : this
                      (
                      outerWidth,
                      outerHeight,
                      innerWidth,
                      innerHeight,
                      innerLeft,
                      innerTop,
                      LantavoRotation.Unrotated)
            {
            }

            /// <summary>
            /// Copies every value, including rotation and the chained flag. Edits on the copy
            /// therefore leave the source unchanged until CopyContent writes them back.
            /// </summary>
            public HelperRectangle(HelperRectangle sourceRect)
                : this(sourceRect.OuterWidth,
                       sourceRect.OuterHeight,
                       sourceRect.InnerWidth,
                       sourceRect.InnerHeight,
                       sourceRect.InnerLeft,
                       sourceRect.InnerTop,
                       sourceRect.Rotation)
            {
                BordersAreChained = sourceRect.BordersAreChained;
            }

            /// <summary>
            /// Builds absolute geometry from the container's fractions in a fixed order: width,
            /// height, then the offsets. Starting from zero borders, the width call puts all slack
            /// on the right, and the offset call then moves the area. With outer 200, width 0.8 and
            /// offset 0.1, this gives width 160 with right 40, then left 20 and right 20. Rotation
            /// is only recorded, not applied, so the fractions are read as if already in that
            /// rotation.
            /// </summary>
            public HelperRectangle(
                double outerWidth,
                double outerHeight,
                LantavoAreaPreviewSettingsContainer areaPreviewContainer,
                LantavoRotation rotation)
            {
                OuterWidth = outerWidth;
                OuterHeight = outerHeight;

                UpdateInnerWidth(areaPreviewContainer.AoiWidth * outerWidth);
                UpdateInnerHeight(areaPreviewContainer.AoiHeight * outerHeight);
                UpdateOffsetX(areaPreviewContainer.AoiOffsetX * outerWidth);
                UpdateOffsetY(areaPreviewContainer.AoiOffsetY * outerHeight);

                Rotation = rotation;
            }

            public HelperRectangle(
               double outerWidth,
               double outerHeight,
               LantavoAreaPreviewSettingsContainer areaPreviewContainer)
                : this(outerWidth, outerHeight, areaPreviewContainer, LantavoRotation.Unrotated)
            {

            }

            #endregion

            #endregion

            #region Properties

            #region Size and Pos

            /// <summary>
            /// The outer size is the image size in the current rotation. The inner values are
            /// absolute lengths in the same units.
            /// </summary>
            public double OuterWidth { get; private set; }

            public double OuterHeight { get; private set; }

            public double InnerWidth { get; private set; }

            /// <summary>
            /// Relative values divide by the outer size of the current rotation. Callers that need
            /// page-relative values take them from an unrotated copy.
            /// </summary>
            public double InnerWidthRel
            { get { return InnerWidth / OuterWidth; } }

            public double InnerHeight { get; private set; }

            public double InnerHeightRel
            { get { return InnerHeight / OuterHeight; } }

            public double InnerLeft { get; private set; }

            public double InnerTop { get; private set; }

            public double InnerRight { get; private set; }

            public double InnerBottom { get; private set; }

            /// <summary>
            /// The offsets are the left and top borders under another name. Changing them through
            /// UpdateOffsetX or UpdateOffsetY keeps the inner size instead of the opposite border.
            /// </summary>
            public double OffsetX
            { get { return InnerLeft; } }

            public double OffsetXRel
            { get { return InnerLeft / OuterWidth; } }

            public double OffsetY
            { get { return InnerTop; } }

            public double OffsetYRel
            { get { return InnerTop / OuterHeight; } }

            public LantavoRotation Rotation { get; private set; }

            /// <summary>
            /// Flags, if all four borders are chained and grouped, meaning that the borders have the same contents.
            /// </summary>
            public bool BordersAreChained { get; private set; }

            #endregion

            #endregion

            #region Methods

            #region Public

            /// <summary>
            /// Turns the geometry from the stored rotation to the requested one: it undoes the
            /// stored rotation back to Unrotated, then applies the target. From Rotation90 to
            /// Rotation270, Rotate90ccw first returns to unrotated, then Rotate90ccw again reaches
            /// 270, since 270 clockwise equals 90 counter-clockwise.
            /// </summary>
            public void ApplyRotation(LantavoRotation rotation)
            {
                if (rotation != Rotation)
                {
                    // First rotate back, then to the passed value.
                    RotateCounterClockwise(Rotation);
                    RotateClockwise(rotation);

                    Rotation = rotation;
                }
            }

            /// <summary>
            /// Overwrites every value, including the derived right and bottom, so this instance
            /// matches the source exactly.
            /// </summary>
            public void CopyContent(HelperRectangle source)
            {
                OuterWidth = source.OuterWidth;
                OuterHeight = source.OuterHeight;
                InnerWidth = source.InnerWidth;
                InnerHeight = source.InnerHeight;
                InnerLeft = source.InnerLeft;
                InnerTop = source.InnerTop;
                InnerRight = source.InnerRight;
                InnerBottom = source.InnerBottom;
                Rotation = source.Rotation;
                BordersAreChained = source.BordersAreChained;
            }

            /// <summary>
            /// Keeps the left border and gives the right border the remaining space. If that space
            /// would be negative, the right border becomes zero and the left border shrinks
            /// instead. For outer 100, left 30, width 50 and right 20, a new width of 80 gives
            /// right = max(100 - 30 - 80, 0) = 0 and left = 100 - 80 - 0 = 20.
            /// </summary>
            public void UpdateInnerWidth(double newInnerWidth)
            {
                // Clamped to the range from 0 to OuterWidth, so a width larger than the page fills
                // it and a negative width gives zero.
                newInnerWidth = Math.Min(Math.Max(newInnerWidth, 0), OuterWidth);

                if (newInnerWidth != InnerWidth)
                {
                    InnerRight = Math.Max(OuterWidth - InnerLeft - newInnerWidth, 0);
                    InnerLeft = Math.Max(OuterWidth - newInnerWidth - InnerRight, 0);

                    InnerWidth = newInnerWidth;
                    // Any change can break equal borders, so the flag is cleared.
                    // SetChainedBorders sets it again after its own updates.
                    BordersAreChained = false;
                }
            }

            /// <summary>
            /// Vertical counterpart of UpdateInnerWidth. It keeps the top border, takes the change
            /// from the bottom border, and moves the top border only when the bottom reaches zero.
            /// </summary>
            public void UpdateInnerHeight(double newInnerHeight)
            {
                newInnerHeight = Math.Min(Math.Max(newInnerHeight, 0), OuterHeight);

                if (newInnerHeight != InnerHeight)
                {
                    InnerBottom = Math.Max(OuterHeight - InnerTop - newInnerHeight, 0);
                    InnerTop = Math.Max(OuterHeight - newInnerHeight - InnerBottom, 0);

                    InnerHeight = newInnerHeight;
                    BordersAreChained = false;
                }
            }

            /// <summary>
            /// Only update inner left, which means to increase or decrease width.
            /// </summary>
            /// <param name="newInnerLeft"></param>
            public void UpdateInnerLeft(double newInnerLeft)
            {
                newInnerLeft = Math.Min(Math.Max(newInnerLeft, 0), OuterWidth);

                if (newInnerLeft != InnerLeft)
                {
                    // The right border stays fixed and the width absorbs the change; once the
                    // width reaches zero, the right border shrinks as well. For outer 100, left
                    // 10, width 60 and right 30, a new left of 80 gives width = max(100 - 80 - 30,
                    // 0) = 0 and right = 100 - 80 - 0 = 20.
                    InnerLeft = newInnerLeft;

                    InnerWidth = Math.Max(OuterWidth - InnerLeft - InnerRight, 0);
                    InnerRight = Math.Max(OuterWidth - InnerLeft - InnerWidth, 0);

                    BordersAreChained = false;
                }
            }

            /// <summary>
            /// Only update inner right, which means to increase or decrease width.
            /// </summary>
            /// <param name="newInnerRight"></param>
            public void UpdateInnerRight(double newInnerRight)
            {
                newInnerRight = Math.Min(Math.Max(newInnerRight, 0), OuterWidth);

                if (newInnerRight != InnerRight)
                {
                    // Mirror of UpdateInnerLeft. The left border stays, the width absorbs the
                    // change, and the left border gives way only once the width is zero.
                    InnerRight = newInnerRight;

                    InnerWidth = Math.Max(OuterWidth - InnerLeft - InnerRight, 0);
                    InnerLeft = Math.Max(OuterWidth - InnerRight - InnerWidth, 0);

                    BordersAreChained = false;
                }
            }

            /// <summary>
            /// Only update inner top, which means to increase or decrease height.
            /// </summary>
            /// <param name="newInnerTop"></param>
            public void UpdateInnerTop(double newInnerTop)
            {
                newInnerTop = Math.Min(Math.Max(newInnerTop, 0), OuterHeight);

                if (newInnerTop != InnerTop)
                {
                    // Top counterpart of UpdateInnerLeft: the bottom border stays fixed and the
                    // height absorbs the change.
                    InnerTop = newInnerTop;

                    InnerHeight = Math.Max(OuterHeight - InnerTop - InnerBottom, 0);
                    InnerBottom = Math.Max(OuterHeight - InnerTop - InnerHeight, 0);

                    BordersAreChained = false;
                }
            }

            /// <summary>
            /// Only update inner bottom, which means to increase or decrease height.
            /// </summary>
            /// <param name="newInnerBottom"></param>
            public void UpdateInnerBottom(double newInnerBottom)
            {
                newInnerBottom = Math.Min(Math.Max(newInnerBottom, 0), OuterHeight);

                if (newInnerBottom != InnerBottom)
                {
                    // Bottom counterpart: the top border stays fixed unless the height has already
                    // reached zero.
                    InnerBottom = newInnerBottom;

                    InnerHeight = Math.Max(OuterHeight - InnerBottom - InnerTop, 0);
                    InnerTop = Math.Max(OuterHeight - InnerBottom - InnerHeight, 0);

                    BordersAreChained = false;
                }
            }

            /// <summary>
            /// When X-Offset changes, the inner left should change accordingly,
            /// which also means a change of width and inner right.
            /// </summary>
            /// <param name="newOffsetX"></param>
            public void UpdateOffsetX(double newOffsetX)
            {
                newOffsetX = Math.Min(Math.Max(newOffsetX, 0), OuterWidth);

                // Compared against OffsetX, which reads InnerLeft.
                if (newOffsetX != OffsetX)
                {
                    // The width is kept and the right border absorbs the move. If the area no
                    // longer fits, the right border becomes zero and the width shrinks. For outer
                    // 100, left 10, width 60 and right 30, an offset of 70 gives right = max(100 -
                    // 70 - 60, 0) = 0 and width = 100 - 70 - 0 = 30.
                    InnerLeft = newOffsetX;

                    InnerRight = Math.Max(OuterWidth - InnerLeft - InnerWidth, 0);
                    InnerWidth = Math.Max(OuterWidth - InnerLeft - InnerRight, 0);

                    BordersAreChained = false;
                }
            }

            /// <summary>
            /// When Y-Offset changes, the inner top should change accordingly,
            /// which also means a change of height and inner bottom.
            /// </summary>
            /// <param name="newOffsetY"></param>
            public void UpdateOffsetY(double newOffsetY)
            {
                newOffsetY = Math.Min(Math.Max(newOffsetY, 0), OuterHeight);

                if (newOffsetY != OffsetY)
                {
                    // Vertical version of UpdateOffsetX: the height is kept and the bottom border
                    // absorbs the move until it reaches zero.
                    InnerTop = newOffsetY;

                    InnerBottom = Math.Max(OuterHeight - InnerTop - InnerHeight, 0);
                    InnerHeight = Math.Max(OuterHeight - InnerTop - InnerBottom, 0);

                    BordersAreChained = false;
                }
            }

            /// <summary>
            /// Sets all four borders to one size, capped at half the smaller outer side so the
            /// inner size cannot go negative. Outer 200 by 100 with a size of 70 gives borders of
            /// 50, inner height 0 and inner width 100. The flag is set after the updates because
            /// each of them clears it.
            /// </summary>
            public void SetChainedBorders(double borderSize)
            {
                double correctedBorderSize = Math.Min(Math.Min(OuterHeight, OuterWidth) / 2, borderSize);

                UpdateInnerTop(correctedBorderSize);
                UpdateInnerBottom(correctedBorderSize);
                UpdateInnerLeft(correctedBorderSize);
                UpdateInnerRight(correctedBorderSize);

                BordersAreChained = true;
            }

            /// <summary>
            /// Applies height first, then width, each through the clamped update, so a page larger
            /// than the outer size is cut down to it. Returns true only when both results equal the
            /// page exactly; a 300-high page in an outer height of 297 gives false.
            /// </summary>
            public bool SetInnerSizeByPageSize(LantavoPageSize pageSize)
            {
                if (pageSize != null)
                {
                    UpdateInnerHeight(pageSize.Height);
                    UpdateInnerWidth(pageSize.Width);

                    return InnerWidth == pageSize.Width
                        && InnerHeight == pageSize.Height;
                }

                return false;
            }

            #endregion

            #region Private

            /// <summary>
            /// Makes 90° clockwise-rotation of helper rectangle starting from LantavoRotation.Unrotated
            /// </summary>
            private void RotateClockwise(LantavoRotation rotation)
            {
                // Applies a rotation starting from Unrotated. Rotation270 is done as one 90-degree
                // counter-clockwise turn, and Unrotated or any other value does nothing.
                switch (rotation)
                {
                    case LantavoRotation.Rotation90:
                        Rotate90cw();
                        break;
                    case LantavoRotation.Rotation180:
                        Rotate180();
                        break;
                    case LantavoRotation.Rotation270:
                        Rotate90ccw();
                        break;
                }
            }

            /// <summary>
            /// Makes 90° counter-clockwise-rotation of helper rectangle starting from LantavoRotation.Unrotated
            /// </summary>
            private void RotateCounterClockwise(LantavoRotation rotation)
            {
                // Undoes a rotation back to Unrotated, applying for each case the inverse of the
                // turn RotateClockwise uses for the same value.
                switch (rotation)
                {
                    case LantavoRotation.Rotation90:
                        Rotate90ccw();
                        break;
                    case LantavoRotation.Rotation180:
                        Rotate180();
                        break;
                    case LantavoRotation.Rotation270:
                        Rotate90cw();
                        break;
                }
            }

            /// <summary>
            /// A quarter turn clockwise. The outer sides swap, the inner width and height swap, and
            /// each border moves one side on, with the old bottom becoming the left. Outer 200 by
            /// 100 with left 10, top 5, right 30 and bottom 15 becomes outer 100 by 200 with left
            /// 15, top 10, right 5 and bottom 30.
            /// </summary>
            private void Rotate90cw()
            {
                // Every value is read into a local before any is written, because each new value
                // comes from a different old property.
                var outerWidth = OuterHeight;
                var outerHeight = OuterWidth;
                var innerWidth = InnerHeight;
                var innerHeight = InnerWidth;
                var innerLeft = InnerBottom;
                var innerTop = InnerLeft;
                var innerRight = InnerTop;
                var innerBottom = InnerRight;

                OuterWidth = outerWidth;
                OuterHeight = outerHeight;
                InnerWidth = innerWidth;
                InnerHeight = innerHeight;
                InnerLeft = innerLeft;
                InnerTop = innerTop;
                InnerRight = innerRight;
                InnerBottom = innerBottom;
            }

            /// <summary>
            /// Half turn: outer and inner sizes stay the same, and opposite borders swap.
            /// </summary>
            private void Rotate180()
            {
                var innerLeft = InnerRight;
                var innerTop = InnerBottom;
                var innerRight = InnerLeft;
                var innerBottom = InnerTop;

                InnerLeft = innerLeft;
                InnerTop = innerTop;
                InnerRight = innerRight;
                InnerBottom = innerBottom;
            }

            /// <summary>
            /// Quarter turn counter-clockwise, the inverse of Rotate90cw: the old top becomes the
            /// left and the old left becomes the bottom. Applied to the Rotate90cw example's
            /// result, it restores left 10, top 5, right 30 and bottom 15.
            /// </summary>
            private void Rotate90ccw()
            {
                var outerWidth = OuterHeight;
                var outerHeight = OuterWidth;
                var innerWidth = InnerHeight;
                var innerHeight = InnerWidth;
                var innerLeft = InnerTop;
                var innerTop = InnerRight;
                var innerRight = InnerBottom;
                var innerBottom = InnerLeft;

                OuterWidth = outerWidth;
                OuterHeight = outerHeight;
                InnerWidth = innerWidth;
                InnerHeight = innerHeight;
                InnerLeft = innerLeft;
                InnerTop = innerTop;
                InnerRight = innerRight;
                InnerBottom = innerBottom;
            }

            #endregion

            #endregion
        }

        #endregion
    }
}
