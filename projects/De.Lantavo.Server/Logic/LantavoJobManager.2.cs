/*
 * Builds new job items, files and pages from stored jobs or from templates, checks the structure
 * of job pages, opens stored jobs for a client, looks up pool files by fingerprint and stores jobs
 * that clients submit. Every public method first checks that the manager is neither disposed nor
 * uninitialized, and database reads and writes are serialized under the _syncDatabaseAccess lock.
 * Constructing a job from an existing one and opening a job run on a Task and report to the client
 * through _callbackManager.Execute and ServiceCallbackHandleJobItemResult, with a
 * LantavoJobItemResult code. The shared _openingClientIdByJobId map records which client opens a
 * job; DoOpenJobItem sets the entry and DoStoreSubmittedJobItem removes it. A submitted job is
 * stored twice through StoreJobItemViaCache: first with opened statuses, then after consolidation
 * with statuses chosen by submission mode.
 */
#region using

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core;
using System.Data.Sql;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml.Serialization;

using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.Model;

using LantavoNewTools = De.DorraRo.LantavoNewToolsPortable;
using LantavoDb = De.Lantavo.Persistence.LantavoJobStorage;

#endregion

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// Manages jobs in the local server.
    /// </summary>
    public sealed partial class LantavoJobManager:
        ILantavoJobManager,
        IDisposable
    {
        #region Methods

        #region ILantavoJobManager Members

        /// <summary>
        /// Requires a current session, read here before the task starts so the task routes its
        /// callback to that session's client ID. The outcome is not returned to the caller; it
        /// reaches the client only through ServiceCallbackHandleJobItemResult.
        /// </summary>
        [LantavoTraceEntryExit]
        public void ConstructNewJobItemFromExisting(Guid customId, long jobItemId, bool onlyNotPrintedItems, bool getWorkingTemplate, string securityToken, bool getLastJobTemplate)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (!Initialized) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName)); }

            var sessionInfo = _sessionManager.GetCurrentSessionInfo();
            if (sessionInfo == null) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.ClassMemberNull, GetType().FullName)); }

            Task.Run(() => DoConstructNewJobItemFromExisting(customId, jobItemId, onlyNotPrintedItems, getWorkingTemplate, securityToken, getLastJobTemplate, sessionInfo)).WaitNot(nameof(LantavoJobManager) + "." + nameof(ConstructNewJobItemFromExisting));
        }

        /// <summary>
        /// Do not call from the UI thread.
        /// </summary>
        private void DoConstructNewJobItemFromExisting(
            Guid customId, long jobItemId, bool onlyNotPrintedItems, bool getWorkingTemplate, string newSecurityToken, bool getLastJobTemplate, LantavoSessionInfo sessionInfo)
        {
            // A null result means no stored job has this ID, which is reported as ErrorJobDeleted
            // with an empty template ID and no job.
            var jobItem = CreateJobItemStructureFromExisting(jobItemId, onlyNotPrintedItems);
            if (jobItem == null)
            {
                _callbackManager.Execute(sessionInfo.ClientId, service =>
                {
                    service.ServiceCallbackHandleJobItemResult(LantavoJobItemResult.ErrorJobDeleted, customId, null, Guid.Empty, null);
                });
                return;
            }
            // The token is compared only in Token mode; in any other mode newSecurityToken is
            // ignored. The comparison is plain string equality, so a null token matches only a
            // null stored token.
            if (jobItem.SecurePrintingMode == LantavoSecurePrintingMode.Token && jobItem.SecurePrintingToken != newSecurityToken)
            {
                _callbackManager.Execute(sessionInfo.ClientId, service =>
                {
                    service.ServiceCallbackHandleJobItemResult(LantavoJobItemResult.ErrorTokenMismatch, customId, null, Guid.Empty, null);
                });
                return;
            }

            // Only these job types get a template lookup and a callback; for any other job type
            // the method returns without calling the client.
            if (jobItem.JobType.HasAny(LantavoJobTypes.OnTheFly | LantavoJobTypes.Master | LantavoJobTypes.Scan | LantavoJobTypes.Copy))
            {
                LantavoJobTemplate template = null;
                if (getLastJobTemplate)
                {
                    // An ArgumentException from the last-template lookup is treated like having no
                    // last template, so the default template for the job type is used instead.
                    try
                    {
                        template = _templateManager.GetLastJobTemplate(sessionInfo.ClientId, jobItem.JobType);
                    }
                    catch (ArgumentException)
                    {
                        template = null;
                    }
                }
                if (template == null)
                {
                    template = _templateManager.GetDefaultTemplate(jobItem.JobType);
                }

                if (template != null)
                {
                    LantavoJobItem templateJob = null;
                    // With getWorkingTemplate the template is replaced by a working template built
                    // from its ID, and that template's job item is sent as the last callback
                    // argument; otherwise null is sent. The callback reports the ID of whichever
                    // template is current at that point.
                    if (getWorkingTemplate)
                    {
                        template = _templateManager.ConstructWorkingTemplate(template.Id);
                        templateJob = template.JobItem;
                    }

                    _callbackManager.Execute(sessionInfo.ClientId, service =>
                    {
                        service.ServiceCallbackHandleJobItemResult(LantavoJobItemResult.Success, customId, jobItem, template.Id, templateJob);
                    });
                    return;
                }
                // Reached only when neither a last nor a default template exists; the client gets
                // ErrorTemplateMissing and the job type is traced.
                _callbackManager.Execute(sessionInfo.ClientId, service =>
                {
                    service.ServiceCallbackHandleJobItemResult(LantavoJobItemResult.ErrorTemplateMissing, customId, null, Guid.Empty, null);
                });
                LantavoTracer.TraceError("No template available for the given job type '{1}' (customID '{0}').", customId, jobItem.JobType);
            }
        }

        /// <summary>
        /// Returns null when no template has templateId. Otherwise the first job file of the
        /// template's job item serves as the model for the new file, so a template with no job
        /// files makes First() throw InvalidOperationException.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoJobFile ConstructNewJobFile([NotNull] LantavoFileDetail fileDetail, [NotNull] string filePath, Guid templateId)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (!Initialized) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName)); }
            if (filePath == null) { throw new ArgumentNullException("filePath"); }

            var template = _templateManager.GetTemplate(templateId);
            if (template != null)
            {
                return LantavoJobItemHelperStatic.CreateJobFileStructure(fileDetail, filePath, template.JobItem.JobFiles.First());
            }
            return null;
        }

        /// <summary>
        /// Works like ConstructNewJobFile, but uses the first page from the template's
        /// AllJobPages() as the model; a template with no pages makes First() throw.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoJobPage ConstructNewJobPage([NotNull] LantavoPageDetail pageDetail, Guid templateId)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (!Initialized) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName)); }
            if (pageDetail == null) { throw new ArgumentNullException("pageDetail"); }

            var template = _templateManager.GetTemplate(templateId);
            if (template != null)
            {
                return LantavoJobItemHelperStatic.CreateJobPageStructure(pageDetail, template.JobItem.AllJobPages().First());
            }
            return null;
        }

        /// <summary>
        /// Reads the stored job under the database lock and returns null when it does not exist.
        /// Otherwise it returns a new structure copied from it, with statuses reset and the
        /// workflow flag cleared.
        /// </summary>
        private static LantavoJobItem CreateJobItemStructureFromExisting(long jobItemId, bool onlyNotPrintedItems)
        {
            LantavoJobItem newJob = null;

            LantavoJobItem oldJob = null;
            lock (_syncDatabaseAccess)
            {
                try
                {
                    // it is possible that the limit to concurrent connections is reached
                    // so access must be serialized
                    oldJob = LantavoDb.RetrieveJobItemById(jobItemId);
                }
                catch (InvalidOperationException ex)
                {
                    // Storage failures reach the caller as LantavoStorageException, whichever of the
                    // two was thrown.
                    throw new LantavoStorageException(ex);
                }
                catch (LantavoStorageFailedOpenException ex)
                {
                    throw new LantavoStorageException(ex);
                }
            }

            // The copy's statuses are reset with two SetStatuses calls when onlyNotPrintedItems is
            // set, and with one call otherwise, as shown below.
            if (oldJob != null)
            {
                newJob = LantavoJobItemHelperStatic.CreateJobItemStructureFromExisting(oldJob, onlyNotPrintedItems);

                // only not printed jobs shall be recreated, so reset the flag for the correct status
                if (onlyNotPrintedItems)
                {
                    // The first call passes None with a predicate for statuses lacking
                    // AlreadyPrinted; the second passes AllNotCompleted with a predicate for
                    // statuses that have AlreadyPrinted. Together they cover every status value.
                    newJob.SetStatuses(LantavoProcessingStatuses.None, status => status.HasNo(LantavoProcessingStatuses.AlreadyPrinted));
                    newJob.SetStatuses(LantavoProcessingStatuses.AllNotCompleted, status => status.HasAll(LantavoProcessingStatuses.AlreadyPrinted));
                }
                else
                {
                    // Without onlyNotPrintedItems, only statuses that lack
                    // AllTargetingInformationAvailable are passed with None.
                    newJob.SetStatuses(LantavoProcessingStatuses.None, status => status.HasNo(LantavoProcessingStatuses.AllTargetingInformationAvailable));
                }
                // The creator type is copied from the old job. The WorkflowItem flag is cleared,
                // so the copy is not a workflow item until a Workflow submission sets it again in
                // DoStoreSubmittedJobItem.
                newJob.JobCreatorType = oldJob.JobCreatorType;
                newJob.JobType &= ~LantavoJobTypes.WorkflowItem;
            }

            return newJob;
        }

        /// <summary>
        /// True only when the recursive check finds nothing; a null page is invalid because it
        /// yields the message "JobPage is null.".
        /// </summary>
        [LantavoTraceEntryExit]
        public bool IsValidStructure(LantavoJobPage jobPage)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (!Initialized) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName)); }

            return !StructureInvalidities(jobPage).Any();
        }

        /// <summary>
        /// Walks page, then areas, panels and objects, and collects one message for each fault
        /// found. A null collection at any level stops the descent there, and an empty list means
        /// the page is valid.
        /// </summary>
        [LantavoTraceEntryExit]
        public ICollection<string> StructureInvalidities(LantavoJobPage jobPage)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (!Initialized) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName)); }

            var invalidities = new List<string>();
            if (jobPage == null)
            {
                invalidities.Add("JobPage is null.");
            }
            else if (jobPage.JobAreas == null)
            {
                invalidities.Add("JobPage.JobAreas is null.");
            }
            else
            {
                foreach (var jobArea in jobPage.JobAreas)
                {
                    invalidities.AddRange(StructureInvalidities(jobArea));
                }
            }
            return invalidities;
        }

        [LantavoTraceEntryExit]
        public ICollection<string> StructureInvalidities(LantavoJobArea jobArea)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (!Initialized) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName)); }

            var invalidities = new List<string>();
            if (jobArea == null)
            {
                invalidities.Add("JobArea is null.");
            }
            else if (jobArea.JobPanels == null)
            {
                invalidities.Add("JobArea.JobPanels is null.");
            }
            else
            {
                foreach (var jobPanel in jobArea.JobPanels)
                {
                    invalidities.AddRange(StructureInvalidities(jobPanel));
                }
            }
            return invalidities;
        }

        [LantavoTraceEntryExit]
        public ICollection<string> StructureInvalidities(LantavoJobPanel jobPanel)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (!Initialized) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName)); }

            var invalidities = new List<string>();
            if (jobPanel == null)
            {
                invalidities.Add("JobPanel is null.");
            }
            else if (jobPanel.JobObjects == null)
            {
                invalidities.Add("JobPanel.JobObjects is null.");
            }
            else
            {
                // The copy count must equal the number of job objects; for example, Copies 3 with
                // 2 objects adds this message, and the 2 objects are still checked after it.
                if (jobPanel.JobObjects.Count != jobPanel.Copies)
                {
                    invalidities.Add("JobPanel.JobObjects.Count is different from number of copies.");
                }
                foreach (var jobObject in jobPanel.JobObjects)
                {
                    invalidities.AddRange(StructureInvalidities(jobObject));
                }
            }
            return invalidities;
        }

        /// <summary>
        /// At object level only a null entry counts as invalid; the object's contents are not
        /// inspected.
        /// </summary>
        public ICollection<string> StructureInvalidities(LantavoJobObject jobObject)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (!Initialized) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName)); }

            var invalidities = new List<string>();
            if (jobObject == null)
            {
                invalidities.Add("JobObject is null.");
            }
            return invalidities;
        }

        /// <summary>
        /// With no authenticated user, an existing owner is kept, an empty owner becomes "-", and
        /// the accounting SID becomes "-1". With a user, the owner and SID are taken from that
        /// user. AccountingSetting must be non-null.
        /// </summary>
        private static void SetCurrentUserToJobItem(LantavoJobItem jobItem, LantavoSessionAuthenticationInfo authentication)
        {
            // retrieve assumed user
            LantavoUser user = null;
            if (authentication != null)
            {
                user = authentication.User;
            }
            if (user == null)
            {
                if (string.IsNullOrEmpty(jobItem.JobOwner))
                {
                    jobItem.JobOwner = "-";
                }
                jobItem.AccountingSetting.UserSid = "-1";
            }
            else
            {
                jobItem.JobOwner = user.DisplayName;
                jobItem.AccountingSetting.UserSid = user.Sid;
            }
            // A user whose DisplayName is null would leave a null owner, so the owner ends up as
            // an empty string rather than null.
            if (jobItem.JobOwner == null)
            {
                jobItem.JobOwner = string.Empty;
            }
        }

        /// <summary>
        /// Reads the job under the database lock and returns null when it is missing. Otherwise the
        /// subset is built by CreateJobItemSubsetAndAdjustWaitingReasons outside the lock.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoJobItemSubset GetJobItemSubset(long id)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (!Initialized) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName)); }

            LantavoJobItemSubset subset;
            LantavoJobItem jobItem;
            lock (_syncDatabaseAccess)
            {
                jobItem = LantavoDb.RetrieveJobItemById(id);
            }
            if (jobItem == null)
            {
                subset = null;
            }
            else
            {
                subset = CreateJobItemSubsetAndAdjustWaitingReasons(jobItem);
            }
            return subset;
        }

        /// <summary>
        /// Returns whatever storage returns for the ID. Unlike CreateJobItemStructureFromExisting,
        /// storage exceptions are not wrapped in LantavoStorageException here.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoJobItem GetJobItem(long jobId)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (!Initialized) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName)); }

            lock (_syncDatabaseAccess)
            {
                return LantavoDb.RetrieveJobItemById(jobId);
            }
        }

        /// <summary>
        /// The client ID is passed in explicitly rather than read from the current session. The
        /// open runs on a Task, and the result reaches that client through the callback.
        /// </summary>
        [LantavoTraceEntryExit]
        public void OpenJobItem(Guid clientId, Guid customId, long jobItemId, bool getWorkingTemplate, string securityToken)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (!Initialized) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName)); }

            Task.Run(() => DoOpenJobItem(clientId, customId, jobItemId, getWorkingTemplate, securityToken)).WaitNot(nameof(LantavoJobManager) + "." + nameof(OpenJobItem));
        }

        private void DoOpenJobItem(Guid clientId, Guid customId, long jobItemId, bool getWorkingTemplate, string securityToken)
        {
            LantavoJobItemResult result;
            LantavoJobItem jobItem;

            // The opening client is recorded before the update is attempted, so the entry is
            // already present while the stored job is changed.
            _openingClientIdByJobId[jobItemId] = clientId;
            bool isSucceeded;
            // OpenJobItemUpdater decides isSucceeded. A null jobItem afterwards means the job no
            // longer exists in storage, which takes priority over the other checks below.
            UpdateStoredJobItem(jobItemId, OpenJobItemUpdater, out isSucceeded, out jobItem, true, false);
            if (jobItem == null)
            {
                result = LantavoJobItemResult.ErrorJobDeleted;
            }
            else if (isSucceeded)
            {
                result = LantavoJobItemResult.Success;

                // check credentials
                if (jobItem.SecurePrintingMode == LantavoSecurePrintingMode.Token && jobItem.SecurePrintingToken != securityToken)
                {
                    // fail
                    result = LantavoJobItemResult.ErrorTokenMismatch;
                    // The job has already been marked opened by the updater, so on a token
                    // mismatch it is handed to StoreClosedJobItem and the client gets no job.
                    StoreClosedJobItem(jobItem);
                    jobItem = null;
                }
            }
            else
            {
                // The updater refused the job's current statuses; the job is handed to
                // StoreClosedJobItem, and the client gets ErrorCannotBeOpened and no job.
                result = LantavoJobItemResult.ErrorCannotBeOpened;
                StoreClosedJobItem(jobItem);
                jobItem = null;
            }

            // retrieve template
            LantavoJobTemplate template;
            if (jobItem == null)
            {
                // On every failure path a template with a null job item is created, so the
                // callback below still runs and carries the error result.
                template = new LantavoJobTemplate(null);
            }
            else
            {
                // Opening only looks up the default template for the job type; unlike constructing
                // from an existing job, the client's last template is not tried.
                template = _templateManager.GetDefaultTemplate(jobItem.JobType);
                if (template != null)
                {
                    if (getWorkingTemplate)
                    {
                        template = _templateManager.ConstructWorkingTemplate(template.Id);
                    }
                }
            }

            // return info
            if (template != null)
            {
                // Only with getWorkingTemplate is the template's job item sent; on a failure path
                // that is the job item of the placeholder template built above.
                if (getWorkingTemplate)
                {
                    _callbackManager.Execute(clientId, service =>
                    {
                        service.ServiceCallbackHandleJobItemResult(result, customId, jobItem, template.Id, template.JobItem);
                    });
                }
                else
                {
                    _callbackManager.Execute(clientId, service =>
                    {
                        service.ServiceCallbackHandleJobItemResult(result, customId, jobItem, template.Id, null);
                    });
                }
            }
            else
            {
                // No callback is sent in this case, so the client receives no result for this open
                // request.
                LantavoTracer.TraceError("No template available for the given job type");
            }
        }

        /// <summary>
        /// Accepts the job only when its statuses pass HasOnly against the listed set of flags. On
        /// acceptance it switches them with SetStatusesOpenedFromForOpen; on refusal it changes
        /// nothing and returns false.
        /// </summary>
        private bool OpenJobItemUpdater(LantavoJobItem jobItem)
        {
            if (jobItem.GetStatuses().HasOnly(LantavoProcessingStatuses.DoNotPrint | LantavoProcessingStatuses.NeedsAttention | LantavoProcessingStatuses.Paused | LantavoProcessingStatuses.AlreadyOpened | LantavoProcessingStatuses.Completed | LantavoProcessingStatuses.TargetingInformationNotModifiable))
            {
                jobItem.SetStatusesOpenedFromForOpen();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the subsets under the history-queue lock and reverses the copy, so the caller
        /// gets the entries in the opposite order to the queue and enumerates them without holding
        /// the lock.
        /// </summary>
        [LantavoTraceEntryExit]
        public IEnumerable<LantavoJobItemSubset> RetrieveAllFinishedJobs()
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (!Initialized) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName)); }

            lock (_syncJobHistoryQueue)
            {
                var list = _jobHistoryQueue.Select(x => x.JobItemSubset).ToList();
                list.Reverse();
                return list;
            }
        }

        /// <summary>
        /// An offline server answers from GetLastStoredFileDetailByHashCode instead of the
        /// database; both paths run under the database lock.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoFileDetail RetrieveFileDetailByFingerprint(string fileFingerprint)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (!Initialized) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName)); }

            lock (_syncDatabaseAccess)
            {
                if (_serverType.IsOffline())
                {
                    return GetLastStoredFileDetailByHashCode(fileFingerprint);
                }
                return LantavoDb.RetrieveFileDetailByHashCode(fileFingerprint);
            }
        }

        /// <summary>
        /// Maps each found fingerprint to its pool file name. ToDictionary throws if two returned
        /// file details share a HashCode. The fingerprints are enumerated again below when missing
        /// ones are kept.
        /// </summary>
        [LantavoTraceEntryExit]
        public Dictionary<string, string> GetFilePoolFilePathsByFingerprints(IEnumerable<string> fileFingerprints, bool ignoreUnavailable)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (!Initialized) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName)); }
            if (fileFingerprints == null) { throw new ArgumentNullException(nameof(fileFingerprints)); }

            Dictionary<string, string> filePaths;
            lock (_syncDatabaseAccess)
            {
                var fileDetails = LantavoDb.RetrieveFileDetailsByHashCodes(fileFingerprints);
                filePaths = fileDetails.ToDictionary(fd => fd.HashCode, fd => fd.FilePoolFileName);
            }
            // Unless ignoreUnavailable is set, each requested fingerprint that was not found is
            // added with a null path; Distinct stops a duplicate request from causing a duplicate
            // key. For example, a request for a, b, a, where only a is stored, yields a with its
            // path and b with null.
            if (!ignoreUnavailable)
            {
                var mapping = fileFingerprints.Where(h => !filePaths.ContainsKey(h)).Distinct().ToDictionary(h => h, h => (string)null);
                filePaths = filePaths.Concat(mapping).ToDictionary(kv => kv.Key, kv => kv.Value);
            }
            return filePaths;
        }

        /// <summary>
        /// An offline server keeps the detail through SetLastStoredFileDetail, which the
        /// fingerprint lookup reads back when offline. Otherwise the detail is written to the
        /// database. InvalidOperationException and UpdateException are both rethrown as
        /// LantavoStorageException.
        /// </summary>
        [LantavoTraceEntryExit]
        public void StoreFileDetail(LantavoFileDetail fileDetail)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (!Initialized) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName)); }
            if (fileDetail == null) { throw new ArgumentNullException("fileDetail"); }

            lock (_syncDatabaseAccess)
            {
                try
                {
                    if (_serverType.IsOffline())
                    {
                        SetLastStoredFileDetail(fileDetail);
                    }
                    else
                    {
                        LantavoDb.StoreFileDetail(fileDetail);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    throw new LantavoStorageException(ex);
                }
                catch (UpdateException ex)
                {
                    throw new LantavoStorageException(ex);
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the caller's thread, unlike opening and constructing. Workflow
        /// submissions are refused while secure file shredding is enabled in the history queue
        /// setting.
        /// </summary>
        [LantavoTraceEntryExit]
        public void StoreSubmittedJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, LantavoSessionAuthenticationInfo authentication)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (!Initialized) { throw new InvalidOperationException(LantavoNewTools.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName)); }
            if (jobItem == null) { throw new ArgumentNullException("jobItem"); }
            if (authentication == null) { throw new ArgumentNullException("authentication"); }

            if (submissionMode == LantavoSubmissionMode.Workflow && _serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding)
            {
                throw new InvalidOperationException("Submission mode 'Store' not allowed while secure file shredding is active");
            }

            DoStoreSubmittedJobItem(jobItem, submissionMode, authentication);
        }

        private void DoStoreSubmittedJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, LantavoSessionAuthenticationInfo authentication)
        {
            // Waiting reasons from the client are cleared on every object before the job is
            // stored.
            foreach (var jobObject in jobItem.AllJobObjects())
            {
                jobObject.WaitingReason = LantavoWaitingReasons.None;
            }

            // Jobs created by FileSink, MobileApp or IOS clients keep their owner and accounting
            // SID; every other creator gets the authenticated user.
            if (!jobItem.JobCreatorType.HasAny(LantavoClientTypes.FileSink | LantavoClientTypes.MobileApp | LantavoClientTypes.IOS))
            {
                SetCurrentUserToJobItem(jobItem, authentication);
            }

            // While the job-ticket debug directory exists, the job is only written as debug info;
            // it is not targeted or stored, but its opening-client entry is still removed at the
            // end.
            var debugDirectory = _serverSetting.JobTicketDebugDirectory;
            if (Directory.Exists(debugDirectory))
            {
                SaveJobTicketDebugInfo(jobItem);
            }
            else
            {
                // The ID is captured so the trace can show it when storing changes it.
                var idBeforeStoring = jobItem.Id;

                foreach (var jobArea in jobItem.AllJobAreas())
                {
                    // The used target is fixed to the requested target, and media and print mode
                    // identifiers are resolved against that target's media info.
                    jobArea.UsedTargetId = jobArea.TargetId;
                    var mediaInfo = _mediaManager.GetMediaInfoSubsetsByTargetId(jobArea.UsedTargetId);
                    _clusterJobTargeting.ResolveMediaAndPrintModeIdentifier(jobArea, mediaInfo);
                }

                jobItem.LastSubmittedAt = DateTime.Now;
                if (submissionMode == LantavoSubmissionMode.Workflow)
                {
                    jobItem.JobType |= LantavoJobTypes.WorkflowItem;
                }

                // The first store persists the job with opened statuses, and this can change
                // jobItem.Id. Consolidation below then works on the stored job.
                jobItem.SetStatusesOpenedFromWaiting();

                StoreJobItemViaCache(jobItem, false);
                LantavoTracer.TraceInfo("1st StoreJobItemViaCache done. ID={0}" + (jobItem.Id == idBeforeStoring ? "" : " (Id before storing: {1})"), jobItem.Id, idBeforeStoring);

                // Panels are consolidated with the target provider, or with null when no providers
                // are set, and objects are consolidated after the panels.
                jobItem.ConsolidateJobPanels(LantavoDb.Providers?.TargetProvider);
                jobItem.ConsolidateJobObjects();

                // Pool (and the low-priority job ticket import) and Print (and a restart with
                // Default, a client's Immediately and PrintPreferActive) set the job waiting; Pool
                // also lowers its priority to background. Store and Workflow set it paused. Any
                // other mode leaves the opened statuses as set above.
                switch (submissionMode)
                {
                    case LantavoSubmissionMode.LowPriorityInputTray:
                    case LantavoSubmissionMode.Pool:
                        {
                            jobItem.JobPriority = LantavoPendingJobPriority.BackgroundProcess;
                            jobItem.SetStatusesWaitingFromOpened();
                            jobItem.SetStatusesDoNotPrintFromOpenedAndDoNotPrint();
                        }
                        break;
                    case LantavoSubmissionMode.Default:
                    case LantavoSubmissionMode.Immediately:
                    case LantavoSubmissionMode.PrintPreferActive:
                    case LantavoSubmissionMode.Print:
                        {
                            jobItem.SetStatusesWaitingFromOpened();
                            jobItem.SetStatusesDoNotPrintFromOpenedAndDoNotPrint();
                        }
                        break;
                    case LantavoSubmissionMode.Store:
                        {
                            jobItem.SetStatusesPausedFromOpened();
                            jobItem.SetStatusesDoNotPrintFromOpenedAndDoNotPrint();
                        }
                        break;
                    case LantavoSubmissionMode.Workflow:
                        {
                            jobItem.SetStatusesPausedFromOpened();
                            jobItem.SetStatusesDoNotPrintFromOpenedAndDoNotPrint();
                        }
                        break;
                }
                // The second store writes the consolidated structure and the statuses chosen for
                // the submission mode.
                StoreJobItemViaCache(jobItem, true);
                LantavoTracer.TraceInfo("2nd StoreJobItemViaCache done. ID={0}" + (jobItem.Id == idBeforeStoring ? "" : " (Id before storing: {1})"), jobItem.Id, idBeforeStoring);
            }

            // The entry is removed under the ID the job has after storing, which is the ID used as
            // the key if storing changed it.
            _openingClientIdByJobId.Remove(jobItem.Id);
        }

        #endregion

        #endregion
    }
}
