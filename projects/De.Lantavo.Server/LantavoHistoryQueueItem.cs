/*
 * Wraps a job item subset as a sized list entry whose Size is the total byte count of its job
 * files and whose LastUse is the subset's last submission time.
 */
using System;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public class LantavoHistoryQueueItem : ILantavoSizedListEntry
    {

        public LantavoJobItemSubset JobItemSubset { get; private set; }
        public Int64 Size { get; private set; }
        public DateTime LastUse { get; private set; }

        public LantavoHistoryQueueItem(LantavoJobItemSubset jobItemSubset)
        {
            if (jobItemSubset == null)
                throw new ArgumentNullException("jobItemSubset");
            JobItemSubset = jobItemSubset;
            Size = GetSizeSum(jobItemSubset);
            LastUse = jobItemSubset.LastSubmittedAt;
        }

        private static Int64 GetSizeSum(LantavoJobItemSubset jobItemSubset)
        {
            // No files give a Size of 0; Enumerable.Sum runs checked, so a total past its type's
            // range throws OverflowException instead of wrapping.
            return jobItemSubset.JobFileSubsets.Sum(x => x.FileSizeInBytes);
        }
    }
}
