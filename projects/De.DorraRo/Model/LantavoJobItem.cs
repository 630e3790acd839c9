namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using De.DorraRo;

    /// <summary>
    /// A job: its files with their pages, areas, panels and objects, and the job-wide settings. The job's state is the
    /// union of its objects' statuses; the SetStatuses* methods move objects from one state to the next.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobItem : LantavoUnitaryJobPropertiesBase, ILantavoEntityId, ILantavoEntityId<long>, ILantavoJobDefinitionEntity<LantavoJobItem>, ILantavoDeepCloneWithoutParent<LantavoJobItem>, ILantavoJobCreationListItem
    {
        private LantavoChildCollection<LantavoJobFile> _jobFiles;
        private LantavoChildCollection<LantavoJobPage> _jobPages;
        private bool _isVisible;
        private string _jobTitle;
        private LantavoAccountingSetting _accountingSetting;

        public LantavoJobItem()
        {
            this.Id = LantavoIdGenerator.NewId64();
            this.IsVisible = true;
            this.SetCount = 1;
            this.JobPriority = LantavoPendingJobPriority.Normal;
            this.PrintSetting = new LantavoPrintSetting();
            this.AccountingSetting = new LantavoAccountingSetting();
        }

        #region Properties

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoJobTypes JobType { get; set; }

        [DataMember]
        public string JobTitle
        {
            get { return _jobTitle; }
            set { this.SetProperty(ref _jobTitle, value, nameof(this.JobTitle)); }
        }

        [DataMember]
        public string JobOwner { get; set; }

        /// <summary>
        /// The kind of client that created the job.
        /// </summary>
        [DataMember]
        public LantavoClientTypes JobCreatorType { get; set; }

        /// <summary>
        /// The hot folder or e-mail print preset the job came from.
        /// </summary>
        [DataMember]
        public int PresetId { get; set; }

        [DataMember]
        public LantavoMediaSizeGroup MediaSizeGroup { get; set; }

        [DataMember]
        public LantavoJobOrdering JobOrdering { get; set; }

        [DataMember]
        public LantavoPrintSetting PrintSetting { get; set; }

        [DataMember]
        public LantavoAccountingSetting AccountingSetting
        {
            get { return _accountingSetting; }
            set { this.SetProperty(ref _accountingSetting, value, nameof(this.AccountingSetting)); }
        }

        [DataMember]
        public bool IsVisible
        {
            get { return _isVisible; }
            set { this.SetProperty(ref _isVisible, value, nameof(this.IsVisible)); }
        }

        [DataMember]
        public DateTime LastSubmittedAt { get; set; }

        [DataMember]
        public LantavoPendingJobPriority JobPriority { get; set; }

        [DataMember]
        public LantavoSecurePrintingMode SecurePrintingMode { get; set; }

        [DataMember]
        public string SecurePrintingToken { get; set; }

        /// <summary>
        /// How often the set of all pages is printed.
        /// </summary>
        [DataMember]
        public int SetCount { get; set; }

        /// <summary>
        /// True: the copies are printed set by set; false: each page's copies one after the other.
        /// </summary>
        [DataMember]
        public bool SetCollate { get; set; }

        [DataMember]
        public bool DoPrintJobSeparator { get; set; }

        [DataMember]
        public bool DoPrintSetSeparator { get; set; }

        [DataMember]
        public virtual ObservableCollection<LantavoJobFile> JobFiles
        {
            get { return _jobFiles ?? (_jobFiles = new LantavoChildCollection<LantavoJobFile>((x, add) => { x.JobItem = add ? this : null; this.OnPreparationStatusChanged(); })); }
            set { this.ReplaceChildren(this.JobFiles, value); }
        }

        /// <summary>
        /// All pages of the job in print order (each belongs to one of <see cref="JobFiles"/>).
        /// </summary>
        [DataMember]
        public virtual ObservableCollection<LantavoJobPage> JobPages
        {
            get { return _jobPages ?? (_jobPages = new LantavoChildCollection<LantavoJobPage>((x, add) => x.JobItem = add ? this : null)); }
            set { this.ReplaceChildren(this.JobPages, value); }
        }

        /// <summary>
        /// AllReady when the job has files and all are prepared; NotPrepared when one failed; otherwise
        /// Preparing (None for a job without files).
        /// </summary>
        public LantavoPreparationStatuses PreparationStatus
        {
            get
            {
                if (!this.JobFiles.Any()) return LantavoPreparationStatuses.None;
                if (this.JobFiles.All(x => x.PreparationStatus == LantavoPreparationStatuses.Finished)) return LantavoPreparationStatuses.AllReady;
                return this.JobFiles.Any(x => x.PreparationStatus == LantavoPreparationStatuses.NotPrepared) ? LantavoPreparationStatuses.NotPrepared : LantavoPreparationStatuses.Preparing;
            }
        }

        internal void OnPreparationStatusChanged()
        {
            this.OnPropertyChanged(nameof(this.PreparationStatus));
        }

        public override IEnumerable<string> NonParentNavigationPropertyNamesWithoutFileDetail
        {
            get { return new[] { nameof(this.JobFiles), nameof(this.AccountingSetting) }; }
        }

        protected override IEnumerable<string> ParentNavigationPropertyNames
        {
            get { return new string[0]; }
        }

        #endregion

        #region Structure

        /// <summary>
        /// True: files added to the job are put before the others, in reverse order.
        /// </summary>
        [DataMember]
        public bool ReverseImportOrder { get; set; }

        /// <summary>
        /// The number of files not added to the job because of their extension.
        /// </summary>
        public int ExcludedCount { get; set; }

        /// <summary>
        /// The files of the job.
        /// </summary>
        public IEnumerable<LantavoJobFile> Children
        {
            get { return this.JobFiles; }
        }

        ILantavoJobCreationListItem ILantavoJobCreationListItem.Parent
        {
            get { return null; }
        }

        /// <summary>
        /// The number of files of the job.
        /// </summary>
        public int ChildrenCount
        {
            get { return this.JobFiles.Count; }
        }

        /// <summary>
        /// True: each scanned file of a copy job is printed as soon as it is there (the job type's
        /// <see cref="LantavoJobTypes.ConcurrentPrint"/> flag).
        /// </summary>
        public bool ConcurrentPrint
        {
            get { return this.JobType.HasFlag(LantavoJobTypes.ConcurrentPrint); }
            set { this.JobType = value ? this.JobType | LantavoJobTypes.ConcurrentPrint : this.JobType & ~LantavoJobTypes.ConcurrentPrint; }
        }

        /// <summary>
        /// Orders the files by name, size or date (the pages follow their files).
        /// </summary>
        public void SortJobFiles(LantavoSortFilesBy sortBy, bool descending)
        {
            Func<LantavoJobFile, object> key;
            switch (sortBy)
            {
                case LantavoSortFilesBy.Name: key = x => x.DisplayName; break;
                case LantavoSortFilesBy.Size: key = x => x.FileDetail?.FileSizeInBytes ?? 0L; break;
                case LantavoSortFilesBy.Date: key = x => x.FileDetail?.FilePoolFileLastModified ?? DateTime.MinValue; break;
                default: return;
            }

            Reorder(this.JobFiles, descending ? this.JobFiles.OrderByDescending(key).ToList() : this.JobFiles.OrderBy(key).ToList());
            Reorder(this.JobPages, this.JobFiles.SelectMany(x => x.JobPages).Where(this.JobPages.Contains).ToList());
        }

        /// <summary>
        /// Orders the pages of each file, and the pages of the job, by name, size or index.
        /// </summary>
        public void SortJobPages(LantavoSortPagesBy sortBy, bool descending)
        {
            Func<LantavoJobPage, object> key;
            switch (sortBy)
            {
                case LantavoSortPagesBy.Name: key = x => x.DisplayName; break;
                case LantavoSortPagesBy.Size: key = x => x.SizeInfo?.Area ?? 0.0; break;
                case LantavoSortPagesBy.Index: key = x => x.PageIndex; break;
                default: return;
            }

            foreach (var jobFile in this.JobFiles)
            {
                Reorder(jobFile.JobPages, descending ? jobFile.JobPages.OrderByDescending(key).ToList() : jobFile.JobPages.OrderBy(key).ToList());
            }

            Reorder(this.JobPages, descending ? this.JobPages.OrderByDescending(key).ToList() : this.JobPages.OrderBy(key).ToList());
        }

        /// <summary>
        /// Whether the job has files.
        /// </summary>
        public bool HasChildren
        {
            get { return this.JobFiles.Count > 0; }
        }

        /// <summary>
        /// Gives a job without title the name of its first file (without folder) as title.
        /// </summary>
        public void CalculateDefaultJobTitle()
        {
            if (string.IsNullOrWhiteSpace(this.JobTitle))
            {
                var firstFile = this.JobFiles.OrderBy(x => x.FileIndex).FirstOrDefault();
                this.JobTitle = firstFile == null ? this.JobTitle : System.IO.Path.GetFileName(new[] { firstFile.DisplayName, firstFile.OriginalFileName }.FirstOrDefault(x => !string.IsNullOrEmpty(x)) ?? string.Empty);
            }
        }

        public IEnumerable<LantavoJobPage> AllJobPages()
        {
            return this.JobFiles.SelectMany(x => x.JobPages);
        }

        public IEnumerable<LantavoJobArea> AllJobAreas()
        {
            return this.AllJobPages().SelectMany(x => x.JobAreas);
        }

        public IEnumerable<LantavoJobPanel> AllJobPanels()
        {
            return this.AllJobAreas().SelectMany(x => x.JobPanels);
        }

        public IEnumerable<LantavoJobObject> AllJobObjects()
        {
            return this.AllJobPanels().SelectMany(x => x.JobObjects);
        }

        /// <summary>
        /// A deep copy of the job with its whole structure.
        /// </summary>
        public LantavoJobItem DeepClone()
        {
            return LantavoDataContractCloner.Clone(this);
        }

        public LantavoJobItem DeepCloneWithoutParent()
        {
            return this.DeepClone();
        }

        #endregion

        protected override void SetProviders(ILantavoProviders providers)
        {
            base.SetProviders(providers);
            if (this.AccountingSetting != null)
            {
                this.AccountingSetting.Providers = providers;
            }
        }

        protected override void InitializeManually()
        {
            this.AccountingSetting?.Refresh();
        }

        /// <summary>
        /// Forgets the values calculated for adaptive filters, so they are worked out again for the next pages.
        /// </summary>
        public void ClearCalculatedAdaptiveValues()
        {
            foreach (var jobArea in this.AllJobAreas())
            {
                jobArea.PrintQualitySetting?.ClearCalculatedAdaptiveValues();
            }

            foreach (var jobFile in this.JobFiles)
            {
                jobFile.ScanSetting?.ClearCalculatedAdaptiveValues();
            }
        }

        /// <summary>
        /// This template job takes over the settings of <paramref name="jobItem"/>: the job-wide settings, the
        /// scan setting of the reference file and the area settings of the reference page (the first
        /// file and page of the job when none is given).
        /// </summary>
        public void UpdateJobTemplateFromJobItem(LantavoJobItem jobItem, LantavoJobFile referenceJobFile, LantavoJobPage referenceJobPage)
        {
            if (jobItem == null) throw new ArgumentNullException(nameof(jobItem));
            LantavoJobItemHelperStatic.FillJobItemFromJobTemplate(this, jobItem);

            var scanSetting = (referenceJobFile ?? jobItem.JobFiles.FirstOrDefault())?.ScanSetting;
            if (scanSetting != null)
            {
                foreach (var jobFile in this.JobFiles)
                {
                    jobFile.ScanSetting = LantavoDataContractCloner.Clone(scanSetting);
                }
            }

            var referenceArea = (referenceJobPage ?? jobItem.AllJobPages().FirstOrDefault())?.JobAreas.FirstOrDefault();
            if (referenceArea != null)
            {
                foreach (var jobArea in this.AllJobAreas())
                {
                    jobArea.CopySettingsFrom(referenceArea);
                }
            }

            // The settings are copies of the job's and get ids of their own when stored, so they do not take the job's rows.
            this.CallOnObjectGraph(null, null, x => { var id = x.GetType().GetProperty("Id"); if (!(x is LantavoJobDefinitionEntityBase) && id?.PropertyType == typeof(long)) id.SetValue(x, 0L); }, null);
        }

        /// <summary>
        /// Splits every area into the panels its output width needs (see <see cref="LantavoJobArea"/>).
        /// </summary>
        public void ConsolidateJobPanels(ILantavoTargetProvider targetProvider)
        {
            foreach (var jobArea in this.AllJobAreas().ToList())
            {
                jobArea.ConsolidateJobPanels(targetProvider);
            }
        }

        /// <summary>
        /// Gives every panel one object per set and copy (set count x panel copies): missing objects are
        /// added with the status of the panel's first object (open for a panel without objects), surplus ones removed.
        /// </summary>
        public void ConsolidateJobObjects()
        {
            int setCount = Math.Max(1, this.SetCount);
            foreach (var jobPanel in this.AllJobPanels().ToList())
            {
                int copies = Math.Max(1, jobPanel.Copies);
                var template = jobPanel.JobObjects.FirstOrDefault();
                foreach (var surplus in jobPanel.JobObjects.Where(x => x.SetNumber >= setCount || x.CopyNumber >= copies).ToList())
                {
                    jobPanel.JobObjects.Remove(surplus);
                }

                for (int set = 0; set < setCount; set++)
                {
                    for (int copy = 0; copy < copies; copy++)
                    {
                        if (!jobPanel.JobObjects.Any(x => x.SetNumber == set && x.CopyNumber == copy))
                        {
                            jobPanel.JobObjects.Add(new LantavoJobObject
                            {
                                SetNumber = set,
                                CopyNumber = copy,
                                Status = template?.Status ?? LantavoProcessingStatuses.Open,
                                WaitingReason = template?.WaitingReason ?? LantavoWaitingReasons.None,
                            });
                        }
                    }
                }
            }
        }

        #region Statuses

        /// <summary>
        /// Sets every job object whose status fulfils <paramref name="predicate"/> to <paramref name="status"/>.
        /// </summary>
        /// <returns>The number of objects changed.</returns>
        public int SetStatuses(LantavoProcessingStatuses status, Func<LantavoProcessingStatuses, bool> predicate)
        {
            int count = 0;
            foreach (var jobObject in this.AllJobObjects().Where(x => predicate(x.Status)))
            {
                jobObject.Status = status;
                count++;
            }

            return count;
        }

        /// <summary>
        /// A job taken out of the pending queue (for editing or for a printer): waiting objects become open.
        /// </summary>
        public int SetStatusesOpenedFromWaiting()
        {
            return this.SetStatuses(LantavoProcessingStatuses.Open, x => x == LantavoProcessingStatuses.Waiting);
        }

        /// <summary>
        /// A job given (back) to the pending queue: open objects wait for printing.
        /// </summary>
        public int SetStatusesWaitingFromOpened()
        {
            return this.SetStatuses(LantavoProcessingStatuses.Waiting, x => x == LantavoProcessingStatuses.Open);
        }

        /// <summary>
        /// A job stored on hold: open objects are paused.
        /// </summary>
        public int SetStatusesPausedFromOpened()
        {
            return this.SetStatuses(LantavoProcessingStatuses.PausedFromOpened, x => x == LantavoProcessingStatuses.Open);
        }

        /// <summary>
        /// A stored, held or finished job opened by a client: every object is marked open and keeps its other flags.
        /// </summary>
        public int SetStatusesOpenedFromForOpen()
        {
            int count = 0;
            foreach (var jobObject in this.AllJobObjects().Where(x => !x.Status.HasFlag(LantavoProcessingStatuses.Open)))
            {
                jobObject.Status = jobObject.Status == LantavoProcessingStatuses.Paused ? LantavoProcessingStatuses.Open : jobObject.Status | LantavoProcessingStatuses.Open;
                count++;
            }

            return count;
        }

        /// <summary>
        /// Open objects that are marked not to be printed lose the open mark.
        /// </summary>
        public int SetStatusesDoNotPrintFromOpenedAndDoNotPrint()
        {
            return this.SetStatuses(LantavoProcessingStatuses.DoNotPrint, x => x == (LantavoProcessingStatuses.Open | LantavoProcessingStatuses.DoNotPrint));
        }

        /// <summary>
        /// A job with an object being processed can be held.
        /// </summary>
        public bool CanPutOnHold()
        {
            return this.GetStatuses().HasFlag(LantavoProcessingStatuses.Processing);
        }

        public bool CanResume()
        {
            return this.GetStatuses().HasFlag(LantavoProcessingStatuses.Holding);
        }

        /// <summary>
        /// A job can be removed from a queue while any object is not yet completed.
        /// </summary>
        public bool CanRemove()
        {
            return this.AllJobObjects().Any(x => (x.Status & ~LantavoProcessingStatuses.CompletedPrintOut) != LantavoProcessingStatuses.None);
        }

        /// <summary>
        /// A job can be deleted while no object is on its way to a printer.
        /// </summary>
        public bool CanDelete()
        {
            return !this.GetStatuses().HasAny(LantavoProcessingStatuses.PrintSetSent | LantavoProcessingStatuses.Sending | LantavoProcessingStatuses.SentToPrinter | LantavoProcessingStatuses.Printing | LantavoProcessingStatuses.GeneratingPrintFile);
        }

        #endregion

        private static void Reorder<T>(ObservableCollection<T> target, IList<T> order)
        {
            for (var i = 0; i < order.Count; i++)
            {
                var oldIndex = target.IndexOf(order[i]);
                if (oldIndex != i && oldIndex >= 0)
                    target.Move(oldIndex, i);
            }
        }

        private void ReplaceChildren<T>(Collection<T> target, IEnumerable<T> source)
        {
            if (ReferenceEquals(target, source)) return;
            var items = source?.ToList() ?? new List<T>();
            target.Clear();
            items.ForEach(target.Add);
        }
    }
}
