namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using De.DorraRo;
    using De.DorraRo.FileSystem;
    using De.DorraRo.Model;

    /// <summary>
    /// Keeps the jobs the client works on: constructs and opens them at the server, adds files to them, applies and
    /// keeps templates and submits them.
    /// </summary>
    public interface ILantavoJobItemsController : ILantavoController, ILantavoJobTemplateSubsetProvider
    {
        /// <summary>
        /// Occurs when the information of a job changed.
        /// </summary>
        event EventHandler<LantavoJobInfoChangedEventArgs> JobInfoChanged;

        /// <summary>
        /// Occurs when a job was added, removed or changed.
        /// </summary>
        event EventHandler<LantavoJobItemChangedEventArgs> JobItemChanged;

        /// <summary>
        /// Gets the jobs by job key.
        /// </summary>
        IReadOnlyDictionary<Guid, LantavoJobItem> JobItems { get; }

        /// <summary>
        /// Gets the information of the job; null if the key is unknown.
        /// </summary>
        ILantavoClientJobInfoReadOnly GetJobInfoOrNullByKey(Guid jobKey);

        /// <summary>
        /// Gets the job; null if the key is unknown.
        /// </summary>
        LantavoJobItem GetJobItemOrNullByKey(Guid jobKey);

        /// <summary>
        /// Asks the server for a new job and gives it when it arrives.
        /// </summary>
        Task<LantavoJobItem> ConstructNewJobItemAsync(Guid jobKey, LantavoJobTypes jobType);

        /// <summary>
        /// Asks the server for a new job.
        /// </summary>
        void ConstructNewJobItem(Guid jobKey, LantavoJobTypes jobType, bool doColorDetection, bool ignoreFileExtensionCheck);

        /// <summary>
        /// Asks the server for a new job made from a stored one.
        /// </summary>
        void ConstructNewJobItemFromExisting(Guid jobKey, long jobItemId, bool onlyNotPrintedItems, string securityToken, bool getLastJobTemplate);

        /// <summary>
        /// Opens a stored job.
        /// </summary>
        void OpenJobItem(Guid jobKey, long jobItemId, string securityToken);

        /// <summary>
        /// Gets the subset of a stored job.
        /// </summary>
        LantavoJobItemSubset GetJobItemSubset(long jobId);

        /// <summary>
        /// Replaces the job by a new one of the type, made with the template.
        /// </summary>
        void ResetJobItem(Guid jobKey, LantavoJobTypes jobType, Guid? templateId);

        /// <summary>
        /// Asks the server for a job; true when the request was sent.
        /// </summary>
        Task<bool> RequestJobItemAsync(Guid jobKey, LantavoJobTypes jobType, long? jobItemId = null, bool? onlyNotPrintedItems = null,
                                       LantavoTemplateType overrideTemplateType = LantavoTemplateType.LantavoNone, Guid overrideTemplateId = default(Guid),
                                       string securityToken = null, bool doColorDetection = false, bool ignoreFileExtensionCheck = false);

        /// <summary>
        /// Forgets the job.
        /// </summary>
        void RemoveJobItemByKey(Guid jobKey);

        /// <summary>
        /// Sets the target of all areas of the job.
        /// </summary>
        void SetTargetForJobItemByKey(Guid jobKey, long targetId);

        /// <summary>
        /// Submits the job; true when the server took it.
        /// </summary>
        bool SubmitJobItem(Guid jobKey, LantavoSubmissionMode submissionMode, Guid authenticationToken);

        /// <summary>
        /// Uploads the files into the job; gives the number of files added after the extension filter.
        /// </summary>
        Task<int> TriggerAddFilesToJobItemAsync(Guid jobKey, LantavoJobTypes jobType, IEnumerable<ILantavoFileInfoBasic> fileInfos, LantavoJobPage neighborJobPage = null,
                                                bool? ignoreFileExtensionCheckOption = null);

        /// <summary>
        /// Removes files from the job.
        /// </summary>
        bool DeleteJobFilesFromJobItem(Guid jobKey, IEnumerable<LantavoJobFile> jobFiles);

        /// <summary>
        /// Waits until no file download of a job is pending.
        /// </summary>
        Task AwaitPendingFileDownloadsAsync();

        /// <summary>
        /// Asks the server for the extended details of the file.
        /// </summary>
        void RequestExtendedFileDetails(LantavoJobFile jobFile);

        /// <summary>
        /// Asks the server for the extended details of the page.
        /// </summary>
        void RequestExtendedFileDetails(LantavoJobPage jobPage);

        /// <summary>
        /// Creates file infos of the paths.
        /// </summary>
        List<ILantavoFileInfo> CreateFileInfosFromFilePaths(IEnumerable<string> filePaths);

        /// <summary>
        /// Forgets the accounting setting of the jobs.
        /// </summary>
        void ResetAccountingSetting();

        /// <summary>
        /// Saves the job as the template.
        /// </summary>
        bool UpdateTemplate(Guid templateId, LantavoJobItem templateJob);

        /// <summary>
        /// Creates a template from the job.
        /// </summary>
        Guid CreateTemplateFromJob(Guid jobKey, string displayName, LantavoJobPage referencePage, string userSid, bool isPrivate);

        /// <summary>
        /// Creates a template from the working template of the job.
        /// </summary>
        Guid CreateTemplateFromWorkingTemplate(Guid jobKey, string displayName, string userSid, bool isPrivate);

        /// <summary>
        /// Deletes the template.
        /// </summary>
        void DeleteTemplate(Guid templateId);

        /// <summary>
        /// Renames the template.
        /// </summary>
        void RenameTemplate(Guid templateId, string newName);

        /// <summary>
        /// Makes the template private or public.
        /// </summary>
        void SetTemplatePrivacy(Guid templateId, bool isPrivate);

        /// <summary>
        /// Applies the template to the job.
        /// </summary>
        void ApplyTemplate(Guid jobKey, Guid templateId, bool modifyExistingPages, bool createWorkingTemplate);

        /// <summary>
        /// Applies the template to pages of the job.
        /// </summary>
        void ApplyTemplate(Guid jobKey, Guid templateId, IEnumerable<LantavoJobPage> pagesToModify, bool createWorkingTemplate);
    }
}
