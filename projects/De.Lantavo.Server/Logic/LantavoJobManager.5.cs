/*
 * Removes and cancels jobs, and keeps the in-memory pending queue, the history queue and the job
 * storage cache in step with printer, setting and session events. RemoveJobs decides each job's
 * outcome under _syncDatabaseAccess. A job is either soft-removed by canceling its unfinished
 * objects, or hard-canceled through CancelPrintJob, which notifies every target the job uses.
 * Removed jobs are then purged from _pendingJobs, and fully canceled ones are queued for history.
 * Wherever nested, _syncDatabaseAccess is taken before _syncPendingJobs or _syncJobHistoryQueue,
 * and change notifications are raised after the locks are released. The event handlers trace every
 * exception instead of letting it reach the event source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.Entity.Core;
using System.Linq;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using De.Lantavo.Persistence;

namespace De.Lantavo.Server.Logic
{
    public sealed partial class LantavoJobManager : ILantavoJobManager, IDisposable
    {
        #region RemoveJob

        /// <summary>
        /// Returns only the IDs that storage could not find. Jobs skipped because they are hidden,
        /// not removable or still running are not reported to the caller. In the soft branch
        /// IsVisible becomes the negation of doDelete, so a false doDelete cancels the open objects
        /// but leaves the job visible.
        /// </summary>
        [LantavoTraceEntryExit]
        private IEnumerable<long> RemoveJobs(IEnumerable<long> jobItemIds, bool doDelete)
        {
            // Only hard-canceled jobs whose statuses ended up as nothing but Canceled are
            // collected here for the history queue.
            var jobItemsToBeStoredToHistory = new List<LantavoJobItem>();
            // Drives the purge of _pendingJobs below; a job still running after a hard cancel is
            // never added.
            var jobsRemoved = new List<long>();
            var nonExistingJobIds = new List<long>();

            var jobAreInPendingQueue = false;

            // One lock spans the whole loop and the pending-queue purge, so no other storage
            // access can interleave between deciding a job's fate and removing it from the queue.
            lock (_syncDatabaseAccess)
            {
                foreach (var jobItemId in jobItemIds)
                {
                    // An unknown ID yields null and is collected rather than thrown, so the rest
                    // of the batch still runs.
                    var jobItem = LantavoJobStorage.RetrieveJobItemById(jobItemId);

                    if (jobItem == null)
                    {
                        nonExistingJobIds.Add(jobItemId);
                        continue;
                    }

                    // Copy statuses from already removed job from pending job queue.

                    var statuses = LantavoJobDefinitionExtensions.GetStatuses(jobItem);
                    // The statuses of a pending subset with the same Id replace the stored ones,
                    // but only for the soft-delete test below; CanRemove, CanDelete and the
                    // hard-cancel branch still read the stored item.
                    lock (_syncPendingJobs)
                    {
                        var inPendingQueueJobItemSubset =
                            _pendingJobs.FirstOrDefault(x => x.Id == jobItem.Id);
                        if (inPendingQueueJobItemSubset != null)
                        {
                            statuses = LantavoJobDefinitionExtensions.GetStatuses(inPendingQueueJobItemSubset);
                        }
                    }

                    // A hidden or non-removable job is only traced; it lands in neither
                    // jobsRemoved nor nonExistingJobIds.
                    if (jobItem.IsVisible == false)
                    {
                        LantavoTracer.TraceWarning("The job {0} cannot be removed from the queue because it has already been deleted.",
                            jobItem.Id);
                    }
                    else if (jobItem.CanRemove() == false)
                    {
                        LantavoTracer.TraceWarning(
                            "The job {0} cannot be removed from the queue because its status is {1}.", jobItem.Id,
                            jobItem.GetStatuses());
                    }
                    else if (jobItem.CanDelete() &&
                             LantavoJobDefinitionExtensions.HasOnly(statuses,
                                 LantavoProcessingStatuses.Waiting | LantavoProcessingStatuses.Open |
                                 LantavoProcessingStatuses.PausedFromOpened))
                    {
                        // The job is removed from queue without harsh cancel and without move to history. (IsVisible = false)

                        jobItem.IsVisible = !doDelete;
                        // Objects carrying PartiallyDone or Done keep their status; every other
                        // object is set to Canceled.
                        foreach (var jobObject in jobItem.AllJobObjects()
                            .Where(x => x.Status.HasNo(LantavoProcessingStatuses.PartiallyDone | LantavoProcessingStatuses.Done)))
                        {
                            jobObject.Status = LantavoProcessingStatuses.Canceled;
                        }

                        // A storage failure of either type is wrapped and rethrown, ending the
                        // whole call: jobs already stored stay stored, but the pending purge and
                        // history steps for this batch never run.
                        try
                        {
                            LantavoJobStorage.StoreJobItemViaCache(jobItem);
                            jobsRemoved.Add(jobItemId);
                            LantavoTracer.TraceInfo("The job {0} was removed from queue.", jobItemId);
                        }
                        catch (InvalidOperationException ex)
                        {
                            LantavoTracer.TraceWarning("The job {0} could not be removed from queue due to {1}",
                                jobItem.Id, LantavoNewToolsPortable.MessageAndType(ex));
                            throw new LantavoStorageException(ex);
                        }
                        catch (UpdateException ex)
                        {
                            LantavoTracer.TraceWarning("The job {0} could not be removed from queue due to {1}", jobItem.Id,
                                LantavoNewToolsPortable.MessageAndType(ex));
                            throw new LantavoStorageException(ex);
                        }

                        LantavoTracer.TraceInfo("The job {0} was removed from the queue by setting IsVisible=false.",
                            jobItem.Id);
                    }
                    else
                    {
                        // job is running or has a splitter in front of it: perform a hard cancel

                        jobItem.SetStatuses(LantavoProcessingStatuses.Canceled,
                            status => (status == LantavoProcessingStatuses.Waiting) ||
                                      (status == LantavoProcessingStatuses.Open) ||
                                      (status == LantavoProcessingStatuses.WaitingForUserAuthentication));

                        // Read before CancelPrintJob, so it reflects the statuses just after
                        // Waiting, Open and WaitingForUserAuthentication were turned into
                        // Canceled, not any printer reaction. Example: a job with one Waiting and
                        // one Processing object gives Canceled plus Processing here.
                        var remainingStatuses = jobItem.GetStatuses();
                        // In the example above the Processing object remains, so interrupt
                        // commands go out. A job whose objects were all canceled needs no printer
                        // interrupt.
                        if (!remainingStatuses.HasOnly(LantavoProcessingStatuses.Canceled))
                        {
                            CancelPrintJob(jobItem, LantavoCancelType.Hard);
                            LantavoTracer.TraceInfo("The job {0} was canceled by a hard cancel.", jobItem.Id);
                        }

                        try
                        {
                            LantavoJobStorage.StoreJobItemViaCache(jobItem);
                            // Only a job with nothing left but Canceled counts as removed; the
                            // example job is stored, stays in the pending queue and is reported by
                            // the warning below.
                            if (remainingStatuses.HasOnly(LantavoProcessingStatuses.Canceled))
                            {
                                jobsRemoved.Add(jobItemId);
                                jobItemsToBeStoredToHistory.Add(jobItem);
                                LantavoTracer.TraceInfo(
                                    "The job {0} was removed from queue and will be added to history.", jobItemId);
                            }
                            else
                            {
                                LantavoTracer.TraceWarning(
                                    "The job {0} was not directly removed from queue due to its status {1}",
                                    jobItem.Id, remainingStatuses);
                            }
                        }
                        catch (InvalidOperationException ex)
                        {
                            LantavoTracer.TraceWarning("The job {0} could not be removed from queue due to {1}",
                                jobItem.Id, LantavoNewToolsPortable.MessageAndType(ex));
                            throw new LantavoStorageException(ex);
                        }
                        catch (UpdateException ex)
                        {
                            LantavoTracer.TraceWarning("The job {0} could not be removed from queue due to {1}",
                                jobItem.Id, LantavoNewToolsPortable.MessageAndType(ex));
                            throw new LantavoStorageException(ex);
                        }
                    }
                }

                // Every pending entry with a removed ID is taken out. Finding a second one after
                // the first is traced but still removed.
                lock (_syncPendingJobs)
                {
                    foreach (var item in jobsRemoved)
                    {
                        var jobItemId = item;
                        var pendingJobItemToRemove =
                            _pendingJobs.FirstOrDefault(x => x.Id == jobItemId);

                        // more than one pending job can have the same id! e.g. open job may be enqueued more than one time.
                        while (pendingJobItemToRemove != null)
                        {
                            _pendingJobs.Remove(pendingJobItemToRemove);
                            jobAreInPendingQueue = true;
                            // deal with next in array
                            pendingJobItemToRemove = _pendingJobs.FirstOrDefault(x => x.Id == jobItemId);
                            if (pendingJobItemToRemove != null)
                            {
                                LantavoTracer.TraceThisCannotHappen(
                                    "More then one job was in the pending queue with id {0}.", jobItemId);
                            }
                        }
                    }
                }
            }

            // Raised outside both locks and only when at least one entry actually left the pending
            // queue.
            if (jobAreInPendingQueue)
            {
                InformPendingJobsChange();
            }

            var historyQueueChanged = false;
            // Same lock order as above, database first and then the history queue, so the nesting
            // order never inverts between the two sections.
            lock (_syncDatabaseAccess)
            {
                lock (_syncJobHistoryQueue)
                {
                    foreach (var jobItem in jobItemsToBeStoredToHistory)
                    {
                        if (jobItem != null)
                        {
                            // The history queue holds a subset built from the stored item.
                            _jobHistoryQueue.Add(new LantavoHistoryQueueItem(new LantavoJobItemSubset(jobItem)));
                            historyQueueChanged = true;
                        }
                    }
                }
            }

            if (historyQueueChanged)
            {
                InformFinishedJobsChanged();
            }

            // One aggregated warning for all missing IDs instead of one per ID.
            if (nonExistingJobIds.Any())
            {
                LantavoTracer.TraceWarning("Jobs not found. IDs: {0}.", string.Join(", ", nonExistingJobIds));
            }

            return nonExistingJobIds;
        }

        #endregion

        #region Cancel

        /// <summary>
        /// Sends interrupt commands to all printers.
        /// </summary>
        /// <param name="jobItemId"> </param>
        /// <param name="cancelType"> </param>
        private void CancelPrintJob(long jobItemId, LantavoCancelType cancelType)
        {
            // Reloads the job from storage under the database lock; an unknown ID is silently
            // ignored.
            lock (_syncDatabaseAccess)
            {
                var jobItem = LantavoJobStorage.RetrieveJobItemById(jobItemId);
                if (jobItem != null)
                {
                    CancelPrintJob(jobItem, cancelType);
                }
            }
        }

        private void CancelPrintJob(LantavoJobItem jobItem, LantavoCancelType cancelType)
        {
            // Each distinct target used by any job area is handled once, even when several areas
            // print to the same printer.
            var jobAreasUsedTargetId = jobItem.AllJobAreas().Select(x => x.UsedTargetId).Distinct().ToList();
            foreach (var targetId in jobAreasUsedTargetId)
            {
                LantavoProcessingStatuses intendedStatus;
                // Only a hard cancel marks the target's items Canceled. SystemRestart,
                // UserInterrupt and any other value pause them as PausedFromOpened so they can
                // resume.
                switch (cancelType)
                {
                    case LantavoCancelType.Hard:
                        intendedStatus = LantavoProcessingStatuses.Canceled;
                        break;
                    case LantavoCancelType.SystemRestart:
                    case LantavoCancelType.UserInterrupt:
                        intendedStatus = LantavoProcessingStatuses.PausedFromOpened;
                        break;
                    default:
                        intendedStatus = LantavoProcessingStatuses.PausedFromOpened;
                        break;
                }

                // The delete query runs on the thread pool, and the resulting task is handed to
                // WaitNot rather than awaited here.
                Task.Run(() => OnQueryJobItemsDelete(targetId, jobItem.Id, intendedStatus)).WaitNot("LantavoJobManager.CancelPrintJob: OnQueryJobItemsDelete");

                // The interrupt callback is sent only when a print service is available for the
                // target; otherwise only the delete query above happens.
                var printServiceId = _targetManager.GetAvailablePrintServiceForPrinter(targetId);
                if (printServiceId != null)
                {
                    try
                    {
                        ((ILantavoCallbackManager<ILantavoServiceCallback>)_callbackManager).Execute(printServiceId.Value, service =>
                            service.OnServiceInterruptPrintJobProcessing(
                                new LantavoPrintJobInterruptedEventArgs(jobItem.Id, cancelType)));
                    }
                    catch (InvalidOperationException ex)
                    {
                        // A failed callback is traced and the loop continues with the next target.
                        LantavoTracer.TraceExceptionMessageAndType(ex);
                    }
                }
            }
        }

        #endregion


        /// <summary>
        /// These lookups read _pendingJobs without taking _syncPendingJobs themselves, and each
        /// returns null when nothing matches.
        /// </summary>
        private LantavoJobItemSubset GetPendingJobItemSubset(long jobItemId)
        {
            return _pendingJobs.FirstOrDefault(ji => ji.Id == jobItemId);
        }

        private LantavoJobFileSubset GetPendingJobFileSubset(long jobFileId)
        {
            // Returns the first matching file subset in queue order across all pending jobs.
            return
                _pendingJobs.SelectMany(ji => ji.JobFileSubsets.Where(jo => jo.Id == jobFileId)).FirstOrDefault();
        }

        private LantavoJobObjectSubset GetPendingJobObjectSubset(long jobObjectId)
        {
            return
                _pendingJobs.SelectMany(ji => ji.AllJobObjectSubsets().Where(jo => jo.Id == jobObjectId))
                    .FirstOrDefault();
        }

        #region PendingJobs

        /// <summary>
        /// Handles every change to _pendingJobs: it notifies, raises the event and persists the new
        /// order first. Only a Remove action then deletes or archives the removed jobs and evicts
        /// them from the cache.
        /// </summary>
        private void PendingJobs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                InformPendingJobsChange();
                OnPendingJobsCollectionChanged(e);
                StorePendingJobsOrder();

                long[] idsForRemove = null;
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    var itemsBeingRemoved = e.OldItems.OfType<LantavoJobItemSubset>().ToArray();
                    idsForRemove = itemsBeingRemoved.Select(ji => ji.Id).ToArray();

                    // With secure file shredding the removed jobs are deleted outright; otherwise
                    // they are moved to the history queue.
                    if (_serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding)
                    {
                        DeleteJobs(idsForRemove);
                    }
                    else
                    {
                        //Move to the history queue.
                        AddFinishedJobsToHistoryQueue(itemsBeingRemoved);
                    }
                }

                // Example for an online server: removing jobs 5 and 7 while others remain evicts
                // just 5 and 7. Emptying the queue calls the cache removal with null and true, and
                // Add, Move or Reset actions on a non-empty queue evict nothing.
                if (_serverType.IsOffline())
                {
                    // An offline server evicts every cache entry except those of the known jobs,
                    // whether stored, pending or in history.
                    LantavoJobStorage.RemoveJobItemsFromCache(_storedQueue.Union(_pendingJobs)
                        .Union(_jobHistoryQueue.Select(x => x.JobItemSubset)).Select(x => x.Id).Distinct().ToArray(), true);
                }
                else
                {
                    if (_pendingJobs.Any() == false)
                    {
                        LantavoJobStorage.RemoveJobItemsFromCache(null, true);
                    }
                    else if (idsForRemove != null)
                    {
                        LantavoJobStorage.RemoveJobItemsFromCache(idsForRemove, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Traced only, since the exception would otherwise escape into the collection's
                // change notification.
                LantavoTracer.TraceException(ex);
            }
        }

        private void HandlePendingJobsQueueStatusChanged()
        {
            // The dynamic setting mirrors only the Pause flag, and every client is told the job
            // manager changed before the event is raised.
            _serverSetting.ServerSettingDynamic.IsJobManagerPaused =
                _pendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.Pause);
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.JobManagerChanged);

            OnPendingJobsQueueStatusChanged();

            // This flag additionally interrupts running work, but only for jobs that are not
            // Urgent.
            if (_pendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.PauseWithoutReturnCurrent))
            {
                StopProcessingNonUrgentJob();
            }
        }

        private void StopProcessingNonUrgentJob()
        {
            // Each non-urgent pending job with at least one object still needing a cancel is
            // interrupted with UserInterrupt. Through CancelPrintJob this re-reads the job from
            // storage and pauses it on each target as PausedFromOpened.
            foreach (var jobItemSubset in RetrievePendingJobs())
            {
                if (jobItemSubset.JobPriority == LantavoPendingJobPriority.Urgent) continue;

                if (jobItemSubset.AllJobObjectSubsets().Any(x => NeedsCancel(x.Status)))
                {
                    CancelPrintJob(jobItemSubset.Id, LantavoCancelType.UserInterrupt);
                }
            }
        }

        /// <summary>
        /// True when any flag in the mask is present. An object that is only Done, PartiallyDone or
        /// Canceled needs no interrupt.
        /// </summary>
        private static bool NeedsCancel(LantavoProcessingStatuses status)
        {
            return status.HasAny(LantavoProcessingStatuses.Open | LantavoProcessingStatuses.PausedFromOpened |
                                 LantavoProcessingStatuses.Waiting | LantavoProcessingStatuses.Prepare
                                 | LantavoProcessingStatuses.Processing | LantavoProcessingStatuses.WaitingForSystemResource |
                                 LantavoProcessingStatuses.WaitingForUserAuthentication);
        }

        #endregion

        #region TargetListChange

        /// <summary>
        /// Recomputes the waiting reasons of pending jobs after a target change. It returns early
        /// when the manager is disposed, not yet initialized, or given no event args.
        /// </summary>
        [LantavoTraceEntryExit]
        private void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs e)
        {
            try
            {
                if (_disposed) return;
                if (!Initialized) return;
                if (e == null) return;

                int jobItemSubsetsChanged = 0;
                lock (_syncPendingJobs)
                {
                    // The target's category is dropped from the pending queue only when the target
                    // is no longer among the installed printers.
                    if (_pendingJobs.ContainsCategory(e.TargetId) &&
                        !_targetManager.InstalledPrinters.Any(p => p.Id == e.TargetId))
                    {
                        _pendingJobs.RemoveCategory(e.TargetId);
                    }

                    // The cast yields null for a target that is not an installed printer, and that
                    // null is passed on to AdjustWaitingReasons.
                    var installedPrinter = _targetManager.GetTarget(e.TargetId) as LantavoInstalledPrinter;

                    // Jobs with any Open object are skipped, so jobs being edited keep their
                    // waiting reasons.
                    foreach (var jobItem in _pendingJobs.Where(x => x.GetStatuses().HasNo(LantavoProcessingStatuses.Open)))
                    {
                        // The returned counts are summed, so a single changed job is enough to
                        // raise the notifications below.
                        jobItemSubsetsChanged += AdjustWaitingReasons(jobItem, installedPrinter,
                            e.ChangeType, e.TargetId);
                    }
                }

                if (jobItemSubsetsChanged > 0)
                {
                    InformPendingJobsChange();
                    OnPendingJobsWaitingReasonsChanged();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion

        #region HostPrinterSettingChange

        [LantavoTraceEntryExit]
        private void HostPrinterSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only these two host printer properties trigger a recalculation; any other
                // property change does nothing.
                if (e.PropertyName == "MaximumImageLength" || e.PropertyName == "MaximumImageLengthBehavior")
                {
                    var jobItemSubsetChanged = 0;

                    var target = _targetManager.HostPrinter;
                    if (target != null)
                    {
                        lock (_syncPendingJobs)
                        {
                            // Unlike the target-change handler, every pending job is adjusted
                            // here, Open jobs included.
                            foreach (var jobItem in _pendingJobs)
                            {
                                jobItemSubsetChanged += AdjustWaitingReasons(jobItem, target,
                                    LantavoTargetChangeTypes.PrinterSpecificSettings, target.Id);
                            }
                        }
                    }

                    if (jobItemSubsetChanged > 0)
                    {
                        InformPendingJobsChange();
                        OnPendingJobsWaitingReasonsChanged();
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion

        #region SessionManager

        /// <summary>
        /// Checks for Opened Jobs and try to remove waiting For user authentication.
        /// Just for safety, that means no opened already was found...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Never null. (Checked in SessionManager.)</param>
        [LantavoTraceEntryExit]
        private void SessionManager_ClientLogOff(object sender, LantavoClientLogOnOffEventArgs e)
        {
            // Open jobs held by the logged-off client are reverted first, so the session data and
            // authentication waits are rebuilt afterwards from a state without them.
            try
            {
                if (_disposed) return;
                if (!Initialized) return;
                if (e == null) return;

                foreach (var jobId in _openingClientIdByJobId.GetKeys(e.ClientId))
                {
                    UndoOpenJobItem(jobId, e.ClientType);
                }

                RegisterSessionInfos();
                AdjustWaitingForUserAuthenticationForAllPendingJobs();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        [LantavoTraceEntryExit]
        private void SessionManager_ClientLogOn(object sender, LantavoClientLogOnOffEventArgs e)
        {
            // A logon has no disposed or initialized guard; it only refreshes the session data and
            // the authentication waits.
            try
            {
                RegisterSessionInfos();
                AdjustWaitingForUserAuthenticationForAllPendingJobs();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        [LantavoTraceEntryExit]
        public void UndoOpenJobItem(long jobItemId, LantavoClientTypes clientType)
        {
            // The work runs on the thread pool, and the task is handed to WaitNot instead of being
            // awaited by the caller.
            Task.Run(() =>
            {
                // For every client type except the tray notifier, the stored job's statuses are
                // set back to PausedFromOpened.
                if (!clientType.HasFlag(LantavoClientTypes.TrayNotifier))
                {
                    // if open job exist in storage, update/create job from storage correcting status, else create from pending job
                    LantavoJobItem manipulatedStoredJob;
                    UpdateStoredJobItem(jobItemId, ji => ji.SetStatusesPausedFromOpened(), out manipulatedStoredJob, true, false);
                }

                // The opening-client mapping is dropped for all client types, including the tray
                // notifier.
                _openingClientIdByJobId.Remove(jobItemId);

            }).WaitNot("LantavoJobManager.UndoOpenJobItem");
        }

        [LantavoTraceEntryExit]
        private void NotifyHostPrinterQueueStatusChanged()
        {
            var target = _targetManager.HostPrinter;
            if (target != null)
            {
                // A deep clone is edited so the live printer state is changed only through
                // UpdatePrinterStateInfo.
                var printerState = target.PrinterStateInfo.DeepClone();
                if (printerState != null)
                {
                    var printerStateInfo = printerState.PrinterSpecific.PrinterStatePrinterSpecificOpenApi;
                    if (printerStateInfo != null)
                    {
                        // QueueActive is false only when the queue status equals Pause.
                        printerStateInfo.ServerStatus.QueueActive = (PendingJobsQueueStatus != LantavoPendingJobsQueueStatus.Pause);
                    }

                    // The state is pushed even when the OpenApi part is missing; it is then
                    // unchanged apart from being a copy.
                    _targetManager.UpdatePrinterStateInfo(printerState, target.Id, LantavoClientTypes.Server);

                    // update the job manager in the clients
                    _sessionManager.UpdatePrinterAtPrintService(target);
                }
                else
                {
                    LantavoTracer.TraceError("Unable to clone the PrinterStateInfo. Printer state was not properly set.");
                }
            }
        }

        #endregion

        #region CreateJobItemSubset

        private LantavoJobItemSubset CreateJobItemSubsetAndAdjustWaitingReasons(LantavoJobItem jobItem)
        {
            // The waiting reasons are computed on the new subset before the printing time is set
            // from the full job item, so the result is fully populated for the caller.
            var jobItemSubset = new LantavoJobItemSubset(jobItem);
            this.AdjustWaitingReasons(jobItemSubset);
            jobItemSubset.PrintingTime =
                CalculatePrintingTime(jobItem);
            return jobItemSubset;
        }

        #endregion
    }
}
