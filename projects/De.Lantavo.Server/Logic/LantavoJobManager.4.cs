/*
 * Manages the server's in-memory pending jobs queue and the job actions that change it or the
 * history and stored queues. At startup InitializePendingJobs rebuilds the queue from stored job
 * items, using a saved order first, and may empty it once. Printers and scanning then pull their
 * next job by category through GetNextJobItemForPrinter, while clients reorder, hold, resume,
 * cancel, restart or delete jobs through the public methods. Every public entry point first checks
 * that the manager is not disposed and has been initialized. Changes to the pending queue clear a
 * cached clone and notify listeners and all client sessions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.ServiceModel;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Server.Logic
{
    public sealed partial class LantavoJobManager : ILantavoJobManager, IDisposable
    {

        #region Methods

        [LantavoTraceEntryExit]
        private void InitializePendingJobs(List<LantavoJobItem> pendingJobItems)
        {
            // Ids are only gathered inside the lock, and removed after it is released, so the
            // RemoveJobs call runs outside _syncPendingJobs.
            List<long> itemsForDeletion = new List<long>();
            // These handlers are attached before the queue is filled.
            _targetManager.TargetChanged += TargetManager_TargetChanged;
            _serverSetting.SystemSetting.HostPrinterSetting.PropertyChanged += HostPrinterSetting_PropertyChanged;
            lock (_syncPendingJobs)
            {
                // A null saved order is treated as empty, so every item then goes through the
                // second loop in the order the caller supplied.
                var jobItemIds = RetrievePendingJobsOrder() ?? new List<long>();
                for (int index = 0; index < jobItemIds.Count; index++)
                {
                    // Matching items are removed from the caller's list, so a repeated id in the
                    // saved order matches nothing a second time and the second loop only sees
                    // items the saved order did not place.
                    var found = pendingJobItems.FirstOrDefault(ji => ji.Id == jobItemIds[index]);
                    if (found != null)
                    {
                        var jobItemSubset = CreateJobItemSubsetAndAdjustWaitingReasons(found);
                        _pendingJobs.Add(jobItemSubset);
                        pendingJobItems.Remove(found);
                        // Each item is passed to SaveJobForRecall as it is added, in both the
                        // ordered and the leftover pass.
                        SaveJobForRecall(jobItemSubset);
                    }
                }
                // Items with no entry in the saved order are added after the ordered ones, in the
                // order the caller supplied; null entries are skipped.
                for (int index = 0; index < pendingJobItems.Count; index++)
                {
                    var pendingJobItem = pendingJobItems[index];
                    if (pendingJobItem != null)
                    {
                        var jobItemSubset = CreateJobItemSubsetAndAdjustWaitingReasons(pendingJobItem);
                        _pendingJobs.Add(jobItemSubset);
                        SaveJobForRecall(jobItemSubset);
                    }
                }
                if (_serverSetting.ServerSettingDynamic.CleanPendingQueueAtStartup)
                {
                    itemsForDeletion.AddRange(_pendingJobs.Select(x => x.Id));
                    // The flag is reset as soon as it is read, so the startup cleanup runs only
                    // once.
                    _serverSetting.ServerSettingDynamic.CleanPendingQueueAtStartup = false;
                    LantavoTracer.TraceInfo("CleanPendingQueue: Found {0} jobs to clear", itemsForDeletion.Count);
                }
            }

            if (itemsForDeletion.Any())
            {
                RemoveJobs(itemsForDeletion, true);
                LantavoTracer.TraceInfo("Canceled {0} jobs to clear pending jobs queue at start", itemsForDeletion.Count);
                // The queue is emptied here as well as being passed to RemoveJobs.
                _pendingJobs.Clear();
            }
            // The CollectionChanged handler is attached only after filling and any clearing are
            // done, so none of the startup changes reach it; one notification follows instead.
            _pendingJobs.CollectionChanged += PendingJobs_CollectionChanged;
            InformPendingJobsChange();
        }

        /// <summary>
        /// Drops the cached clone under its own lock so the next reader rebuilds it, then raises
        /// the local event and queues a PendingJobs change for every client session.
        /// </summary>
        private void InformPendingJobsChange()
        {
            lock (_syncClonedPendingJobs)
            {
                _clonedPendingJobs = null;
            }
            OnPendingJobsChanged();
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.PendingJobs);
        }

        [LantavoTraceEntryExit]
        public ICollection<LantavoJobItemSubset> RetrievePendingJobs()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            lock (_syncPendingJobs)
            {
                // Returns a copy taken under the lock, so callers can enumerate it while the live
                // queue keeps changing.
                return _pendingJobs.ToList();
            }
        }

        [LantavoTraceEntryExit]
        public void MovePendingJobs(IEnumerable<long> jobItemIds, int value, bool moveRelative)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            // A null or empty id list is a silent no-op here, unlike ModifyJobStatus, which throws
            // on null.
            if (jobItemIds == null || !jobItemIds.Any())
            {
                return;
            }
            lock (_syncPendingJobs)
            {
                // Ids that are no longer in the queue, and jobs with any status outside Pending,
                // Holding and Waiting, are silently left out of the move.
                var itemsToMove = jobItemIds.Select(GetPendingJobItemSubset)
                    .Where(x => x != null && x.GetStatuses().HasOnly(LantavoProcessingStatuses.Pending | LantavoProcessingStatuses.Holding | LantavoProcessingStatuses.Waiting))
                    .ToArray();
                // These are the queued jobs that already have some other status, for example a job
                // that is being processed.
                var nottoMoveItem = _pendingJobs.Where(x => !x.GetStatuses().HasOnly(LantavoProcessingStatuses.Pending | LantavoProcessingStatuses.Holding | LantavoProcessingStatuses.Waiting)).ToList();
                _pendingJobs.Move(itemsToMove, value, moveRelative);
                // This second call runs after the requested move and places the excluded jobs with
                // value 0 and moveRelative false, so the requested move cannot decide where they
                // end up.
                _pendingJobs.Move(nottoMoveItem, 0, false);
            }
        }

        [LantavoTraceEntryExit]
        public void ResetNextJobItemForPrinter(long printerId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            lock (_syncPendingJobs)
            {
                // Calls AddOrResetCategory for the printer's id, the same call
                // GetNextJobItemForPrinter makes when a category is missing.
                _pendingJobs.AddOrResetCategory(printerId);
            }
        }

        [LantavoTraceEntryExit]
        public LantavoJobItem GetNextJobItemForPrinter(long printerId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            LantavoJobItem result = null;
            // The database lock is taken before the pending jobs lock. Any other path that takes
            // both has to use the same order.
            lock (_syncDatabaseAccess)
            {
                lock (_syncPendingJobs)
                {
                    // A printer with no category yet is registered on the spot with a warning, so
                    // a first request still gets a job instead of failing.
                    if (!_pendingJobs.ContainsCategory(printerId))
                    {
                        LantavoTracer.TraceWarning("The pending jobs queue did not contain a category for printer {0}. Category will be added now.", printerId);
                        _pendingJobs.AddOrResetCategory(printerId);
                    }
                    LantavoJobItemSubset jobItemSubset;
                    if (_pendingJobs.TryGetNextForCategory(printerId, out jobItemSubset))
                    {
                        if (jobItemSubset != null)
                        {
                            // The stored item's statuses are switched from waiting to opened, and
                            // result receives the updated stored job item, or null if none was
                            // produced.
                            UpdateStoredJobItem(jobItemSubset.Id, ji => ji.SetStatusesOpenedFromWaiting(), out result, true, false);
                            if (result == null)
                            {
                                LantavoTracer.TraceThisCannotHappen("Got next JobItem for printer {0}, but it was null.", printerId);
                            }
                            else
                            {
                                LantavoTracer.TraceDebug("Got next JobItem for printer {0}. JobID={1}", printerId, result.Id);
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceThisCannotHappen("Got next JobItemSubset for printer {0}, but it was null.", printerId);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Could not get next JobItemSubset for printer {0} from pending jobs queue.", printerId);
                    }
                }
            }
            // Null means no job was available for this category, or the lookup produced nothing.
            return result;
        }

        [LantavoTraceEntryExit]
        public void ResetNextJobItemForScan()
        {
            // Scanning reuses the printer category logic, with -2 as its category id.
            ResetNextJobItemForPrinter(-2L);
        }

        [LantavoTraceEntryExit]
        public LantavoJobItem RetrieveNextJobItemForScan()
        {
            return GetNextJobItemForPrinter(-2L);
        }

        [LantavoTraceEntryExit]
        public void ModifyJobStatus(IEnumerable<long> jobItemIds, LantavoJobItemModification modification, LantavoSessionAuthenticationInfo authentication)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            // A null id list throws, but an empty one passes and each branch then simply has
            // nothing to do.
            if (jobItemIds == null)
            {
                throw new ArgumentNullException("jobItemIds");
            }
            switch (modification)
            {
                case LantavoJobItemModification.Hold:
                    {
                        SetJobStatusPaused(jobItemIds, true);
                        break;
                    }
                case LantavoJobItemModification.Resume:
                    {
                        SetJobStatusPaused(jobItemIds, false);
                        break;
                    }
                // Delete only affects jobs that DeleteJobs accepts, as checked in its filter, and
                // it also removes their files from disk. The two Cancel cases go through
                // RemoveJobs instead and differ only in the flag passed.
                case LantavoJobItemModification.Delete:
                    {
                        DeleteJobs(jobItemIds);
                        break;
                    }
                case LantavoJobItemModification.CancelFromPending:
                    {
                        RemoveJobs(jobItemIds, true);
                        break;
                    }
                case LantavoJobItemModification.CancelFromHistory:
                    {
                        RemoveJobs(jobItemIds, false);
                        break;
                    }
                case LantavoJobItemModification.Restart:
                    {
                        RestartJobs(jobItemIds, false, authentication);
                        break;
                    }
                case LantavoJobItemModification.PrintNoPrinted:
                    {
                        RestartJobs(jobItemIds, true, authentication);
                        break;
                    }
                // Any enum value not listed here, including one added later, throws instead of
                // being ignored.
                default:
                    {
                        throw new ArgumentException("Invalid modification {0}".ExceptionFormat(modification));
                    }
            }
        }

        [LantavoTraceEntryExit]
        private void RestartJobs(IEnumerable<long> jobItemIds, bool onlyNotPrintedItems, LantavoSessionAuthenticationInfo authentication)
        {
            foreach (var jobItemId in jobItemIds)
            {
                // A new job structure is built from the existing one; with onlyNotPrintedItems it
                // is limited to the items not yet printed. A null result skips that id.
                var newJob = CreateJobItemStructureFromExisting(jobItemId, onlyNotPrintedItems);
                if (newJob == null)
                {
                    continue;
                }
                foreach (var jobFile in newJob.JobFiles)
                {
                    if (jobFile.ScanSetting != null)
                    {
                        // The scan status of each copied file is set to ScanDone before the new
                        // job is submitted.
                        jobFile.ScanSetting.ScanStatus = LantavoProcessingStatuses.ScanDone;
                    }
                }
                // A job with no files left, for example when everything was already printed, is
                // not submitted.
                if (newJob.JobFiles.Count() > 0)
                {
                    DoStoreSubmittedJobItem(newJob, LantavoSubmissionMode.Default, authentication);
                }
            }
        }

        [LantavoTraceEntryExit]
        private Tuple<IEnumerable<long>, IEnumerable<long>> SetJobStatusPaused(IEnumerable<long> jobItemIds, bool paused)
        {
            Tuple<IEnumerable<long>, IEnumerable<long>> updatedIdsAndNotUpdatedIds;
            if (paused)
            {
                updatedIdsAndNotUpdatedIds = UpdateStoredJobItemsWithUpdatePending(jobItemIds, ji =>
                {
                    if (ji.CanPutOnHold())
                    {
                        // Only statuses that are Processing become Holding, and the running print
                        // job is soft-cancelled. Jobs that fail CanPutOnHold are left unchanged.
                        ji.SetStatuses(LantavoProcessingStatuses.Holding, status => status == LantavoProcessingStatuses.Processing);
                        CancelPrintJob(ji, LantavoCancelType.SoftCancel);
                        return true;
                    }
                    return false;
                }, true, true);
            }
            else
            {
                updatedIdsAndNotUpdatedIds = UpdateStoredJobItemsWithUpdatePending(jobItemIds, ji =>
                {
                    if (ji.CanResume())
                    {
                        // Resume reverses the hold: only Holding statuses go back to Processing,
                        // and nothing is resubmitted to the printer here.
                        ji.SetStatuses(LantavoProcessingStatuses.Processing, status => status == LantavoProcessingStatuses.Holding);
                        return true;
                    }
                    return false;
                }, true, false);
            }
            return updatedIdsAndNotUpdatedIds;
        }

        /// <summary>
        /// A maxSize of zero or less means no size limit and returns an empty list. Otherwise the
        /// items are removed oldest LastUse first until the total drops below maxSize. For example,
        /// with sizes 40 (oldest), 30 and 50 and a maxSize of 100, the total is 120, so the 40 is
        /// removed, leaving 80, and the loop stops.
        /// </summary>
        private static IEnumerable<LantavoHistoryQueueItem> ItemsToDeleteBySizeCriteria(IEnumerable<LantavoHistoryQueueItem> allItems, long maxSize)
        {
            List<LantavoHistoryQueueItem> itemsToDelete = new List<LantavoHistoryQueueItem>();

            if (maxSize > 0)
            {
                long currentSize = 0;
                foreach (var jobItem in allItems)
                {
                    currentSize += jobItem.Size;
                }
                if (currentSize > maxSize)
                {
                    foreach (var jobItem in allItems.OrderBy(x => x.LastUse))
                    {
                        // The stop test is strictly below maxSize, so a total landing exactly on
                        // maxSize causes one more item to be removed.
                        if (currentSize < maxSize)
                        {
                            break;
                        }
                        itemsToDelete.Add(jobItem);
                        currentSize -= jobItem.Size;
                    }
                }
            }
            return itemsToDelete;
        }

        /// <summary>
        /// Keeps the count most recently used items. For example, with 7 items and a count of 5,
        /// the 2 oldest by LastUse are returned. A count of 0 returns all items, and a count at or
        /// above the total returns none.
        /// </summary>
        private static IEnumerable<LantavoHistoryQueueItem> ItemsToDeleteByCountCriteria(IEnumerable<LantavoHistoryQueueItem> allItems, int count)
        {
            List<LantavoHistoryQueueItem> itemsToDelete = new List<LantavoHistoryQueueItem>();

            int amountToDelete = allItems.Count() - count;
            if (amountToDelete > 0)
            {
                itemsToDelete.AddRange(allItems.OrderBy(x => x.LastUse).Take(amountToDelete));
            }

            return itemsToDelete;
        }


        [LantavoTraceEntryExit]
        private Tuple<IEnumerable<long>, IEnumerable<long>> DeleteJobs(IEnumerable<long> jobItemIds)
        {
            // This flag is always true, so all three file-reuse filters and the disk cleanup below
            // always run.
            bool hasChangesPending = true;
            List<LantavoJobItemSubset> jobItemsForDeletion = new List<LantavoJobItemSubset>();
            var updatedIdsAndNotUpdatedIds = UpdateStoredJobItemsWithoutUpdatePending(jobItemIds, ji =>
            {
                   // Only visible jobs whose statuses are all in the finished or failed set (those
                   // of the history queue) can be deleted. Hiding the job and cancelling its
                   // unfinished objects happens in the stored item, so later reads see it as deleted.
                   if (ji.IsVisible && ji.GetStatuses().HasOnly(
                 LantavoProcessingStatuses.DisplayInJobQueueNot |
                 LantavoProcessingStatuses.Failed |
                 LantavoProcessingStatuses.Stopped |
                 LantavoProcessingStatuses.Exported |
                 LantavoProcessingStatuses.RetainedFailed))
                {
                    ji.IsVisible = false;
                    foreach (var jobobject in ji.AllJobObjects().Where(x => x.Status.HasNo(LantavoProcessingStatuses.Printed | LantavoProcessingStatuses.Scanned | LantavoProcessingStatuses.Archived)))
                    {
                        jobobject.Status = LantavoProcessingStatuses.Canceled;
                    }
                    // A subset snapshot of each accepted job is kept for the file cleanup and for
                    // the OnJobItemsDeleted event.
                    jobItemsForDeletion.Add(new LantavoJobItemSubset(ji));
                    return true;
                }
                   return false;
            });
            // These are the requested ids that the update above did not report as failed (Item1
            // holds the failed ids, Item2 the ones not found). Each one is then removed from the
            // pending, history and stored queues by id.
            var notUpdatedItems = jobItemIds.Except(updatedIdsAndNotUpdatedIds.Item1);
            // Files of scan-only jobs are never candidates for deletion from disk.
            var allJobFilesForHistoryCleanup = jobItemsForDeletion.Where(x=>!x.JobType.HasFlag(LantavoJobTypes.ScanOnly)).SelectMany(y => y.JobFileSubsets).ToList();
            bool pendingJobsChanged = false;
            // Each queue is handled under its own lock, and its notification is raised only after
            // that lock is released.
            lock (_syncPendingJobs)
            {
                foreach (var jobItemId in notUpdatedItems)
                {
                    pendingJobsChanged |= _pendingJobs.RemoveAll(x => x.Id == jobItemId) > 0;
                }
                if (hasChangesPending)
                {
                    //do not delete files which exist in any other job
                    var remainingjobFiles = _pendingJobs.SelectMany(x => x.JobFileSubsets);
                    allJobFilesForHistoryCleanup.RemoveAll(x => remainingjobFiles.Any(y => y.FileFingerprint == x.FileFingerprint));
                }
            }
            if (pendingJobsChanged)
            {
                InformPendingJobsChange();
            }
            bool historyJobsChanged = false;
            // The same id removal and fingerprint filter are repeated for the history queue, whose
            // entries wrap their subset in JobItemSubset.
            lock (_syncJobHistoryQueue)
            {
                foreach (var jobItemId in notUpdatedItems)
                {
                    historyJobsChanged |= _jobHistoryQueue.RemoveAll(x => x.JobItemSubset.Id == jobItemId) > 0;
                }
                if (hasChangesPending)
                {
                    //do not delete files which exist in any other job
                    var remainingjobFiles = _jobHistoryQueue.SelectMany(x => x.JobItemSubset.JobFileSubsets);
                    allJobFilesForHistoryCleanup.RemoveAll(x => remainingjobFiles.Any(y => y.FileFingerprint == x.FileFingerprint));
                }
            }
            if (historyJobsChanged)
            {
                InformFinishedJobsChanged();
            }
            bool storedJobsChanged = false;
            // The stored queue gets the same treatment, after the pending and history queues.
            lock (_syncStoredQueue)
            {
                foreach (var jobItemId in notUpdatedItems)
                {
                    storedJobsChanged |= _storedQueue.RemoveAll(x => x.Id == jobItemId) > 0;
                }
                if (hasChangesPending)
                {
                    //do not delete files which exist in any other job
                    var remainingjobFiles = _storedQueue.SelectMany(x => x.JobFileSubsets);
                    allJobFilesForHistoryCleanup.RemoveAll(x => remainingjobFiles.Any(y => y.FileFingerprint == x.FileFingerprint));
                }
            }


            if (storedJobsChanged)
            {
                InformStoredJobsChanged();
            }

            if (hasChangesPending)
            {
                var allFingerprints = allJobFilesForHistoryCleanup.Select(x => x.FileFingerprint);
                // The fingerprints of the remaining files are turned into file paths through
                // GetFilePoolFilePathsByFingerprints.
                var filePoolfilepaths = GetFilePoolFilePathsByFingerprints(allFingerprints, true).Values;
                var sessionTempPath = LantavoNewTools.GetTempPath();
                // Only paths whose directory is exactly the file pool directory or the temp path
                // are deleted, so a file in a subfolder or elsewhere on disk is left alone.
                foreach (var tempFilePath in filePoolfilepaths.Where(x=> (Path.GetDirectoryName(x) == _serverSetting.FilePoolDirectory) || (Path.GetDirectoryName(x) == sessionTempPath)))
                {
                    if (File.Exists(tempFilePath))
                    {
                        try
                        {
                            // The HistoryQueueSetting.SecureFileShredding setting decides whether
                            // the file is shredded or deleted normally.
                            LantavoNewTools.SecureOrNormalDeleteFile(tempFilePath, _serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);
                        }
                        catch (LantavoOperationFailedException ex)
                        {
                            // A failed deletion is traced and the loop continues with the next
                            // file, so one locked file does not stop the cleanup.
                            LantavoTracer.TraceExceptionMessageAndType(ex.InnerException ?? ex, "Error deleting file {0}", tempFilePath);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("File already deleted: {0}", tempFilePath);
                    }
                }
            }
            // The event is raised even when no job was accepted, with an empty list.
            OnJobItemsDeleted(jobItemsForDeletion);

            return updatedIdsAndNotUpdatedIds;

        }
        #endregion
    }
}
