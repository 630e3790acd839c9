namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The part of a job area that the job queues need: its target.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobAreaSubset : ILantavoEntityId, ILantavoEntityId<long>
    {
        public LantavoJobAreaSubset()
        {
            this.JobPanelSubsets = new List<LantavoJobPanelSubset>();
        }

        public LantavoJobAreaSubset(LantavoJobArea jobArea, LantavoJobPageSubset jobPageSubset)
        {
            this.Id = jobArea.Id;
            this.JobPageSubset = jobPageSubset;
            this.TargetId = jobArea.TargetId;
            this.UsedTargetId = jobArea.UsedTargetId;
            this.JobPanelSubsets = jobArea.JobPanels.Select(x => new LantavoJobPanelSubset(x, this)).ToList();
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public virtual LantavoJobPageSubset JobPageSubset { get; set; }

        [DataMember]
        public long TargetId { get; set; }

        [DataMember]
        public long UsedTargetId { get; set; }

        [DataMember]
        public virtual ICollection<LantavoJobPanelSubset> JobPanelSubsets { get; set; }
    }
}
