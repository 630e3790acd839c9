namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using De.DorraRo;

    /// <summary>
    /// Statuses and waiting reasons of jobs and their parts (the union over their job objects), and flag tests of the
    /// job enums.
    /// </summary>
    public static class LantavoJobDefinitionExtensions
    {
        #region Statuses

        public static LantavoProcessingStatuses GetStatuses(this LantavoJobItem jobItem)
        {
            return Union(jobItem.AllJobObjects().Select(x => x.Status));
        }

        public static LantavoProcessingStatuses GetStatuses(this LantavoJobFile jobFile)
        {
            return Union(jobFile.AllJobObjects().Select(x => x.Status));
        }

        public static LantavoProcessingStatuses GetStatuses(this LantavoJobPage jobPage)
        {
            return Union(jobPage.AllJobObjects().Select(x => x.Status));
        }

        public static LantavoProcessingStatuses GetStatuses(this LantavoJobItemSubset jobItemSubset)
        {
            return Union(jobItemSubset.AllJobObjectSubsets().Select(x => x.Status));
        }

        public static LantavoWaitingReasons GetWaitingReasons(this LantavoJobItem jobItem)
        {
            return jobItem.AllJobObjects().Aggregate(LantavoWaitingReasons.None, (x, y) => x | y.WaitingReason);
        }

        public static LantavoWaitingReasons GetWaitingReasons(this LantavoJobItemSubset jobItemSubset)
        {
            return jobItemSubset.AllJobObjectSubsets().Aggregate(LantavoWaitingReasons.None, (x, y) => x | y.WaitingReason);
        }

        private static LantavoProcessingStatuses Union(IEnumerable<LantavoProcessingStatuses> statuses)
        {
            return statuses.Aggregate(LantavoProcessingStatuses.None, (x, y) => x | y);
        }

        #endregion

        #region Flags

        /// <summary>
        /// True if <paramref name="statuses"/> holds any of <paramref name="flags"/>.
        /// </summary>
        public static bool HasAny(this LantavoProcessingStatuses statuses, LantavoProcessingStatuses flags)
        {
            return (statuses & flags) != LantavoProcessingStatuses.None;
        }

        /// <summary>
        /// True if <paramref name="statuses"/> holds all of <paramref name="flags"/>.
        /// </summary>
        public static bool HasAll(this LantavoProcessingStatuses statuses, LantavoProcessingStatuses flags)
        {
            return (statuses & flags) == flags;
        }

        /// <summary>
        /// True if <paramref name="statuses"/> holds none of <paramref name="flags"/>.
        /// </summary>
        public static bool HasNo(this LantavoProcessingStatuses statuses, LantavoProcessingStatuses flags)
        {
            return (statuses & flags) == LantavoProcessingStatuses.None;
        }

        /// <summary>
        /// True if <paramref name="statuses"/> holds nothing but <paramref name="flags"/> (also when it holds nothing).
        /// </summary>
        public static bool HasOnly(this LantavoProcessingStatuses statuses, LantavoProcessingStatuses flags)
        {
            return (statuses & ~flags) == LantavoProcessingStatuses.None;
        }

        public static bool HasAny(this LantavoJobTypes jobTypes, LantavoJobTypes flags)
        {
            return (jobTypes & flags) != LantavoJobTypes.None;
        }

        public static bool HasAny(this LantavoWaitingReasons reasons, LantavoWaitingReasons flags)
        {
            return (reasons & flags) != LantavoWaitingReasons.None;
        }

        public static bool HasAny(this LantavoChanges changes, LantavoChanges flags)
        {
            return (changes & flags) != LantavoChanges.None;
        }

        public static bool HasAny(this LantavoClientTypes clientTypes, LantavoClientTypes flags)
        {
            return (clientTypes & flags) != LantavoClientTypes.Undefined;
        }

        #endregion
    }
}
