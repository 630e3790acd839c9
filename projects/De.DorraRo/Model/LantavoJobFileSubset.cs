namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The part of a job file that the job queues need: its file in the pool, size and scan state.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobFileSubset : ILantavoEntityId, ILantavoEntityId<long>, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by <see cref="RefreshUnitaryProperties"/> for the scan state.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public LantavoJobFileSubset()
        {
            this.JobPageSubsets = new List<LantavoJobPageSubset>();
        }

        public LantavoJobFileSubset(LantavoJobFile jobFile, LantavoJobItemSubset jobItemSubset)
        {
            this.Id = jobFile.Id;
            this.JobItemSubset = jobItemSubset;
            this.FileFingerprint = jobFile.FileDetail?.HashCode ?? jobFile.HashCode;
            this.FilePoolFileName = jobFile.FileDetail?.FilePoolFileName;
            this.FileSizeInBytes = jobFile.FileDetail?.FileSizeInBytes ?? 0;
            this.ScanStatus = jobFile.ScanSetting?.ScanStatus ?? default(LantavoProcessingStatuses);
            this.ScanFinishedAt = jobFile.ScanSetting?.FinishedAt;
            this.ScanFileName = jobFile.ScanSetting?.FileName;
            this.JobPageSubsets = jobFile.JobPages.Select(x => new LantavoJobPageSubset(x, this)).ToList();
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public virtual LantavoJobItemSubset JobItemSubset { get; set; }

        [DataMember]
        public string FileFingerprint { get; set; }

        [DataMember]
        public string FilePoolFileName { get; set; }

        [DataMember]
        public long FileSizeInBytes { get; set; }

        [DataMember]
        public LantavoProcessingStatuses ScanStatus { get; set; }

        [DataMember]
        public DateTime? ScanFinishedAt { get; set; }

        [DataMember]
        public string ScanFileName { get; set; }

        [DataMember]
        public virtual ICollection<LantavoJobPageSubset> JobPageSubsets { get; set; }

        /// <summary>
        /// Tells the views that the scan state (status, end, file name) may have changed.
        /// </summary>
        public void RefreshUnitaryProperties()
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ScanStatus)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ScanFinishedAt)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ScanFileName)));
        }
    }
}
