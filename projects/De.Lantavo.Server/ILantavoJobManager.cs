/*
 * Declares the server's job manager. It has readiness flags with matching events for the pending,
 * stored and history queues, plus collections of pending, finished and stored jobs. It builds job
 * items, files and pages. Further members check page, area, panel and object structure, look up
 * jobs and file details, store submitted or closed jobs, and update progress, status, scan data
 * and cost tracking. Pending jobs can be reordered, released or modified. Printers and scans each
 * have a pair of methods to get the next job and to reset it.
 */
using De.DorraRo;
using De.DorraRo.Model;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace De.Lantavo.Server
{
    public interface ILantavoJobManager
    {
        /// <summary>
        /// Separate from the three per-queue flags below; each queue reports readiness through its
        /// own Is...Initialized flag and a matching Initialized event.
        /// </summary>
        bool Initialized
        {
            get;
        }

        LantavoPendingJobsQueueStatus PendingJobsQueueStatus
        {
            get;
            set;
        }

        ICollection<LantavoJobItemSubset> ClonedPendingJobs
        {
            get;
        }

        ICollection<LantavoJobItemSubset> ClonedAllFinishedJobs
        {
            get;
        }

        ICollection<LantavoJobItemSubset> ClonedStoredJobs
        {
            get;
        }

        bool IsPendingQueueInitialized
        {
            get;
        }

        bool IsStoredQueueInitialized
        {
            get;
        }

        bool IsHistoryQueueInitialized
        {
            get;
        }

        void Initialize();

        /// <summary>
        /// Carries the NotifyCollectionChangedEventArgs of System.Collections.Specialized, so
        /// handlers learn the action and the affected items, unlike the plain EventArgs events that
        /// follow.
        /// </summary>
        event EventHandler<NotifyCollectionChangedEventArgs> PendingJobsCollectionChanged;

        event EventHandler<EventArgs> PendingJobsQueueStatusChanged;
        event EventHandler<EventArgs> PendingJobsChanged;
        event EventHandler<EventArgs> PendingJobsWaitingReasonsChanged;
        event EventHandler<LantavoJobItemSubsetsEventArgs> JobItemsDeleted;
        /// <summary>
        /// Has its own argument type, separate from JobItemsDeleted, which carries job item
        /// subsets.
        /// </summary>
        event EventHandler<LantavoQueryJobItemsDeleteEventArgs> QueryJobItemsDelete;

        event EventHandler<EventArgs> PendingQueueInitialized;
        event EventHandler<EventArgs> HistoryQueueInitialized;
        event EventHandler<EventArgs> StoredQueueInitialized;

        void ConstructNewJobItem(Guid customId, LantavoTemplateRequestOption templateOptions);

        void ConstructNewJobItemFromExisting(Guid customId, long jobItemId, bool onlyNotPrintedItems, bool getWorkingTemplate, string securityToken, bool getLastJobTemplate);

        LantavoJobFile ConstructNewJobFile(LantavoFileDetail fileDetail, string filePath, Guid templateId);

        LantavoJobPage ConstructNewJobPage(LantavoPageDetail pageDetail, Guid templateId);

        /// <summary>
        /// IsValidStructure gives only a yes or no for a page, while the StructureInvalidities
        /// overloads return the problems as strings for a page, an area, a panel or an object.
        /// </summary>
        bool IsValidStructure(LantavoJobPage jobPage);

        ICollection<string> StructureInvalidities(LantavoJobPage jobPage);

        ICollection<string> StructureInvalidities(LantavoJobArea jobArea);

        ICollection<string> StructureInvalidities(LantavoJobPanel jobPanel);

        ICollection<string> StructureInvalidities(LantavoJobObject jobObject);

        LantavoJobItemSubset GetJobItemSubset(long id);

        LantavoJobItem GetJobItem(long jobId);

        void OpenJobItem(Guid clientId, Guid customId, long jobItemId, bool getWorkingTemplate, string securityToken);

        IEnumerable<LantavoJobItemSubset> RetrieveAllFinishedJobs();

        LantavoFileDetail RetrieveFileDetailByFingerprint(string fileFingerprint);

        /// <summary>
        /// Returns a string-to-string map for the given fingerprints; ignoreUnavailable is passed
        /// in with them.
        /// </summary>
        Dictionary<string, string> GetFilePoolFilePathsByFingerprints(IEnumerable<string> fileFingerprints, bool ignoreUnavailable);

        void StoreFileDetail(LantavoFileDetail fileDetail);

        /// <summary>
        /// Submitting needs a submission mode and authentication info, whereas storing a closed
        /// item takes only the item.
        /// </summary>
        void StoreSubmittedJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, LantavoSessionAuthenticationInfo authentication);

        void StoreClosedJobItem(LantavoJobItem jobItem);

        /// <summary>
        /// Takes the client type alongside the job item id.
        /// </summary>
        void UndoOpenJobItem(long jobItemId, LantavoClientTypes clientType);

        void UpdateJobObjectProgress(long jobObjectId, double progress);

        /// <summary>
        /// Three overloads set a job object's status and an optional finish time: as separate
        /// arguments, as one tuple, or as a batch of tuples each keyed by job object id.
        /// </summary>
        void UpdateJobObjectStatus(long jobObjectId, LantavoProcessingStatuses status, DateTime? finishedAt);

        void UpdateJobObjectStatus(long jobObjectId, Tuple<LantavoProcessingStatuses, DateTime?> statusTuple);

        void UpdateJobObjectStatus(IEnumerable<Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>> statusChanges);

        void UpdateScanStatus(long jobFileId, LantavoProcessingStatuses status);

        void UpdateScanFileSize(long jobFileId, long fileSize);

        void UpdateJobObjectCostTrackingData(long jobObjectId, LantavoCostTrackingData costTrackingData);

        void ReleasePendingJobsWithSecurityToken(string securityToken, IEnumerable<long> jobItemIds);

        void ReleaseJobHoldWithWastage(IEnumerable<long> jobItemIds);

        ICollection<LantavoJobItemSubset> RetrievePendingJobs();

        /// <summary>
        /// Applies one int value to every listed job item; moveRelative is the flag that tells how
        /// that value is to be read.
        /// </summary>
        void MovePendingJobs(IEnumerable<long> jobItemIds, int value, bool moveRelative);

        /// <summary>
        /// Reset and get come in pairs: the printer pair is keyed by printer id, and the scan pair
        /// takes no key.
        /// </summary>
        void ResetNextJobItemForPrinter(long printerId);

        LantavoJobItem GetNextJobItemForPrinter(long printerId);

        void ResetNextJobItemForScan();

        LantavoJobItem RetrieveNextJobItemForScan();

        void ModifyJobStatus(IEnumerable<long> jobItemIds, LantavoJobItemModification modification, LantavoSessionAuthenticationInfo authentication);

        IEnumerable<LantavoJobItemSubset> RetrieveStoredJobs();

        /// <summary>
        /// Takes a printer object from De.Lantavo.Printer rather than an id, unlike the other
        /// printer methods here.
        /// </summary>
        bool AreAnyActiveJobsForPrinterAvailable(De.Lantavo.Printer.LantavoInstalledPrinter printer);

        LantavoJobQueueStatus GetJobQueueStatus(LantavoJobQueue queue);
    }
}
