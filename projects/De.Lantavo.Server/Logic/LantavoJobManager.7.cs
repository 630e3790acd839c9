/*
 * Keeps the in-memory pending and stored job queues in step with the job database and with
 * authentication changes on native client sessions. Database writes go through the
 * UpdateStoredJobItem family or StoreJobItemViaCache while _syncDatabaseAccess is held, and the
 * written item is then mirrored into the pending queue by UpdatePendingJobItemSubset and, for
 * stored jobs, into the stored queue. Changes to file or object subsets in the pending queue run
 * under _syncPendingJobs and then drop the owning job if its statuses show it finished. The
 * pending order can be saved to an XML file and read back, and a timer task imports job tickets
 * left in subfolders and submits them as low-priority jobs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.Model;
using De.Lantavo.Persistence;

namespace De.Lantavo.Server.Logic
{
    public sealed partial class LantavoJobManager : ILantavoJobManager, IDisposable
    {
        #region functions

        /// <summary>
        /// Brings _registeredSessionInfos in line with the current native clients, so that each
        /// session carries the Authentications handler exactly once. New sessions are subscribed
        /// and sessions no longer reported are unsubscribed. The second query is materialized with
        /// ToList because its loop removes from the same list it filters, and enumerating that list
        /// while changing it would throw.
        /// </summary>
        void RegisterSessionInfos()
        {
            var interestingSessions = _sessionManager.GetClientsByType(LantavoClientTypes.Native);

            // The lock makes each check-then-add and check-then-remove atomic. Without it, two
            // concurrent calls could subscribe the same session twice.
            lock (_registeredSessionInfos)
            {
                // subscribe new sessions
                foreach (var newSession in interestingSessions.Where(x => !this._registeredSessionInfos.Contains(x)).ToList())
                {
                    this._registeredSessionInfos.Add(newSession);
                    // The handler is attached only when the session enters the list. A second +=
                    // on the same session would run the handler twice for every change.
                    newSession.Authentications.CollectionChanged += this.SessionInfo_Authentications_CollectionChanged;
                }

                // unsubscribe sessions gone
                foreach (var outdatedSession in this._registeredSessionInfos.Where(x => !interestingSessions.Contains(x)).ToList())
                {
                    this._registeredSessionInfos.Remove(outdatedSession);
                    // Detaching the handler stops later authentication changes on a session that
                    // is no longer reported from re-evaluating pending jobs.
                    outdatedSession.Authentications.CollectionChanged -= this.SessionInfo_Authentications_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Only Add actions trigger work, because a new authentication can satisfy jobs waiting for
        /// it. Removals, resets and moves are ignored.
        /// </summary>
        void SessionInfo_Authentications_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The handler runs inside the collection's change notification, so any exception is
            // traced and swallowed here. Letting it escape would throw into the code that modified
            // the Authentications collection.
            try
            {
                // All jobs with status PreviewWaitingUserAuthentication must get a change in their WaitingReason property
                if (e.Action == NotifyCollectionChangedAction.Add)
                    this.AdjustWaitingForUserAuthenticationForAllPendingJobs();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Decides whether a pending job may be offered to the given printer. A printerId of -2
        /// skips every queue check and returns only the result of the scan test. For any other id,
        /// four conditions must all hold: the queue is not stopped; when the queue is limited, only
        /// StoredImmediateHighpriority jobs pass; the job has no waiting reasons; and the targeting
        /// test succeeds. Example: in a Limited queue, a normal-priority job fails the second term,
        /// and &amp;&amp; short-circuits before the area walk runs.
        /// </summary>
        bool IsJobForPrinter(LantavoJobItemSubset jobItemSubset, long printerId)
        {
            return printerId == -2 ?
                IsScanJob(jobItemSubset)
                :
                !this.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus._Stopped)
                    && (!this.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus._Limited) || jobItemSubset.JobPriority == LantavoPendingJobPriority.StoredImmediateHighpriority)
                    && jobItemSubset.GetWaitingReasons() == LantavoWaitingReasons.None
                    && ClusterJobTargeting_IsJobForPrinter(jobItemSubset, printerId)
            ;
        }

        /// <summary>
        /// Returns true when any file of the job has ScanStatus WaitPrint. A job with no files
        /// yields false.
        /// </summary>
        static bool IsScanJob(LantavoJobItemSubset jobItemSubset)
        {
            return jobItemSubset.JobFileSubsets.Any(x => x.ScanStatus == LantavoProcessingStatuses.WaitPrint);
        }

        /// <summary>
        /// Areas match only by exact equality of TargetId and printerId through the contains
        /// delegate. No other targeting rule is applied here.
        /// </summary>
        static bool ClusterJobTargeting_IsJobForPrinter(LantavoJobItemSubset jobItemSubset, long printerId)
        {
            // We assume that the job is device independent and may be displayed.
            // Further filtering will be performed (bestmatch).

            Func<long, long, bool> contains = (tid, pid) => tid == pid;
            // Walks down through file, page, area, panel and object, keeping only areas aimed at
            // printerId. It returns true once any object under them is WaitPrint with
            // WaitingReason None. Because SelectMany is lazy, Any stops at the first match instead
            // of enumerating the whole job.
            return jobItemSubset.JobFileSubsets.SelectMany(jf => jf.JobPageSubsets.SelectMany(jp => jp.JobAreaSubsets.Where(ja => contains(ja.TargetId, printerId)).SelectMany(ja => ja.JobPanelSubsets.SelectMany(jq => jq.JobObjectSubsets.Where(jo => jo.Status == LantavoProcessingStatuses.WaitPrint && jo.WaitingReason == LantavoWaitingReasons.None))))).Any();
        }

        /// <summary>
        /// Used when successful updates should also refresh the pending queue. informPending and
        /// adjustNext are passed straight through to the batch method.
        /// </summary>
        Tuple<IEnumerable<long>, IEnumerable<long>> UpdateStoredJobItemsWithUpdatePending(IEnumerable<long> jobItemIds, Func<LantavoJobItem, bool> updateFunction, bool informPending, bool adjustNext)
        {
            const bool updatePending = true;
            return UpdateStoredJobItems(jobItemIds, updateFunction, updatePending, informPending, adjustNext);
        }

        /// <summary>
        /// Database-only variant. The pending queue is never refreshed and no change notification
        /// is sent, whatever the update function returns.
        /// </summary>
        Tuple<IEnumerable<long>, IEnumerable<long>> UpdateStoredJobItemsWithoutUpdatePending(IEnumerable<long> jobItemIds, Func<LantavoJobItem, bool> updateFunction)
        {
            const bool updatePending = false;
            const bool informPending = false;
            const bool adjustNext = false;
            return UpdateStoredJobItems(jobItemIds, updateFunction, updatePending, informPending, adjustNext);
        }

        /// <summary>
        /// Applies updateFunction to each id in turn and returns the tuple (failed ids, not-found
        /// ids). An id counts as not found when storage returns no item, and as failed when the
        /// function returned false. Example: for ids 1, 2 and 3, where 2 is missing and the
        /// function returns false for 3, the result is ([3], [2]), and only id 1 can set
        /// pendingUpdated.
        /// </summary>
        Tuple<IEnumerable<long>, IEnumerable<long>> UpdateStoredJobItems(IEnumerable<long> jobItemIds, Func<LantavoJobItem, bool> updateFunction, bool updatePending, bool informPending, bool adjustNext)
        {
            var failedJobs = new List<long>();
            var notFoundJobs = new List<long>();
            var pendingUpdated = false;

            foreach (var jobId in jobItemIds)
            {
                bool updateResult;
                LantavoJobItem jobItem;
                // The function's result is passed to storage as the updateDatabase predicate and
                // also gates the pending refresh when updatePending is set. false suppresses
                // per-item notification, so at most one pending-change event is raised for the
                // whole batch.
                this.UpdateStoredJobItem(jobId, updateFunction, out updateResult, out jobItem, (ji, ok) => ok, ok => ok && updatePending, false, adjustNext);

                // The null check comes first, so a missing item is reported only as not found and
                // never also as failed, whatever updateResult holds.
                if (jobItem == null)
                    notFoundJobs.Add(jobId);
                else if (!updateResult)
                    failedJobs.Add(jobId);
                else if (updatePending)
                    pendingUpdated = true;
            }

            if (informPending && pendingUpdated)
                this.InformPendingJobsChange();

            // Missing ids are only traced as a warning. They are still returned in the second
            // tuple item.
            if (notFoundJobs.Any())
                LantavoTracer.TraceWarning("Jobs not found. IDs: {0}.", string.Join(", ", notFoundJobs));

            return new Tuple<IEnumerable<long>, IEnumerable<long>>(failedJobs, notFoundJobs);
        }

        /// <summary>
        /// Adapter for update actions that cannot fail, so every item found counts as successful.
        /// The returned tuple is discarded, which means not-found ids show up only in the trace
        /// warning.
        /// </summary>
        void UpdateStoredJobItems(IEnumerable<long> jobItemIds, Action<LantavoJobItem> updateAction, bool updatePending, bool informPending, bool adjustNext)
        {
            Func<LantavoJobItem, bool> updateFunction = ji => { updateAction(ji); return true; };
            this.UpdateStoredJobItems(jobItemIds, updateFunction, updatePending, informPending, adjustNext);
        }

        /// <summary>
        /// Single-item adapter for an action that always succeeds. The update result is dropped, so
        /// the caller learns that a job is missing only from jobItem being null.
        /// </summary>
        void UpdateStoredJobItem(long jobItemId, Action<LantavoJobItem> updateAction, out LantavoJobItem jobItem, bool informPending, bool adjustNext)
        {
            Func<LantavoJobItem, bool> updateFunction = ji => { updateAction(ji); return true; };
            bool updateResult;
            this.UpdateStoredJobItem(jobItemId, updateFunction, out updateResult, out jobItem, informPending, adjustNext);
        }

        /// <summary>
        /// In this form the boolean result gates both the database predicate and the pending
        /// refresh. If the function returns false, the pending queue is left unchanged.
        /// </summary>
        void UpdateStoredJobItem(long jobItemId, Func<LantavoJobItem, bool> updateFunction, out bool updateResult, out LantavoJobItem jobItem, bool informPending, bool adjustNext)
        {
            this.UpdateStoredJobItem(jobItemId, updateFunction, out updateResult, out jobItem, (ji, ok) => ok, ok => ok, informPending, adjustNext);
        }

        /// <summary>
        /// Core single-item update path. _syncDatabaseAccess is held across the storage update and
        /// the pending refresh, so concurrent updates reach the pending queue in the same order as
        /// the database. updatePending receives the function's result and decides whether the item
        /// is mirrored; the refresh is skipped when storage returns no item.
        /// </summary>
        void UpdateStoredJobItem<TResult>(long jobItemId, Func<LantavoJobItem, TResult> updateFunction, out TResult updateResult, out LantavoJobItem jobItem, Func<LantavoJobItem, TResult, bool> updateDatabase, Func<TResult, bool> updatePending, bool informPending, bool adjustNext)
        {
            lock (_syncDatabaseAccess)
            {
                LantavoJobStorage.UpdateJobItemById(jobItemId, updateFunction, updateDatabase, true, out jobItem, out updateResult);

                if (jobItem != null && updatePending(updateResult))
                {
                    this.UpdatePendingJobItemSubset(jobItem, informPending, adjustNext);
                }
            }
        }

        /// <summary>
        /// Entity Framework failures come out as LantavoStorageException, so callers have to
        /// handle only one type. The queues are updated only after a successful store, because an
        /// exception leaves before line 181.
        /// </summary>
        void StoreJobItemViaCache(LantavoJobItem jobItem, bool adjustNext)
        {
            // The lock covers the store and both queue refreshes, so a concurrent
            // UpdateStoredJobItem cannot slip in between writing the item and mirroring it.
            lock (_syncDatabaseAccess)
            {
                try
                {
                    LantavoJobStorage.StoreJobItemViaCache(jobItem);
                }
                catch (InvalidOperationException ex)
                {
                    throw new LantavoStorageException(ex);
                }
                catch (System.Data.Entity.Core.UpdateException ex)
                {
                    throw new LantavoStorageException(ex);
                }

                // Both refreshes are called regardless of job type. The pending refresh removes
                // scan and stored jobs from the pending queue, and the stored refresh returns
                // early for non-stored jobs, so each job ends up only in the queue that matches
                // its type.
                this.UpdatePendingJobItemSubset(jobItem, informPending: true, adjustNext: adjustNext);
                this.UpdateStoredJobItemSubset(jobItem, informStored: true);
            }
        }

        /// <summary>
        /// Updates the pending job item subset with the current job item.
        /// Adds the job item if not existing.
        /// Moves the job item to the end of the queue if not yet running.
        /// </summary>
        /// <param name="jobItem"></param>
        /// <param name="informPending"></param>
        /// <returns></returns>
        LantavoJobItemSubset UpdatePendingJobItemSubset(LantavoJobItem jobItem, bool informPending, bool adjustNext)
        {
            if (jobItem == null)
                return null;

            // Scan jobs and stored jobs must not get into our pending queue.
            if (jobItem.JobType.HasAny(LantavoJobTypes.Scan | LantavoJobTypes.Stored))
            {
                lock (_syncPendingJobs)
                {
                    // A scan or stored job found in the pending queue is taken out. A notification
                    // is raised only when something was actually removed.
                    var obsoleteJobItemSubset = this._pendingJobs.FirstOrDefault(x => x.Id == jobItem.Id);
                    if (obsoleteJobItemSubset != null)
                    {
                        this._pendingJobs.Remove(obsoleteJobItemSubset);

                        if (informPending) this.InformPendingJobsChange();
                    }
                }

                // Null is returned for these jobs whether or not anything was removed.
                return null;
            }

            // in offline mode we must not insert job into our internal queue
            // assuming we are nearly to be killed because of service shutdown
            if (LantavoNewToolsPortable.IsOffline(this._serverType))
            {
                // In offline mode nothing enters the queue. Every cached job except the stored ones
                // is dropped from the cache instead, and null is returned.
                LantavoJobStorage.RemoveJobItemsFromCache(this._storedQueue.Select(x => x.Id), allExceptSpecified: true);
                return null;
            }

            // Create the JobItemSubset from the database
            // key word adjustWaitingReasons:
            //  After the first insert the clients could print the job which must prevent them from printing the job
            //  before a reevaluation of presetting is performed.
            //  We assume a reevaluation in cache. If it fails the client will be rejected.
            var jobItemSubset = CreateJobItemSubsetAndAdjustWaitingReasons(jobItem);

            // The subset is built before taking _syncPendingJobs, so only the lookup, the
            // replacement and the cleanup run under the lock.
            lock (_syncPendingJobs)
            {
                // A negative index means no pending entry exists for this id, and the new subset
                // goes through Include instead of replacing an entry.
                int obsoleteJobItemSubsetIndex = _pendingJobs.IndexOf(this.GetPendingJobItemSubset(jobItem.Id));
                if (obsoleteJobItemSubsetIndex >= 0)
                {
                    if (adjustNext)
                        _pendingJobs[obsoleteJobItemSubsetIndex] = jobItemSubset;
                    else
                        _pendingJobs.Replace(obsoleteJobItemSubsetIndex, jobItemSubset);
                }
                else
                    _pendingJobs.Include(jobItemSubset, makeCurrent: true); // ensure that new jobs are inserted as soon as possible, the same job is shifted at the end of the priority

                // Runs after every insert or replace, so a job whose statuses are all finished
                // does not stay listed as pending.
                this.RemoveJobFromPendingQueueIfNotPending(jobItemSubset);
            }

            // This call runs outside the pending lock. It also runs when the cleanup just removed
            // the job.
            this.SaveJobForRecall(jobItemSubset);

            if (informPending)
                this.InformPendingJobsChange();

            return jobItemSubset;
        }

        /// <summary>
        /// Mirrors a stored job into _storedQueue. An entry with the same id is replaced at its
        /// current position, otherwise the subset is appended, so existing stored jobs keep their
        /// order. A null item or a non-stored job returns null and leaves the queue untouched.
        /// </summary>
        LantavoJobItemSubset UpdateStoredJobItemSubset(LantavoJobItem jobItem, bool informStored)
        {
            if (jobItem == null)
                return null;

            if (!jobItem.JobType.HasFlag(LantavoJobTypes.Stored))
                return null;

            // Create the JobItemSubset from the database
            var jobItemSubset = CreateJobItemSubsetAndAdjustWaitingReasons(jobItem);

            lock (_syncStoredQueue)
            {
                var obsoleteJobItemSubset = _storedQueue.FirstOrDefault(x => x.Id == jobItem.Id);
                if (obsoleteJobItemSubset == null)
                    _storedQueue.Add(jobItemSubset);
                else
                    _storedQueue[_storedQueue.IndexOf(obsoleteJobItemSubset)] = jobItemSubset;
            }

            if (informStored)
                this.InformStoredJobsChanged();

            return jobItemSubset;
        }

        /// <summary>
        /// Lookup and update happen under a single hold of _syncPendingJobs, so the subset cannot
        /// be removed in between. The inner overload takes the same lock again, which Monitor
        /// allows on the owning thread. When the id is not pending, the method returns null and
        /// sends no notification.
        /// </summary>
        LantavoJobFileSubset UpdatePendingJobFileSubset(long jobFileId, Action<LantavoJobFileSubset> updateAction)
        {
            lock (_syncPendingJobs)
            {
                var jobFileSubset = GetPendingJobFileSubset(jobFileId);
                this.UpdatePendingJobFileSubset(jobFileSubset, updateAction);

                return jobFileSubset;
            }
        }

        /// <summary>
        /// InformPendingJobsChange is called after the inner lock is released. When reached through
        /// the id overload, the outer lock is still held at that point.
        /// </summary>
        void UpdatePendingJobFileSubset(LantavoJobFileSubset jobFileSubset, Action<LantavoJobFileSubset> updateAction)
        {
            if (jobFileSubset != null)
            {
                lock (_syncPendingJobs)
                {
                    updateAction(jobFileSubset);
                    this.RemoveJobFromPendingQueueIfNotPending(jobFileSubset.JobItemSubset);
                }

                this.InformPendingJobsChange();
            }
        }

        LantavoJobObjectSubset UpdatePendingJobObjectSubset(long jobObjectId, Action<LantavoJobObjectSubset> updateAction)
        {
            lock (_syncPendingJobs)
            {
                var jobObjectSubset = GetPendingJobObjectSubset(jobObjectId);
                this.UpdatePendingJobObjectSubset(jobObjectSubset, updateAction);

                return jobObjectSubset;
            }
        }

        /// <summary>
        /// The removal check climbs through panel, area, page and file to reach the owning job,
        /// because a change to a single object can finish the whole job.
        /// </summary>
        void UpdatePendingJobObjectSubset(LantavoJobObjectSubset jobObjectSubset, Action<LantavoJobObjectSubset> updateAction)
        {
            if (jobObjectSubset != null)
            {
                lock (_syncPendingJobs)
                {
                    updateAction(jobObjectSubset);
                    this.RemoveJobFromPendingQueueIfNotPending(jobObjectSubset.JobPanelSubset.JobAreaSubset.JobPageSubset.JobFileSubset.JobItemSubset);
                }

                this.InformPendingJobsChange();
            }
        }

        /// <summary>
        /// The job is dropped when HasOnly reports that its statuses are confined to Removed and
        /// Done; any other status keeps it. This method does no locking itself, and every caller in
        /// this file already holds _syncPendingJobs.
        /// </summary>
        void RemoveJobFromPendingQueueIfNotPending(LantavoJobItemSubset jobItemSubset)
        {
            // Remove the job if it is not pending but successfully printed.
            // By keeping the job in the param DeleteJobsInPendingQueueAfterSuccessfulPrinting = 0 
            // performance can be improved during the process of job deletion.
            if (jobItemSubset.GetStatuses().HasOnly(LantavoProcessingStatuses.Removed | LantavoProcessingStatuses.Done))
                this._pendingJobs.Remove(jobItemSubset);
        }

        /// <summary>
        /// Saves only the ids of the pending jobs, in queue order, to pendingJobsOrder.xml in the
        /// job data directory, which RetrievePendingJobsOrder reads back. Only
        /// SerializationException is caught and traced; any other error from directory creation or
        /// file access propagates.
        /// </summary>
        [LantavoTraceEntryExit]
        void StorePendingJobsOrder()
        {
            try
            {
                var serializationDirectory = _serverSetting.JobDataDirectory;
                LantavoNewTools.CheckOrCreateDirectory(serializationDirectory);
                var filename = "pendingJobsOrder.xml";
                var filePath = Path.Combine(serializationDirectory, filename);

                // The ids are read under _syncPendingJobs, so the saved order is a consistent
                // snapshot of the queue.
                lock (_syncPendingJobs)
                {
                    if (this._pendingJobs != null)
                        LantavoXmlManager.SerializeInto(filePath, this._pendingJobs.Select(x => x.Id).ToList());
                }
            }
            catch (SerializationException ex)
            {
                LantavoTracer.TraceWarning("The pending jobs id list could not be saved to disc.");
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Returns null both when no file exists and when the file cannot be deserialized, so
        /// callers must treat null as having no saved order. The directory is created even on this
        /// read path.
        /// </summary>
        [LantavoTraceEntryExit]
        List<long> RetrievePendingJobsOrder()
        {
            try
            {
                var serializationDirectory = _serverSetting.JobDataDirectory;
                LantavoNewTools.CheckOrCreateDirectory(serializationDirectory);
                var filename = "pendingJobsOrder.xml";
                var filePath = Path.Combine(serializationDirectory, filename);

                if (File.Exists(filePath))
                {
                    // Try to deserialize jobs from this path
                    return LantavoXmlManager.DeserializeFrom<List<long>>(filePath);
                }
                else
                    return null;
            }
            catch (SerializationException ex)
            {
                LantavoTracer.TraceWarning("The pending jobs id list could not be retrieved from the disc.");
                LantavoTracer.TraceException(ex);

                return null;
            }
        }

        /// <summary>
        /// Imports job tickets from subfolders of the import directory. Each folder holds at most
        /// one ticket file matching _jobTicketImportRegex, plus the job's files and an optional
        /// CustomStamps folder. Each ticket is retargeted to the host printer, its media and stamps
        /// are mapped to local ones, file hashes are made unique, the files are copied into the
        /// file pool, the job is submitted and the folder is deleted. Any exception ends the whole
        /// run and is traced, and folders not yet reached are handled on a later run.
        /// </summary>
        async Task JobTicketImportTimerDoWorkAsync(CancellationToken cancellationToken)
        {
            if (this._jobTicketImportDirectory != null)
            {
                try
                {
                    // Refresh updates the cached Exists value, so a directory created or removed
                    // since the previous run is noticed.
                    this._jobTicketImportDirectory.Refresh();
                    if (this._jobTicketImportDirectory.Exists)
                    {
                        // The host printer's media list is fetched once per run and serves as the
                        // fallback for every ticket in this run.
                        var mediaInfoSubsets = this._mediaManager.GetMediaInfoSubsetsByTargetId(this._targetManager.HostPrinter.Id);

                        // only one job ticket per folder is allowed
                        foreach (var folder in this._jobTicketImportDirectory.EnumerateDirectories())
                        {
                            LantavoJobItem jobTicket = null;

                            // try to read job ticket from job ticket import directory
                            var jobTicketFile = folder.EnumerateFiles().SingleOrDefault(x => _jobTicketImportRegex.Match(x.Name).Success);
                            // SingleOrDefault throws when a folder contains more than one matching
                            // file, and the outer catch then ends the run.
                            if (jobTicketFile != null && jobTicketFile.Exists)
                            {
                                jobTicket = LantavoXmlManager.DeserializeFrom<LantavoJobItem>(jobTicketFile.FullName);
                                LantavoTracer.TraceInfo("Job with id {0} successfully read from {1}.", jobTicket.Id, jobTicketFile.FullName);

                                jobTicketFile.Delete();
                                LantavoTracer.TraceInfo("Debug jobfile {0} deleted successfully.", jobTicketFile.FullName);
                            }

                            if (jobTicket != null)
                            {
                                var jobAreas = jobTicket.AllJobAreas();
                                foreach (var jobArea in jobAreas)
                                {
                                    // set targetid for hostprinter
                                    jobArea.TargetId = this._targetManager.HostPrinter.Id;

                                    if (!mediaInfoSubsets.Any(x => x.Identifier.ValueEquals(jobArea.MediaIdentifier)))
                                    {
                                        LantavoTracer.TraceWarning("Debug jobfile {0} has unavailable media with id {0}.", jobArea.MediaIdentifier.MediaId);
                                        // An area whose media the host printer does not offer gets
                                        // the first available media copied in. If the media list
                                        // is empty, First throws and the run ends.
                                        jobArea.MediaIdentifier.UpdateFrom(mediaInfoSubsets.First().Identifier);
                                        LantavoTracer.TraceWarning("Debug jobfile {0} got new media set with id {0} .", jobArea.MediaIdentifier.MediaId);
                                    }
                                }

                                //copy assigned custom stamps to local disposition
                                var stampDir = Path.Combine(folder.FullName, @"CustomStamps");
                                if (Directory.Exists(stampDir))
                                {
                                    LantavoTracer.TraceInfo("Custom stamp folder found at {0}", stampDir);

                                    foreach (var stampfile in Directory.EnumerateFiles(stampDir))
                                    {
                                        var stampPreset = LantavoXmlManager.DeserializeFrom<LantavoStampPreset>(stampfile);
                                        var foreignId = stampPreset.Id;
                                        var name = stampPreset.DisplayName;
                                        // The Id is reset to 0 before AddUpdatePresets, and the Id
                                        // read back afterwards is the one written into matching
                                        // areas. Appending the job id to the name tells imported
                                        // copies apart.
                                        stampPreset.Id = 0;
                                        stampPreset.DisplayName = name + " " + jobTicket.Id.ToString(CultureInfo.InvariantCulture);
                                        this._stampPresetManager.AddUpdatePresets(new[] { stampPreset });
                                        LantavoTracer.TraceInfo("Custom stamp with name {0} and id {1} read and stored to local user stamps, changing name to {2} and id to {3}", name, foreignId, stampPreset.DisplayName, stampPreset.Id);

                                        // Stamp files are handled one at a time, so each foreign
                                        // id is remapped to the preset that was just stored.
                                        foreach (var jobArea in jobAreas.Where(z => z.StampId == foreignId))
                                        {
                                            jobArea.StampId = stampPreset.Id;
                                        }
                                        LantavoTracer.TraceInfo("Successfully updated the job regarding the changed stamp {0}.", stampPreset.Id);
                                    }
                                }

                                foreach (var jobFile in jobTicket.JobFiles)
                                {
                                    // assure hash codes are unique
                                    if (LantavoJobStorage.RetrieveFileDetailsByHashCodes(new[] { jobFile.FileDetail.HashCode }).Any())
                                    {
                                        // A hash already known to storage is replaced with a new
                                        // GUID string, so the imported file detail no longer
                                        // matches the existing one.
                                        jobFile.FileDetail.HashCode = Guid.NewGuid().ToString();
                                        LantavoTracer.TraceInfo("Changed hashcode for file detail of file {0} to {1}.", jobFile.FileDetail.FilePoolFileName, jobFile.FileDetail.HashCode);
                                    }

                                    foreach (var page in jobFile.FileDetail.PageDetails)
                                    {
                                        foreach (var cs in page.ColorSpaceInfos)
                                        {
                                            // no color space modification neccessary as long as a hash code for icc profiles is not considered.
                                        }
                                    }
                                }

                                // correct file pool settings and copy file from file pool to file pool folder
                                foreach (var jobFile in jobTicket.JobFiles)
                                {
                                    // Only the file name is kept from the ticket's
                                    // FilePoolFileName. The copy source is that name inside the
                                    // import folder, and the target in the local file pool is
                                    // overwritten if it already exists.
                                    jobFile.FileDetail.FilePoolFileName = Path.Combine(this._serverSetting.FilePoolDirectory, Path.GetFileName(jobFile.FileDetail.FilePoolFileName));

                                    File.Copy(
                                        Path.Combine(folder.FullName, Path.GetFileName(jobFile.FileDetail.FilePoolFileName)),
                                        jobFile.FileDetail.FilePoolFileName,
                                        overwrite: true);
                                    LantavoTracer.TraceInfo("Successfully stored original file {0}.", jobFile.FileDetail.FilePoolFileName);
                                }

                                // store job itself
                                this.DoStoreSubmittedJobItem(jobTicket, LantavoSubmissionMode.LowPriorityInputTray, null);
                                LantavoTracer.TraceInfo("Successfully stored job with id {0} to queue.", jobTicket.Id);

                                folder.Delete(true);
                                LantavoTracer.TraceInfo("Debug jobfile folder {0} deleted successfully.", folder.FullName);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            // The work above runs synchronously; this await only completes the async method with
            // an already finished task.
            await LantavoTaskExtensions.CreateCompletedTask();
        }

        #endregion
    }
}
