namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The area (square metres) printed in one accounting tier between two dates.
    /// </summary>
    public class LantavoAccountingTierInfo
    {
        public LantavoAccountingTierInfo(LantavoAccountingTierEntry tierEntry, double area, DateTime startDate, DateTime endDate)
        {
            this.TierEntry = tierEntry;
            this.Area = area;
            this.StartDate = startDate;
            this.EndDate = endDate;
        }

        public LantavoAccountingTierEntry TierEntry { get; private set; }

        public double Area { get; private set; }

        public DateTime StartDate { get; private set; }

        public DateTime EndDate { get; private set; }

        /// <summary>
        /// One info per tier: the sum of the tier's areas from its earliest start to its latest end.
        /// </summary>
        public static IEnumerable<LantavoAccountingTierInfo> AccumulateTierInfo(IEnumerable<LantavoAccountingTierInfo> tierInfos)
        {
            if (tierInfos == null)
            {
                return Enumerable.Empty<LantavoAccountingTierInfo>();
            }

            return tierInfos.GroupBy(x => x.TierEntry.Id)
                            .Select(g => new LantavoAccountingTierInfo(g.First().TierEntry, g.Sum(x => x.Area), g.Min(x => x.StartDate), g.Max(x => x.EndDate)))
                            .ToList();
        }
    }
}
