namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// An area of a page that is printed with one set of settings on one target; its panels are the pieces printed.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobArea : LantavoJobDefinitionEntityBase, ILantavoEntityId, ILantavoEntityId<long>, ILantavoJobDefinitionEntity<LantavoJobArea>, ILantavoDeepCloneWithoutParent<LantavoJobArea>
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
            this.EffectiveScalingPlacement = new LantavoEffectiveScalingPlacement();
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public virtual LantavoJobPage JobPage { get; set; }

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
        public LantavoEffectiveScalingPlacement EffectiveScalingPlacement { get; set; }

        /// <summary>
        /// The media chosen for the area, as the client resolved it.
        /// </summary>
        [DataMember]
        public LantavoMediaInfoSubset UnitaryMediaInfoSubset { get; set; }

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
            get { return new[] { nameof(this.JobPanels) }; }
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

        public LantavoJobArea DeepCloneWithoutParent()
        {
            return this.DeepCloneWithoutParent<LantavoJobArea>();
        }
    }
}
