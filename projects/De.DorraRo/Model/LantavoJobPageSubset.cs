namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The part of a job page that the job queues need.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobPageSubset : ILantavoEntityId, ILantavoEntityId<long>
    {
        public LantavoJobPageSubset()
        {
            this.JobAreaSubsets = new List<LantavoJobAreaSubset>();
        }

        public LantavoJobPageSubset(LantavoJobPage jobPage, LantavoJobFileSubset jobFileSubset)
        {
            this.Id = jobPage.Id;
            this.JobFileSubset = jobFileSubset;
            this.JobAreaSubsets = jobPage.JobAreas.Select(x => new LantavoJobAreaSubset(x, this)).ToList();
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public virtual LantavoJobFileSubset JobFileSubset { get; set; }

        [DataMember]
        public virtual ICollection<LantavoJobAreaSubset> JobAreaSubsets { get; set; }
    }
}
