namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// An area of a page that is printed with one set of settings on one target; its panels are the pieces printed.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobArea : LantavoUnitaryJobPropertiesBase, ILantavoEntityId, ILantavoEntityId<long>, ILantavoJobDefinitionEntity<LantavoJobArea>, ILantavoDeepCloneWithoutParent<LantavoJobArea>, ILantavoJobCreationListItem
    {
        private LantavoChildCollection<LantavoJobPanel> _jobPanels;

        public LantavoJobArea()
        {
            this.Id = LantavoIdGenerator.NewId64();
            this.RequestedFeederMediaSizeId = -1;
            this.NeededMediaSizeId = -1;
            this.ImageEnhancement = -1;
            this.Rectangle = new LantavoRelativeRectangle(0, 0, 1, 1);
            this.PrintSetting = new LantavoPrintSetting();
            this.PanelSetting = new LantavoPanelSetting();
            this.ScalingSetting = new LantavoScalingSetting();
            this.PlacementSetting = new LantavoPlacementSetting();
            this.Finishing = new LantavoFinishingSetting();
            this.TechnicalLabel = new LantavoTechnicalLabel();
            this.Label = new LantavoLabel();
            this.Watermark = new LantavoWatermark();
            this.EffectiveScalingPlacement = new LantavoEffectiveScalingPlacement();
            this.MediaIdentifier = new LantavoMediaIdentifier();
            this.PrintModeIdentifier = new LantavoPrintModeIdentifier();
            this.UsedMediaIdentifier = new LantavoMediaIdentifier();
            this.UsedPrintModeIdentifier = new LantavoPrintModeIdentifier();
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public virtual LantavoJobPage JobPage { get; set; }

        ILantavoJobCreationListItem ILantavoJobCreationListItem.Parent
        {
            get { return this.JobPage; }
        }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public int DisplayNumber { get; set; }

        /// <summary>
        /// The target the user chose.
        /// </summary>
        [DataMember]
        public long TargetId { get; set; }

        /// <summary>
        /// The target the job is printed on (set at submission).
        /// </summary>
        [DataMember]
        public long UsedTargetId { get; set; }

        [DataMember]
        public LantavoMediaIdentifier MediaIdentifier { get; set; }

        [DataMember]
        public LantavoPrintModeIdentifier PrintModeIdentifier { get; set; }

        [DataMember]
        public LantavoMediaIdentifier UsedMediaIdentifier { get; set; }

        [DataMember]
        public LantavoPrintModeIdentifier UsedPrintModeIdentifier { get; set; }

        [DataMember]
        public bool UseDefaultMedia { get; set; }

        [DataMember]
        public int RequestedFeederMediaSizeId { get; set; }

        [DataMember]
        public LantavoFeederType RequestedFeederType { get; set; }

        [DataMember]
        public int NeededMediaSizeId { get; set; }

        [DataMember]
        public long StampId { get; set; }

        [DataMember]
        public int ImageEnhancement { get; set; }

        [DataMember]
        public bool IgnoreWastage { get; set; }

        [DataMember]
        public LantavoMirroring Mirroring { get; set; }

        [DataMember]
        public LantavoTechnicalLabel TechnicalLabel { get; set; }

        /// <summary>
        /// The part of the page this area covers, in fractions of the page (0..1).
        /// </summary>
        [DataMember]
        public LantavoRelativeRectangle Rectangle { get; set; }

        /// <summary>
        /// The rotation the user asked for; <see cref="EffectiveScalingPlacement"/> holds the one printed.
        /// </summary>
        [DataMember]
        public LantavoRotation UserRotation { get; set; }

        [DataMember]
        public LantavoPrintSetting PrintSetting { get; set; }

        [DataMember]
        public LantavoPrintQualitySetting PrintQualitySetting { get; set; }

        [DataMember]
        public LantavoHpglSetting HpglSetting { get; set; }

        [DataMember]
        public LantavoPsSetting PsSetting { get; set; }

        [DataMember]
        public LantavoPanelSetting PanelSetting { get; set; }

        [DataMember]
        public LantavoScalingSetting ScalingSetting { get; set; }

        [DataMember]
        public LantavoPlacementSetting PlacementSetting { get; set; }

        [DataMember]
        public LantavoFinishingSetting Finishing { get; set; }

        [DataMember]
        public LantavoLabel Label { get; set; }

        [DataMember]
        public LantavoWatermark Watermark { get; set; }

        /// <summary>
        /// The result of <see cref="CalculateEffectiveScalingPlacement"/>.
        /// </summary>
        [DataMember]
        public LantavoEffectiveScalingPlacement EffectiveScalingPlacement { get; set; }

        /// <summary>
        /// The media chosen for the area, as the client resolved it.
        /// </summary>
        [DataMember]
        public LantavoMediaInfoSubset UnitaryMediaInfoSubset { get; set; }

        /// <summary>
        /// The rotation the area is printed with: the effective rotation, else the user's.
        /// </summary>
        public LantavoRotation UnitaryEffectiveRotation
        {
            get { return this.EffectiveScalingPlacement?.OutputRotation ?? this.UserRotation; }
        }

        /// <summary>
        /// The scaling the area is printed with, in percent.
        /// </summary>
        public double UnitaryScalingPercentage
        {
            get { return (this.EffectiveScalingPlacement?.ScalingFactor ?? 1.0d) * 100.0d; }
        }

        /// <summary>
        /// The size of the page the area lies on (from its page detail), or null.
        /// </summary>
        public LantavoMillimeterSize SelectedPageSize
        {
            get { return this.JobPage?.PageDetail?.Size; }
        }

        /// <summary>
        /// The area in mm on the page.
        /// </summary>
        public LantavoMillimeterRectangle AbsoluteRectangle
        {
            get
            {
                var pageSize = this.JobPage?.PageDetail?.Size ?? new LantavoMillimeterSize();
                return new LantavoMillimeterRectangle(
                    this.Rectangle.Position.Left * pageSize.Width,
                    this.Rectangle.Position.Top * pageSize.Height,
                    this.Rectangle.Size.Width * pageSize.Width,
                    this.Rectangle.Size.Height * pageSize.Height);
            }
        }

        /// <summary>
        /// The area in mm on the page, scaled by the effective scaling factor.
        /// </summary>
        public LantavoMillimeterRectangle EffectiveAbsoluteRectangle
        {
            get
            {
                var pageSize = this.JobPage?.PageDetail?.Size ?? new LantavoMillimeterSize();
                var factor = this.EffectiveScalingPlacement?.ScalingFactor ?? 1.0d;
                return new LantavoMillimeterRectangle(
                    this.Rectangle.Position.Left * pageSize.Width * factor,
                    this.Rectangle.Position.Top * pageSize.Height * factor,
                    this.Rectangle.Size.Width * pageSize.Width * factor,
                    this.Rectangle.Size.Height * pageSize.Height * factor);
            }
        }

        [DataMember]
        public virtual Collection<LantavoJobPanel> JobPanels
        {
            get { return _jobPanels ?? (_jobPanels = new LantavoChildCollection<LantavoJobPanel>((x, add) => x.JobArea = add ? this : null)); }
            set
            {
                if (ReferenceEquals(this.JobPanels, value)) return;
                var items = value?.ToList() ?? new List<LantavoJobPanel>();
                this.JobPanels.Clear();
                items.ForEach(this.JobPanels.Add);
            }
        }

        public override IEnumerable<string> NonParentNavigationPropertyNamesWithoutFileDetail
        {
            get { return new[] { nameof(this.JobPanels), nameof(this.PrintQualitySetting), nameof(this.HpglSetting), nameof(this.PsSetting) }; }
        }

        protected override IEnumerable<string> ParentNavigationPropertyNames
        {
            get { return new[] { nameof(this.JobPage) }; }
        }

        public IEnumerable<LantavoJobObject> AllJobObjects()
        {
            return this.JobPanels.SelectMany(x => x.JobObjects);
        }

        /// <summary>
        /// Works out <see cref="EffectiveScalingPlacement"/> from the scaling, placement, rotation and
        /// folding settings and the page size. The calculation has no cache, so it runs whether or not
        /// <paramref name="force"/> is set.
        /// </summary>
        public void CalculateEffectiveScalingPlacement(bool force)
        {
            var pageSize = this.JobPage?.PageDetail?.Size ?? new LantavoMillimeterSize();
            double width = this.Rectangle.Size.Width * pageSize.Width;
            double height = this.Rectangle.Size.Height * pageSize.Height;

            var result = new LantavoEffectiveScalingPlacement
            {
                ScalingFactor = this.CalculateScalingFactor(width, height),
                OutputRotation = ResolveRotation(this.UserRotation, width, height),
                OutputAnchorRoll = this.PlacementSetting?.AnchorRoll ?? LantavoAnchorRoll.Default,
            };
            if (this.PlacementSetting?.Border != null)
            {
                result.OutputWhiteBorder.CopyContent(this.PlacementSetting.Border);
            }

            // A folded area takes program, delay, alignment and (for an automatic rotation) the
            // rotation of the roll width mapping its scaled short and long edge fall into.
            var folding = this.Finishing?.Folding;
            if (folding != null && folding.DoFolding && folding.RollWidthMappings != null)
            {
                double shortEdge = Math.Min(width, height) * result.ScalingFactor;
                double longEdge = Math.Max(width, height) * result.ScalingFactor;
                var mapping = folding.RollWidthMappings.FirstOrDefault(x => IsInRange(x.ShortEdgeRange, shortEdge) && IsInRange(x.LongEdgeRange, longEdge));
                if (mapping != null)
                {
                    result.OutputFoldingProgramNumber = mapping.FoldingProgramNumber;
                    result.OutputDelayForNextPage = mapping.DelayForNextPage;
                    result.OutputAnchorRoll = mapping.Alignment;
                    if (this.UserRotation == LantavoRotation.Document || this.UserRotation == LantavoRotation.Undefined)
                    {
                        result.OutputRotation = height >= width ? mapping.FallbackRotationPortrait : mapping.FallbackRotationLandscape;
                    }
                }
            }

            this.EffectiveScalingPlacement = result;
            this.OnPropertyChanged(nameof(this.UnitaryEffectiveRotation));
            this.OnPropertyChanged(nameof(this.UnitaryScalingPercentage));
        }

        private double CalculateScalingFactor(double width, double height)
        {
            var scaling = this.ScalingSetting;
            if (scaling == null || width <= 0 || height <= 0)
            {
                return scaling?.Factor > 0 ? scaling.Factor : 1.0d;
            }

            switch (scaling.ScaleBy)
            {
                case LantavoScaleBy.StandardSize:
                    double targetWidth = scaling.Width, targetHeight = scaling.Height;
                    var pageSize = this.Providers?.PageSizeProvider?.PageSizeHelperProvider?.FindAllListEntryById(scaling.PageSizeId);
                    if ((targetWidth <= 0 || targetHeight <= 0) && pageSize != null)
                    {
                        targetWidth = pageSize.Width;
                        targetHeight = pageSize.Height;
                    }

                    if (targetWidth <= 0 || targetHeight <= 0)
                    {
                        return 1.0d;
                    }

                    // The page may be turned to fit, so the better of both orientations counts.
                    return Math.Max(Math.Min(targetWidth / width, targetHeight / height), Math.Min(targetWidth / height, targetHeight / width));

                case LantavoScaleBy.ScaleToFit:
                case LantavoScaleBy.ScaleToPrinter:
                    var panelWidth = this.PanelSetting?.PanelWidth ?? 0;
                    return panelWidth > 0 ? panelWidth / width : 1.0d;

                default:
                    return scaling.Factor > 0 ? scaling.Factor : 1.0d;
            }
        }

        private static LantavoRotation ResolveRotation(LantavoRotation userRotation, double width, double height)
        {
            switch (userRotation)
            {
                case LantavoRotation.None:
                case LantavoRotation.Rotate90:
                case LantavoRotation.Rotate180:
                case LantavoRotation.Rotate270:
                    return userRotation;
                case LantavoRotation.ToLand:
                    return height > width ? LantavoRotation.Rotate90 : LantavoRotation.None;
                default:
                    return LantavoRotation.None;
            }
        }

        private static bool IsInRange(LantavoMillimeterRange range, double value)
        {
            return range == null || (value >= range.Minimum && value <= range.Maximum);
        }

        /// <summary>
        /// True when the area, scaled, does not fit on the widest media of its target even when turned; false when the
        /// target or its media width is unknown.
        /// </summary>
        public bool IsOversized()
        {
            var maximumSize = this.Providers?.TargetProvider?.GetMaximumSize(this.TargetId, this.MediaIdentifier);
            if (maximumSize == null || maximumSize.Width <= 0)
                return false;
            var size = this.EffectiveAbsoluteRectangle.Size;
            return Math.Min(size.Width, size.Height) > maximumSize.Width;
        }

        /// <summary>
        /// Tells listeners that the print quality the area is shown with may have changed (after its page details or
        /// providers were replaced).
        /// </summary>
        public void UpdateUnitaryPrintQualitySetting()
        {
            this.OnPropertyChanged(nameof(this.PrintQualitySetting));
        }

        /// <summary>
        /// After the media of the targets changed: a chosen media entry that no longer names the area's media is
        /// dropped, so that it is resolved again; listeners are told.
        /// </summary>
        public void UpdateUnitaryMediaInfoSubsets()
        {
            if (this.UnitaryMediaInfoSubset != null && (this.MediaIdentifier == null || !this.MediaIdentifier.IsSameMedia(this.UnitaryMediaInfoSubset.Identifier)))
                this.UnitaryMediaInfoSubset = null;
            this.OnPropertyChanged(nameof(this.UnitaryMediaInfoSubset));
        }

        /// <summary>
        /// The colour mode the area is printed in: the print quality's mode, or for Auto the mode the
        /// page detection found (colour when nothing was found).
        /// </summary>
        public LantavoColorMode CalculateEffectiveColorMode()
        {
            var colorMode = this.PrintQualitySetting?.ColorMode ?? LantavoColorMode.Auto;
            if (colorMode != LantavoColorMode.Auto && colorMode != LantavoColorMode.Undefined)
            {
                return colorMode;
            }

            var detected = this.JobPage?.PageDetail?.ColorMode ?? LantavoColorMode.Undefined;
            return detected == LantavoColorMode.Undefined || detected == LantavoColorMode.Auto ? LantavoColorMode.Color : detected;
        }

        /// <summary>
        /// Takes over the print settings, target and media choice of another area (settings are copied).
        /// </summary>
        internal void CopySettingsFrom(LantavoJobArea other)
        {
            this.TargetId = other.TargetId;
            this.MediaIdentifier = LantavoDataContractCloner.Clone(other.MediaIdentifier);
            this.PrintModeIdentifier = LantavoDataContractCloner.Clone(other.PrintModeIdentifier);
            this.UseDefaultMedia = other.UseDefaultMedia;
            this.RequestedFeederType = other.RequestedFeederType;
            this.RequestedFeederMediaSizeId = other.RequestedFeederMediaSizeId;
            this.StampId = other.StampId;
            this.ImageEnhancement = other.ImageEnhancement;
            this.IgnoreWastage = other.IgnoreWastage;
            this.Mirroring = other.Mirroring;
            this.UserRotation = other.UserRotation;
            this.TechnicalLabel = LantavoDataContractCloner.Clone(other.TechnicalLabel);
            this.PrintSetting = LantavoDataContractCloner.Clone(other.PrintSetting);
            this.PrintQualitySetting = other.PrintQualitySetting?.DeepClone();
            this.HpglSetting = LantavoDataContractCloner.Clone(other.HpglSetting);
            this.PsSetting = LantavoDataContractCloner.Clone(other.PsSetting);
            this.PanelSetting = LantavoDataContractCloner.Clone(other.PanelSetting);
            this.ScalingSetting = LantavoDataContractCloner.Clone(other.ScalingSetting);
            this.PlacementSetting = LantavoDataContractCloner.Clone(other.PlacementSetting);
            this.Finishing = LantavoDataContractCloner.Clone(other.Finishing);
            if (this.Finishing != null)
            {
                this.Finishing.Providers = this.Providers;
            }
        }

        /// <summary>
        /// Splits the area across the roll into as many panels as its output width needs: one for
        /// Crop, otherwise enough panels of the panel width (or the target's maximum width), at
        /// least the panel count set. Panels are kept when their number does not change.
        /// </summary>
        internal void ConsolidateJobPanels(ILantavoTargetProvider targetProvider)
        {
            var rotation = this.EffectiveScalingPlacement?.OutputRotation ?? LantavoRotation.None;
            bool rotated = rotation == LantavoRotation.Rotate90 || rotation == LantavoRotation.Rotate270;
            var rectangle = this.EffectiveAbsoluteRectangle;
            double outputWidth = rotated ? rectangle.Size.Height : rectangle.Size.Width;

            int count = Math.Max(1, this.PanelSetting?.HorizontalCount ?? 1);
            if (this.PanelSetting?.HorizontalPanelMode == LantavoPanelMode.Crop)
            {
                count = 1;
            }
            else
            {
                double panelWidth = this.PanelSetting?.PanelWidth ?? 0;
                if (panelWidth <= 0)
                {
                    panelWidth = targetProvider?.GetMaximumSize(this.TargetId, this.MediaIdentifier)?.Width ?? 0;
                }

                if (panelWidth > 0 && outputWidth > 0)
                {
                    count = Math.Max(count, (int)Math.Ceiling(Math.Round(outputWidth / panelWidth, 6)));
                }
            }

            if (this.JobPanels.Count == count)
            {
                return;
            }

            int copies = this.JobPanels.FirstOrDefault()?.Copies ?? 1;
            this.JobPanels.Clear();
            for (int i = 0; i < count; i++)
            {
                var panel = new LantavoJobPanel { Copies = copies, DisplayNumber = i + 1 };
                panel.Rectangle = rotated
                    ? new LantavoRelativeRectangle(0, (double)i / count, 1, 1.0 / count)
                    : new LantavoRelativeRectangle((double)i / count, 0, 1.0 / count, 1);
                this.JobPanels.Add(panel);
            }
        }

        protected override void SetProviders(ILantavoProviders providers)
        {
            base.SetProviders(providers);
            if (this.Finishing != null)
            {
                this.Finishing.Providers = providers;
            }
        }

        public LantavoJobArea DeepCloneWithoutParent()
        {
            return this.DeepCloneWithoutParent<LantavoJobArea>();
        }
    }
}
