namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Size of a job queue: number of jobs, their files' total size and whether the queue exceeds its quota.
    /// </summary>
    [DataContract]
    public class LantavoJobQueueStatus
    {
        [DataMember]
        public int NumberOfJobs { get; set; }

        [DataMember]
        public long TotalFileSize { get; set; }

        [DataMember]
        public bool QueueOverQuota { get; set; }
    }
}
