namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// A file of a job with its pages and the details the size detection found.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobFile : LantavoJobDefinitionEntityBase, ILantavoEntityId, ILantavoEntityId<long>, ILantavoJobDefinitionEntity<LantavoJobFile>, ILantavoDeepCloneWithoutParent<LantavoJobFile>
    {
        private LantavoChildCollection<LantavoJobPage> _jobPages;
        private LantavoFileDetail _fileDetail;
        private string _displayName;

        public LantavoJobFile()
        {
            this.Id = LantavoIdGenerator.NewId64();
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public virtual LantavoJobItem JobItem { get; set; }

        [DataMember]
        public string DisplayName
        {
            get { return _displayName; }
            set { this.SetProperty(ref _displayName, value, nameof(this.DisplayName)); }
        }

        [DataMember]
        public string OriginalFileName { get; set; }

        [DataMember]
        public string HashCode { get; set; }

        /// <summary>
        /// Position of the file in its job.
        /// </summary>
        [DataMember]
        public short FileIndex { get; set; }

        [DataMember]
        public virtual LantavoFileDetail FileDetail
        {
            get { return _fileDetail; }
            set { this.SetProperty(ref _fileDetail, value, nameof(this.FileDetail)); }
        }

        /// <summary>
        /// The scan that produces this file (scan jobs only).
        /// </summary>
        [DataMember]
        public virtual LantavoScanSetting ScanSetting { get; set; }

        [DataMember]
        public virtual Collection<LantavoJobPage> JobPages
        {
            get { return _jobPages ?? (_jobPages = new LantavoChildCollection<LantavoJobPage>((x, add) => x.JobFile = add ? this : null)); }
            set
            {
                if (ReferenceEquals(this.JobPages, value)) return;
                var items = value?.ToList() ?? new List<LantavoJobPage>();
                this.JobPages.Clear();
                items.ForEach(this.JobPages.Add);
            }
        }

        public override IEnumerable<string> NonParentNavigationPropertyNamesWithoutFileDetail
        {
            get { return new[] { nameof(this.JobPages), nameof(this.ScanSetting) }; }
        }

        public override IEnumerable<string> NonParentNavigationPropertyNamesWithFileDetail
        {
            get { return new[] { nameof(this.JobPages), nameof(this.ScanSetting), nameof(this.FileDetail) }; }
        }

        protected override IEnumerable<string> ParentNavigationPropertyNames
        {
            get { return new[] { nameof(this.JobItem) }; }
        }

        public IEnumerable<LantavoJobArea> AllJobAreas()
        {
            return this.JobPages.SelectMany(x => x.JobAreas);
        }

        public IEnumerable<LantavoJobObject> AllJobObjects()
        {
            return this.AllJobAreas().SelectMany(x => x.JobPanels).SelectMany(x => x.JobObjects);
        }

        /// <summary>
        /// A deep copy of the file (its job included).
        /// </summary>
        public LantavoJobFile DeepClone()
        {
            return LantavoDataContractCloner.Clone(this);
        }

        public LantavoJobFile DeepCloneWithoutParent()
        {
            return this.DeepCloneWithoutParent<LantavoJobFile>();
        }
    }
}
