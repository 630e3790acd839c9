using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Makes one job of several files: creates the job, adds the files, waits until the server has prepared them,
    /// lets the subclass set the job's and each file's settings, and submits the job.
    /// </summary>
    public abstract class LantavoMultiFileJobHandler
    {
        /// <summary>
        /// The jobItemsController
        /// </summary>
        private readonly ILantavoJobItemsController _jobItemsController;

        /// <summary>
        /// The authenticationProvider
        /// </summary>
        private readonly ILantavoAuthenticationProvider _authenticationProvider;

        /// <summary>
        /// Gets or sets whether the files are deleted once their job is submitted.
        /// </summary>
        public bool DeleteFileAfterUpload { get; set; }

        /// <summary>
        /// Gets or sets how the job is submitted.
        /// </summary>
        public LantavoSubmissionMode SubmissionMode { get; set; }

        /// <summary>
        /// Gets or sets how long the server may take to prepare the files.
        /// </summary>
        public TimeSpan PreparationTimeout { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoMultiFileJobHandler"/> class.
        /// </summary>
        /// <param name="jobItemsController">The job items controller.</param>
        /// <param name="authenticationProvider">The provider with signature of last user login.</param>
        protected LantavoMultiFileJobHandler(ILantavoJobItemsController jobItemsController, ILantavoAuthenticationProvider authenticationProvider)
        {
            if (jobItemsController == null)
            {
                throw new ArgumentNullException("jobItemsController");
            }
            if (authenticationProvider == null)
            {
                throw new ArgumentNullException("authenticationProvider");
            }

            _jobItemsController = jobItemsController;
            _authenticationProvider = authenticationProvider;
            DeleteFileAfterUpload = true;
            SubmissionMode = LantavoSubmissionMode.Default;
            PreparationTimeout = TimeSpan.FromMinutes(10);
        }

        /// <summary>
        /// Makes one job of the files and submits it; true when the server took it.
        /// </summary>
        /// <param name="filePaths">The files of the job.</param>
        /// <param name="jobType">The type of the job.</param>
        [LantavoTraceEntryExit]
        public async Task<bool> HandleFilesAsync(IEnumerable<string> filePaths, LantavoJobTypes jobType)
        {
            if (filePaths == null)
            {
                throw new ArgumentNullException("filePaths");
            }

            var authentication = _authenticationProvider.Authentication;
            if (authentication == null)
            {
                LantavoTracer.TraceError("No authentication, job submission not done");
                return false;
            }

            var paths = filePaths.ToList();
            var jobKey = Guid.NewGuid();
            try
            {
                ApplySettings(await _jobItemsController.ConstructNewJobItemAsync(jobKey, jobType));
                int added = await _jobItemsController.TriggerAddFilesToJobItemAsync(jobKey, jobType, _jobItemsController.CreateFileInfosFromFilePaths(paths));

                var jobItem = await WaitForPreparedFilesAsync(jobKey, added);
                if (jobItem == null)
                {
                    LantavoTracer.TraceError("The files of job {0} were not prepared in time.", jobKey);
                    return false;
                }

                foreach (var jobFile in jobItem.JobFiles)
                {
                    ApplySettings(jobFile);
                }
                AdjustSettings(jobItem);

                // Submitted from a task: the controller's events come from inside the service call.
                bool submitted = await Task.Factory.StartNew(() => _jobItemsController.SubmitJobItem(jobKey, SubmissionMode, authentication.AuthenticationToken));
                if (submitted && DeleteFileAfterUpload)
                {
                    paths.ForEach(File.Delete);
                }
                return submitted;
            }
            finally
            {
                _jobItemsController.RemoveJobItemByKey(jobKey);
            }
        }

        /// <summary>
        /// Sets the settings of the job item before its files are added.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        protected abstract void ApplySettings(LantavoJobItem jobItem);

        /// <summary>
        /// Sets the settings of a prepared file of the job.
        /// </summary>
        /// <param name="jobFile">The job file.</param>
        protected abstract void ApplySettings(LantavoJobFile jobFile);

        /// <summary>
        /// Adjusts the job item once all of its files have their settings, just before it is submitted.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        protected abstract void AdjustSettings(LantavoJobItem jobItem);

        /// <summary>
        /// Waits until the job holds the number of files and each of them is prepared; null after the timeout.
        /// </summary>
        private async Task<LantavoJobItem> WaitForPreparedFilesAsync(Guid jobKey, int fileCount)
        {
            var deadline = DateTime.UtcNow + PreparationTimeout;
            while (DateTime.UtcNow < deadline)
            {
                var jobItem = _jobItemsController.GetJobItemOrNullByKey(jobKey);
                if (jobItem != null && jobItem.JobFiles.Count >= fileCount &&
                    jobItem.JobFiles.All(x => x.PreparationStatus == LantavoPreparationStatuses.Finished || x.PreparationStatus == LantavoPreparationStatuses.NotPrepared))
                {
                    return jobItem;
                }
                await Task.Delay(100);
            }
            return null;
        }
    }
}
