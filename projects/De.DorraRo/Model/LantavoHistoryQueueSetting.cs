namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// The quotas of the history and stored-jobs queues and whether their files are shredded.
    /// </summary>
    [DataContract]
    public class LantavoHistoryQueueSetting : INotifyPropertyChanged
    {
        private int _queueSize = 10;
        private int _maxQueueSize = 100;
        private int _maximumNumberOfJobs = 1000;
        private bool _purgeByJobCountEnabled;
        private bool _secureFileShredding;
        private int _storedQueueSize = 10;
        private int _maximumNumberOfStoredJobs = 1000;
        private bool _storedJobsQuotaByCountEnabled;

        /// <summary>
        /// The size of the history queue in GB; 0 keeps no history.
        /// </summary>
        [DataMember]
        public int QueueSize
        {
            get { return this._queueSize; }
            set { this.SetField(ref this._queueSize, value); }
        }

        /// <summary>
        /// The largest history queue size in GB that can be set.
        /// </summary>
        [DataMember]
        public int MaxQueueSize
        {
            get { return this._maxQueueSize; }
            set { this.SetField(ref this._maxQueueSize, value); }
        }

        [DataMember]
        public int MaximumNumberOfJobs
        {
            get { return this._maximumNumberOfJobs; }
            set { this.SetField(ref this._maximumNumberOfJobs, value); }
        }

        [DataMember]
        public bool PurgeByJobCountEnabled
        {
            get { return this._purgeByJobCountEnabled; }
            set { this.SetField(ref this._purgeByJobCountEnabled, value); }
        }

        /// <summary>
        /// Whether the files of removed jobs are overwritten before they are deleted.
        /// </summary>
        [DataMember]
        public bool SecureFileShredding
        {
            get { return this._secureFileShredding; }
            set { this.SetField(ref this._secureFileShredding, value); }
        }

        /// <summary>
        /// The size of the stored-jobs queue in GB; 0 keeps no stored jobs.
        /// </summary>
        [DataMember]
        public int StoredQueueSize
        {
            get { return this._storedQueueSize; }
            set { this.SetField(ref this._storedQueueSize, value); }
        }

        [DataMember]
        public int MaximumNumberOfStoredJobs
        {
            get { return this._maximumNumberOfStoredJobs; }
            set { this.SetField(ref this._maximumNumberOfStoredJobs, value); }
        }

        [DataMember]
        public bool StoredJobsQuotaByCountEnabled
        {
            get { return this._storedJobsQuotaByCountEnabled; }
            set { this.SetField(ref this._storedJobsQuotaByCountEnabled, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
