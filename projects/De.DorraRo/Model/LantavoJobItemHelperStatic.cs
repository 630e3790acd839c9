namespace De.DorraRo.Model
{
    using System;
    using System.Linq;

    /// <summary>
    /// Builds job structures: empty jobs, files and pages made after a template's file or page (a
    /// copy of its settings with new ids), and copies of existing jobs.
    /// </summary>
    public static class LantavoJobItemHelperStatic
    {
        /// <summary>
        /// A new job without files.
        /// </summary>
        public static LantavoJobItem CreateJobItemStructure()
        {
            return new LantavoJobItem();
        }

        public static LantavoJobObject ConstructOneJobObject()
        {
            return new LantavoJobObject();
        }

        /// <summary>
        /// A copy of <paramref name="oldJob"/> with its whole structure and new ids; the caller sets the statuses.
        /// </summary>
        public static LantavoJobItem CreateJobItemStructureFromExisting(LantavoJobItem oldJob, bool onlyNotPrintedItems)
        {
            if (oldJob == null) throw new ArgumentNullException(nameof(oldJob));
            var newJob = oldJob.DeepClone();
            RenewIds(newJob);
            return newJob;
        }

        /// <summary>
        /// A file with the settings of the template's file, new ids and no file yet (its pages come with its detection).
        /// </summary>
        public static LantavoJobFile CreateJobFileStructure(LantavoJobFile templateJobFile)
        {
            if (templateJobFile == null) throw new ArgumentNullException(nameof(templateJobFile));
            var jobFile = CloneWithoutJob(templateJobFile);
            jobFile.JobPages.Clear();
            jobFile.FileDetail = null;
            jobFile.OriginalFileName = null;
            jobFile.HashCode = null;
            RenewIds(jobFile);
            return jobFile;
        }

        /// <summary>
        /// A file for <paramref name="fileDetail"/>: one page per detected page, each made after the
        /// template file's first page. Without a detail yet (a file still to be detected) the file has no pages.
        /// </summary>
        public static LantavoJobFile CreateJobFileStructure(LantavoFileDetail fileDetail, string filePath, LantavoJobFile templateJobFile)
        {
            var jobFile = CreateJobFileStructure(templateJobFile);
            var templatePage = templateJobFile.JobPages.FirstOrDefault();
            jobFile.FileDetail = fileDetail;
            jobFile.OriginalFileName = filePath;
            jobFile.HashCode = fileDetail?.HashCode;
            if (templatePage != null && fileDetail != null)
            {
                foreach (var pageDetail in fileDetail.PageDetails.OrderBy(x => x.PageIndex))
                {
                    jobFile.JobPages.Add(CreateJobPageStructure(pageDetail, templatePage));
                }
            }

            return jobFile;
        }

        /// <summary>
        /// A page for <paramref name="pageDetail"/> with the areas, panels and settings of the template page and new ids.
        /// </summary>
        public static LantavoJobPage CreateJobPageStructure(LantavoPageDetail pageDetail, LantavoJobPage templateJobPage)
        {
            if (pageDetail == null) throw new ArgumentNullException(nameof(pageDetail));
            if (templateJobPage == null) throw new ArgumentNullException(nameof(templateJobPage));
            var jobPage = templateJobPage.DeepCloneWithoutParent();
            jobPage.PageIndex = pageDetail.PageIndex;
            jobPage.Title = pageDetail.Title;
            RenewIds(jobPage);
            return jobPage;
        }

        /// <summary>
        /// A file made after <paramref name="jobFile"/> (with its file and pages), given the providers and initialized.
        /// </summary>
        public static LantavoJobFile CreateJobFileStructureWithInitialization(LantavoJobFile jobFile, ILantavoProviders providers)
        {
            if (jobFile == null) throw new ArgumentNullException(nameof(jobFile));
            var newJobFile = CloneWithoutJob(jobFile);
            RenewIds(newJobFile);
            newJobFile.SetProvidersRecursively(providers);
            newJobFile.InitializeManuallyRecursively();
            return newJobFile;
        }

        /// <summary>
        /// Takes over the job-wide settings of the template's job (not its files or type), and gives each file the job
        /// already has (a working template's file) a copy of the scan of the template's file at its place.
        /// </summary>
        public static void FillJobItemFromJobTemplate(this LantavoJobItem jobItem, LantavoJobItem templateJobItem)
        {
            if (jobItem == null) throw new ArgumentNullException(nameof(jobItem));
            if (templateJobItem == null) throw new ArgumentNullException(nameof(templateJobItem));
            jobItem.SetCount = templateJobItem.SetCount;
            jobItem.SetCollate = templateJobItem.SetCollate;
            jobItem.DoPrintJobSeparator = templateJobItem.DoPrintJobSeparator;
            jobItem.DoPrintSetSeparator = templateJobItem.DoPrintSetSeparator;
            jobItem.JobPriority = templateJobItem.JobPriority;
            jobItem.JobOrdering = templateJobItem.JobOrdering;
            jobItem.MediaSizeGroup = templateJobItem.MediaSizeGroup;
            jobItem.SecurePrintingMode = templateJobItem.SecurePrintingMode;
            jobItem.PrintSetting = templateJobItem.PrintSetting?.DeepClone() ?? new LantavoPrintSetting();
            if (templateJobItem.AccountingSetting != null)
            {
                jobItem.AccountingSetting.CopyContentFrom(templateJobItem.AccountingSetting);
            }
            foreach (var pair in jobItem.JobFiles.Zip(templateJobItem.JobFiles, Tuple.Create).Where(x => x.Item2.ScanSetting != null))
            {
                pair.Item1.ScanSetting = LantavoDataContractCloner.Clone(pair.Item2.ScanSetting);
                pair.Item1.ScanSetting.Id = LantavoIdGenerator.NewId64();
            }
        }

        /// <summary>
        /// A copy of the file whose pages do not drag their job along.
        /// </summary>
        private static LantavoJobFile CloneWithoutJob(LantavoJobFile jobFile)
        {
            lock (jobFile)
            {
                var jobItems = jobFile.JobPages.Select(x => x.JobItem).ToList();
                try
                {
                    jobFile.JobPages.ToList().ForEach(x => x.JobItem = null);
                    return jobFile.DeepCloneWithoutParent();
                }
                finally
                {
                    for (int i = 0; i < jobItems.Count; i++) jobFile.JobPages[i].JobItem = jobItems[i];
                }
            }
        }

        /// <summary>
        /// New ids for the entities and the settings they own (not the shared file and page details), so that a structure
        /// made after a stored template is stored as new.
        /// </summary>
        private static void RenewIds(LantavoJobDefinitionEntityBase root)
        {
            root.CallOnObjectGraph(null, null, entity =>
            {
                var property = entity.GetType().GetProperty("Id");
                if (property != null && property.PropertyType == typeof(long) && property.CanWrite)
                {
                    property.SetValue(entity, LantavoIdGenerator.NewId64());
                }
            }, x => x is LantavoFileDetail || x is LantavoPageDetail);
        }
    }
}
