namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The part of a job panel that the job queues need.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobPanelSubset : ILantavoEntityId, ILantavoEntityId<long>
    {
        public LantavoJobPanelSubset()
        {
            this.JobObjectSubsets = new List<LantavoJobObjectSubset>();
        }

        public LantavoJobPanelSubset(LantavoJobPanel jobPanel, LantavoJobAreaSubset jobAreaSubset)
        {
            this.Id = jobPanel.Id;
            this.JobAreaSubset = jobAreaSubset;
            this.JobObjectSubsets = jobPanel.JobObjects.Select(x => new LantavoJobObjectSubset(x, this)).ToList();
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public virtual LantavoJobAreaSubset JobAreaSubset { get; set; }

        [DataMember]
        public virtual ICollection<LantavoJobObjectSubset> JobObjectSubsets { get; set; }
    }
}
