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
        public long RequestedFeederMediaSizeId { get; set; }

        [DataMember]
        public LantavoFeederType RequestedFeederType { get; set; }

        [DataMember]
        public long NeededMediaSizeId { get; set; }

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

        public LantavoJobArea DeepCloneWithoutParent()
        {
            return this.DeepCloneWithoutParent<LantavoJobArea>();
        }
    }
}
