namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// What printing a job object used: ink coverage (in total and per colour plane), wastage and roll width, and when it
    /// was printed. The print service reports it.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoCostTrackingData
    {
        public LantavoCostTrackingData()
        {
            this.PlaneCoverages = new List<LantavoPlaneCoverage>();
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public double Coverage { get; set; }

        [DataMember]
        public double NonwhiteCoverage { get; set; }

        [DataMember]
        public double Wastage { get; set; }

        [DataMember]
        public double RollWidth { get; set; }

        [DataMember]
        public DateTime? LastPrintedAt { get; set; }

        [DataMember]
        public virtual ICollection<LantavoPlaneCoverage> PlaneCoverages { get; set; }

        /// <summary>
        /// Takes over the values of <paramref name="other"/> that it has: non-zero measures, a print time, plane coverages.
        /// </summary>
        public void Merge(LantavoCostTrackingData other)
        {
            if (other == null) return;
            if (other.Coverage != 0) this.Coverage = other.Coverage;
            if (other.NonwhiteCoverage != 0) this.NonwhiteCoverage = other.NonwhiteCoverage;
            if (other.Wastage != 0) this.Wastage = other.Wastage;
            if (other.RollWidth != 0) this.RollWidth = other.RollWidth;
            this.LastPrintedAt = other.LastPrintedAt ?? this.LastPrintedAt;
            if (other.PlaneCoverages != null && other.PlaneCoverages.Any())
            {
                this.PlaneCoverages = other.PlaneCoverages.ToList();
            }
        }
    }
}
