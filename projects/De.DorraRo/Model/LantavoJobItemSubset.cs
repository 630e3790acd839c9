namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using De.DorraRo;

    /// <summary>
    /// The part of a job that the job queues show and sort by: its identity, owner, priority and its objects' statuses.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobItemSubset : ILantavoEntityId, ILantavoEntityId<long>, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by <see cref="RefreshUnitaryProperties"/>.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public LantavoJobItemSubset()
        {
            this.JobFileSubsets = new List<LantavoJobFileSubset>();
        }

        /// <summary>
        /// The subset of <paramref name="jobItem"/> with the subsets of its files and all their parts.
        /// </summary>
        public LantavoJobItemSubset(LantavoJobItem jobItem)
            : this()
        {
            if (jobItem == null) throw new ArgumentNullException(nameof(jobItem));
            this.Id = jobItem.Id;
            this.JobType = jobItem.JobType;
            this.JobTitle = jobItem.JobTitle;
            this.DisplayName = jobItem.JobTitle;
            this.JobOwner = jobItem.JobOwner;
            this.JobPriority = jobItem.JobPriority;
            this.SecurePrintingMode = jobItem.SecurePrintingMode;
            this.SecurePrintingToken = jobItem.SecurePrintingToken;
            this.LastSubmittedAt = jobItem.LastSubmittedAt;
            this.JobCreatorType = jobItem.JobCreatorType;
            if (jobItem.AccountingSetting != null)
            {
                var basicJobData = LantavoBasicJobData.Create(jobItem);
                this.UserSid = basicJobData.UserSid;
                this.AccountingProject = basicJobData.AccountingProject;
                this.AccountingDepartment = basicJobData.AccountingDepartment;
            }
            this.JobFileSubsets = jobItem.JobFiles.Select(x => new LantavoJobFileSubset(x, this)).ToList();
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoJobTypes JobType { get; set; }

        [DataMember]
        public string JobTitle { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public int DisplayNumber { get; set; }

        [DataMember]
        public string JobOwner { get; set; }

        [DataMember]
        public LantavoClientTypes JobCreatorType { get; set; }

        [DataMember]
        public string UserSid { get; set; }

        [DataMember]
        public string AccountingProject { get; set; }

        [DataMember]
        public string AccountingDepartment { get; set; }

        [DataMember]
        public LantavoPendingJobPriority JobPriority { get; set; }

        [DataMember]
        public LantavoSecurePrintingMode SecurePrintingMode { get; set; }

        [DataMember]
        public string SecurePrintingToken { get; set; }

        [DataMember]
        public DateTime LastSubmittedAt { get; set; }

        /// <summary>
        /// Estimated time to print the job.
        /// </summary>
        [DataMember]
        public TimeSpan PrintingTime { get; set; }

        [DataMember]
        public virtual ICollection<LantavoJobFileSubset> JobFileSubsets { get; set; }

        /// <summary>
        /// The providers the subset was completed with; not part of the contract.
        /// </summary>
        public ILantavoProviders Providers { get; set; }

        /// <summary>
        /// Gives the providers to the subset of the job (its parts have none).
        /// </summary>
        public void SetProvidersRecursively(ILantavoProviders providers)
        {
            this.Providers = providers;
        }

        /// <summary>
        /// Completes the subset after it arrived: every part gets its parent again.
        /// </summary>
        public void InitializeManuallyRecursively()
        {
            foreach (var jobFileSubset in this.JobFileSubsets ?? Enumerable.Empty<LantavoJobFileSubset>())
            {
                jobFileSubset.JobItemSubset = this;
                foreach (var jobPageSubset in jobFileSubset.JobPageSubsets ?? Enumerable.Empty<LantavoJobPageSubset>())
                {
                    jobPageSubset.JobFileSubset = jobFileSubset;
                    foreach (var jobAreaSubset in jobPageSubset.JobAreaSubsets ?? Enumerable.Empty<LantavoJobAreaSubset>())
                    {
                        jobAreaSubset.JobPageSubset = jobPageSubset;
                        foreach (var jobPanelSubset in jobAreaSubset.JobPanelSubsets ?? Enumerable.Empty<LantavoJobPanelSubset>())
                        {
                            jobPanelSubset.JobAreaSubset = jobAreaSubset;
                            foreach (var jobObjectSubset in jobPanelSubset.JobObjectSubsets ?? Enumerable.Empty<LantavoJobObjectSubset>())
                            {
                                jobObjectSubset.JobPanelSubset = jobPanelSubset;
                            }
                        }
                    }
                }
            }
        }

        public IEnumerable<LantavoJobAreaSubset> AllJobAreaSubsets()
        {
            return this.JobFileSubsets.SelectMany(x => x.JobPageSubsets).SelectMany(x => x.JobAreaSubsets);
        }

        public IEnumerable<LantavoJobObjectSubset> AllJobObjectSubsets()
        {
            return this.AllJobAreaSubsets().SelectMany(x => x.JobPanelSubsets).SelectMany(x => x.JobObjectSubsets);
        }

        /// <summary>
        /// Tells the views that the job's values, which follow its files, may have changed.
        /// </summary>
        public void RefreshUnitaryProperties()
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
