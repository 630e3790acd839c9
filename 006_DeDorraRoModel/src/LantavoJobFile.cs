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
        private LantavoPreparationStatuses _preparationStatus;
        private int _preparationProgress;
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
        /// How far the client has prepared the file; not part of the contract.
        /// </summary>
        public LantavoPreparationStatuses PreparationStatus
        {
            get { return _preparationStatus; }
            set
            {
                if (_preparationStatus == value) return;
                this.SetProperty(ref _preparationStatus, value, nameof(this.PreparationStatus));
                this.JobItem?.OnPreparationStatusChanged();
            }
        }

        /// <summary>
        /// Progress of the preparation in percent.
        /// </summary>
        public int PreparationProgress
        {
            get { return _preparationProgress; }
            set { this.SetProperty(ref _preparationProgress, value, nameof(this.PreparationProgress)); }
        }

        /// <summary>
        /// The file name without its folder.
        /// </summary>
        public string OriginalFileNameOnly
        {
            get { return string.IsNullOrEmpty(this.OriginalFileName) ? this.OriginalFileName : System.IO.Path.GetFileName(this.OriginalFileName); }
        }

        /// <summary>
        /// Marks the file prepared (100 %); a file whose preparation failed stays failed and false is returned.
        /// </summary>
        public bool SetPreparationStatusFinished()
        {
            if (this.PreparationStatus == LantavoPreparationStatuses.NotPrepared)
            {
                return false;
            }

            this.PreparationProgress = 100;
            this.PreparationStatus = LantavoPreparationStatuses.Finished;
            return true;
        }

        /// <summary>
        /// A file that arrives with its page details is prepared; one without is not prepared yet.
        /// </summary>
        public void AdjustPreparationProgressRelatedPropertiesFromFileDetail()
        {
            if (this.FileDetail?.PageDetails?.Any() == true)
            {
                this.SetPreparationStatusFinished();
            }
            else
            {
                this.PreparationProgress = 0;
                this.PreparationStatus = LantavoPreparationStatuses.None;
            }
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
