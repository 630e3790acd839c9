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
    public class LantavoJobFile : LantavoUnitaryJobPropertiesBase, ILantavoEntityId, ILantavoEntityId<long>, ILantavoJobDefinitionEntity<LantavoJobFile>, ILantavoDeepCloneWithoutParent<LantavoJobFile>, ILantavoJobCreationListItem
    {
        private LantavoChildCollection<LantavoJobPage> _jobPages;
        private LantavoFileDetail _fileDetail;
        private LantavoPreparationStatuses _preparationStatus;
        private int _preparationProgress;
        private string _displayName;
        private string _originalFileName;

        public LantavoJobFile()
        {
            this.Id = LantavoIdGenerator.NewId64();
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public virtual LantavoJobItem JobItem { get; set; }

        ILantavoJobCreationListItem ILantavoJobCreationListItem.Parent
        {
            get { return this.JobItem; }
        }

        [DataMember]
        public string DisplayName
        {
            get { return _displayName; }
            set { this.SetProperty(ref _displayName, value, nameof(this.DisplayName)); }
        }

        [DataMember]
        public string OriginalFileName
        {
            get { return _originalFileName; }
            set { this.SetProperty(ref _originalFileName, value, nameof(this.OriginalFileName)); }
        }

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
        /// The media entry all areas of the file use (null where they differ); setting it sets the media of every
        /// area of the file.
        /// </summary>
        public LantavoMediaInfoSubset UnitaryMediaInfoSubset
        {
            get { return this.Unitary(x => x.UnitaryMediaInfoSubset, null); }
            set
            {
                foreach (var jobArea in this.UnitaryJobAreas())
                {
                    jobArea.MediaIdentifier = value == null ? null : LantavoDataContractCloner.Clone(value.Identifier);
                    jobArea.UnitaryMediaInfoSubset = value;
                }

                this.OnPropertyChanged(nameof(this.UnitaryMediaInfoSubset));
            }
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
        /// Adds a page (and its page detail, when given) to this file and puts it into the job's print
        /// order after the pages of this file that are already there.
        /// </summary>
        public void MergeJobPageIntoJobFile(LantavoJobPage jobPage, LantavoPageDetail pageDetail)
        {
            if (jobPage == null) throw new System.ArgumentNullException(nameof(jobPage));
            if (pageDetail != null)
            {
                if (this.FileDetail != null && this.FileDetail.GetPageDetailByIndex(pageDetail.PageIndex) == null)
                {
                    this.FileDetail.PageDetails.Add(pageDetail);
                }

                jobPage.PageIndex = pageDetail.PageIndex;
            }

            if (!this.JobPages.Contains(jobPage))
            {
                this.JobPages.Add(jobPage);
            }

            var jobItem = this.JobItem;
            if (jobItem != null && !jobItem.JobPages.Contains(jobPage))
            {
                var last = jobItem.JobPages.LastOrDefault(x => ReferenceEquals(x.JobFile, this));
                jobItem.JobPages.Insert(last == null ? jobItem.JobPages.Count : jobItem.JobPages.IndexOf(last) + 1, jobPage);
            }
        }

        /// <summary>
        /// Takes over the detected file <paramref name="jobFile"/>: its details and settings, and its pages
        /// in place of this file's placeholder pages.
        /// </summary>
        public void MergeJobFileIntoJobFile(LantavoJobFile jobFile)
        {
            if (jobFile == null) throw new System.ArgumentNullException(nameof(jobFile));
            if (ReferenceEquals(jobFile, this)) return;
            this.FileDetail = jobFile.FileDetail ?? this.FileDetail;
            this.OriginalFileName = jobFile.OriginalFileName ?? this.OriginalFileName;
            this.HashCode = jobFile.HashCode ?? this.HashCode;
            this.ScanSetting = jobFile.ScanSetting ?? this.ScanSetting;

            // The real pages take the place of the first placeholder page in the job's print order.
            var jobItem = this.JobItem;
            var placeholders = this.JobPages.Where(x => x.IsPlaceholderItem).ToList();
            int position = jobItem != null && placeholders.Any() ? jobItem.JobPages.IndexOf(placeholders[0]) : -1;
            foreach (var placeholder in placeholders)
            {
                this.JobPages.Remove(placeholder);
                jobItem?.JobPages.Remove(placeholder);
            }

            foreach (var jobPage in jobFile.JobPages.OrderBy(x => x.PageIndex).ToList())
            {
                jobFile.JobPages.Remove(jobPage);
                jobPage.JobItem?.JobPages.Remove(jobPage);
                if (position >= 0)
                {
                    this.JobPages.Add(jobPage);
                    jobItem.JobPages.Insert(position++, jobPage);
                }
                else
                {
                    this.MergeJobPageIntoJobFile(jobPage, null);
                }
            }
        }

        /// <summary>
        /// Gives every area of the file the print quality of <paramref name="printQualityPreset"/>.
        /// </summary>
        public void ApplyPrintQualityPreset(LantavoPrintQualityPreset printQualityPreset)
        {
            if (printQualityPreset == null) throw new System.ArgumentNullException(nameof(printQualityPreset));
            foreach (var jobArea in this.AllJobAreas())
            {
                if (jobArea.PrintQualitySetting == null)
                {
                    jobArea.PrintQualitySetting = new LantavoPrintQualitySetting().CreateFilters();
                }

                printQualityPreset.ApplySettingTo(jobArea.PrintQualitySetting);
            }
        }

        /// <summary>
        /// A file that only holds the placeholder pages of a template.
        /// </summary>
        public bool IsPlaceholderItem
        {
            get { return this.JobPages.Any() && this.JobPages.All(x => x.IsPlaceholderItem); }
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
        public virtual ObservableCollection<LantavoJobPage> JobPages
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
