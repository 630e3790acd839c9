namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using De.DorraRo.FileSystem;

    /// <summary>
    /// A page of a job file with its areas. A page belongs to its file and, in print order, to the job.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobPage : LantavoUnitaryJobPropertiesBase, ILantavoEntityId, ILantavoEntityId<long>, ILantavoJobDefinitionEntity<LantavoJobPage>, ILantavoDeepCloneWithoutParent<LantavoJobPage>, ILantavoJobCreationListItem
    {
        private LantavoChildCollection<LantavoJobArea> _jobAreas;
        private string _displayName;

        public LantavoJobPage()
        {
            this.Id = LantavoIdGenerator.NewId64();
        }

        /// <summary>
        /// A placeholder page that stands for <paramref name="fileInfo"/> while the file is added.
        /// </summary>
        public LantavoJobPage(ILantavoFileInfoBasic fileInfo)
            : this()
        {
            this.DisplayName = fileInfo?.DisplayName;
            this.Title = fileInfo?.DisplayName;
            this.PlaceholderSetting = new LantavoJobPagePlaceholderSetting();
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public virtual LantavoJobFile JobFile { get; set; }

        ILantavoJobCreationListItem ILantavoJobCreationListItem.Parent
        {
            get { return this.JobFile; }
        }

        /// <summary>
        /// The areas of the page.
        /// </summary>
        public IEnumerable<LantavoJobArea> Children
        {
            get { return this.JobAreas; }
        }

        [DataMember]
        public virtual LantavoJobItem JobItem { get; set; }

        [DataMember]
        public int PageIndex { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string DisplayName
        {
            get { return _displayName; }
            set { this.SetProperty(ref _displayName, value, nameof(this.DisplayName)); }
        }

        [DataMember]
        public int DisplayNumber { get; set; }

        /// <summary>
        /// The position of the page in the job while it is placed; negative: not placed yet.
        /// </summary>
        [DataMember]
        public int OrderIndex { get; set; }

        /// <summary>
        /// True: only the inked area of the page is printed.
        /// </summary>
        [DataMember]
        public bool IsInkedArea { get; set; }

        /// <summary>
        /// The details of this page in the file's details.
        /// </summary>
        public LantavoPageDetail PageDetail
        {
            get { return this.JobFile?.FileDetail?.GetPageDetailByIndex(this.PageIndex); }
        }

        /// <summary>
        /// Set on a template page that stands for a file still to be added.
        /// </summary>
        [DataMember]
        public LantavoJobPagePlaceholderSetting PlaceholderSetting { get; set; }

        /// <summary>
        /// The size a placeholder page is shown in until the file's page details are known.
        /// </summary>
        public LantavoMillimeterSize SizeInfo { get; set; }

        public bool IsPlaceholderItem
        {
            get { return this.PlaceholderSetting != null; }
        }

        /// <summary>
        /// Tells listeners that <see cref="PageDetail"/> may have changed (after the file's details were replaced).
        /// </summary>
        public void RefreshPageDetail()
        {
            this.OnPropertyChanged(nameof(this.PageDetail));
        }

        [DataMember]
        public virtual Collection<LantavoJobArea> JobAreas
        {
            get { return _jobAreas ?? (_jobAreas = new LantavoChildCollection<LantavoJobArea>((x, add) => x.JobPage = add ? this : null)); }
            set
            {
                if (ReferenceEquals(this.JobAreas, value)) return;
                var items = value?.ToList() ?? new List<LantavoJobArea>();
                this.JobAreas.Clear();
                items.ForEach(this.JobAreas.Add);
            }
        }

        public override IEnumerable<string> NonParentNavigationPropertyNamesWithoutFileDetail
        {
            get { return new[] { nameof(this.JobAreas) }; }
        }

        protected override IEnumerable<string> ParentNavigationPropertyNames
        {
            get { return new[] { nameof(this.JobFile), nameof(this.JobItem) }; }
        }

        public IEnumerable<LantavoJobObject> AllJobObjects()
        {
            return this.JobAreas.SelectMany(x => x.JobPanels).SelectMany(x => x.JobObjects);
        }

        public LantavoJobPage DeepCloneWithoutParent()
        {
            return this.DeepCloneWithoutParent<LantavoJobPage>();
        }
    }
}
