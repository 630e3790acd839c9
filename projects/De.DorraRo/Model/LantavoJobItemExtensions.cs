namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Order and provider handling of jobs as the job storage uses it.
    /// </summary>
    public static class LantavoJobItemExtensions
    {
        /// <summary>
        /// Numbers the files of the job by their position, so that their order survives storing.
        /// </summary>
        public static LantavoJobItem AdjustOrderIndexes(this LantavoJobItem jobItem)
        {
            if (jobItem != null)
            {
                short index = 0;
                foreach (var jobFile in jobItem.JobFiles)
                {
                    jobFile.FileIndex = index++;
                }
            }

            return jobItem;
        }

        /// <summary>
        /// Puts the files of a job read from storage back into their order (by file index) and each file's pages into
        /// page order. Null stays null.
        /// </summary>
        public static LantavoJobItem Reorder(this LantavoJobItem jobItem)
        {
            if (jobItem != null)
            {
                LantavoNewTools.ClearAndAdd(jobItem.JobFiles, jobItem.JobFiles.OrderBy(x => x.FileIndex).ToList());
                foreach (var jobFile in jobItem.JobFiles)
                {
                    LantavoNewTools.ClearAndAdd(jobFile.JobPages, jobFile.JobPages.OrderBy(x => x.PageIndex).ToList());
                }
            }

            return jobItem;
        }

        /// <summary>
        /// <see cref="Reorder(LantavoJobItem)"/> for every job of the list.
        /// </summary>
        public static List<LantavoJobItem> Reorder(this List<LantavoJobItem> jobItems)
        {
            jobItems?.ForEach(x => x.Reorder());
            return jobItems;
        }

        /// <summary>
        /// Gives the providers to every object of the job that has a Providers property (the accounting setting).
        /// </summary>
        public static void SetProvidersRecursively(this LantavoJobItem jobItem, ILantavoProviders providers)
        {
            jobItem?.CallOnObjectGraph(null, null, obj =>
            {
                var property = obj.GetType().GetProperty("Providers");
                if (property != null && property.CanWrite && property.PropertyType == typeof(ILantavoProviders))
                {
                    property.SetValue(obj, providers);
                }
            }, null);
        }
    }
}
