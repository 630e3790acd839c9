namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The part of a job object that the job queues show: status, waiting reason and progress.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobObjectSubset : ILantavoEntityId, ILantavoEntityId<long>
    {
        public LantavoJobObjectSubset()
        {
        }

        public LantavoJobObjectSubset(LantavoJobObject jobObject, LantavoJobPanelSubset jobPanelSubset)
        {
            this.Id = jobObject.Id;
            this.JobPanelSubset = jobPanelSubset;
            this.Status = jobObject.Status;
            this.WaitingReason = jobObject.WaitingReason;
            this.FinishedAt = jobObject.FinishedAt;
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public virtual LantavoJobPanelSubset JobPanelSubset { get; set; }

        [DataMember]
        public LantavoProcessingStatuses Status { get; set; }

        [DataMember]
        public LantavoWaitingReasons WaitingReason { get; set; }

        [DataMember]
        public DateTime? FinishedAt { get; set; }

        /// <summary>
        /// Printing progress of the object in percent (0 to 100).
        /// </summary>
        [DataMember]
        public double OverallProgress { get; set; }

        public void UpdateOverallProgress(double progress)
        {
            this.OverallProgress = Math.Max(0, Math.Min(100, progress));
        }
    }
}
