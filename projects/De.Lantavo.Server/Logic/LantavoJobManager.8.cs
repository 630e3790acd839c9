/*
 * Serves as the job manager's debug-dump, stored-queue and status piece. SaveJobTicketDebugInfo
 * copies a job into a per-job debug folder: its ticket, the custom stamp presets it uses, the
 * media folders of printers that supply its media, and its pool files. Stored-queue changes clear
 * the cached clone and post a StoredJobs change flag to every client through
 * InformStoredJobsChanged. GetJobQueueStatus reports count, size and quota state per queue. The
 * static lock objects below guard the shared collections, and Dispose unhooks the event handlers
 * and disposes the timers.
 */
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Linq;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// Handler for a single job with all stamps
    /// </summary>
    public sealed partial class LantavoJobManager : ILantavoJobManager
    {

        #region private fields
        /// <summary>
        /// lock objects
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _jobTicketImportRegex = new System.Text.RegularExpressions.Regex(@"^[0-9]+[.]xml$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        /// <summary>
        /// These locks are static, so they are shared by every instance. Each one guards a single
        /// collection or cached clone, and code must hold the matching lock while reading or
        /// changing that collection.
        /// </summary>
        private static object _syncDatabaseAccess = new object();
        private static object _syncPendingJobs = new object();
        private static object _syncClonedPendingJobs = new object();
        private static object _syncClonedStoredJobs = new object();
        private static object _syncClonedAllFinishedJobs = new object();
        private static object _syncJobHistoryQueue = new object();
        private static object _syncStoredQueue = new object();
        private static object _syncJobsForRecall = new object();

        #endregion

        #region private methods

        #region HotFolder

        /// <summary>
        /// Debug method which will save any job item so that it can be used later on as reference.
        /// </summary>
        /// <param name="jobItem"><see cref="LantavoJobItem"/>-object which should have
        /// all files and the job ticket itself be saved in the debug directory.</param>
        private void SaveJobTicketDebugInfo(LantavoJobItem jobItem)
        {
            // Only IOException is caught. Other exceptions, such as UnauthorizedAccessException or
            // errors raised while serializing, reach the caller.
            try
            {
                // Each job gets its own subfolder, named by its Id in invariant culture, under the
                // configured debug directory.
                string debugDirectory = Path.Combine(_serverSetting.JobTicketDebugDirectory, jobItem.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                string jobTicket = Path.Combine(debugDirectory, jobItem.Id + ".xml");

                // CreateDirectory does nothing if the folder exists, so a second dump of the same
                // job writes into the same folder.
                Directory.CreateDirectory(debugDirectory);
                LantavoXmlManager.SerializeInto(jobTicket, jobItem);

                // Collects the stamp id of every area on every page of every file, cast to int to
                // compare with preset ids. The query is deferred, so it is evaluated again for
                // each preset tested in Contains below.
                IEnumerable<int> stampIds = from x in jobItem.JobFiles
                                        from y in x.JobPages
                                        from z in y.JobAreas
                                        select (int)z.StampId;

                // Keeps only presets of the Custom tag type that the job actually references.
                var customstamps = from x in _stampPresetManager.Presets
                              where stampIds.Contains(x.Id) && x.TagType == LantavoTagType.Custom
                              select x;

                // The CustomStamps folder is created only when at least one custom preset is used.
                // Each preset is written there as "<Id>.xml".
                if (customstamps != null && customstamps.Any())
                {
                    var stampdir = Directory.CreateDirectory(Path.Combine(debugDirectory, "CustomStamps"));

                    foreach (var customstamp in customstamps)
                    {
                        LantavoXmlManager.SerializeInto(Path.Combine(stampdir.FullName, customstamp.Id + ".xml"), customstamp);
                    }
                }

                var mediasUsed = from x in jobItem.JobFiles
                                 from y in x.JobPages
                                 from z in y.JobAreas
                                 select z.MediaIdentifier;

                // Yields one target id per area, so a target named by several areas is visited
                // several times by the loop below.
                var targetedPrinters = from x in jobItem.JobFiles
                                       from y in x.JobPages
                                       from z in y.JobAreas
                                       select z.TargetId;

                // Two media identifiers count as equal here when ValueEquals(right, false) holds.
                var media = new LantavoDelegateComparer<LantavoMediaIdentifier>((left, right) => left.ValueEquals(right, false));

                foreach (var prnId in targetedPrinters)
                {
                    // A target's printers are dumped only if one of its media info subsets matches
                    // a media used by the job and was created by the printer.
                    if (_mediaManager.GetMediaInfoSubsetsByTargetId(prnId).Any( mis => mediasUsed.Contains(mis.Identifier, media) && mis.Creator == LantavoMediaCreator.Printer ))
                        foreach (var printer in _targetManager.GetPrintersForTargetId(prnId))
                        {
                            // Copies the folder that contains the printer template's media path
                            // into a same-named subfolder of the debug folder.
                            var di = Directory.GetParent(printer.Template.MediaPath);
                            LantavoNewTools.Copy(di, Path.Combine(debugDirectory, di.Name), true, true);
                        }
                }

                foreach (var jobFile in jobItem.JobFiles)
                {
                    // Pool files are copied by file name only. If a file with that name already
                    // exists, File.Copy throws IOException, which the catch below logs, and the
                    // remaining copies are skipped.
                    File.Copy(jobFile.FileDetail.FilePoolFileName, Path.Combine(debugDirectory, Path.GetFileName(jobFile.FileDetail.FilePoolFileName)));
                }

            }
            catch (IOException ex)
            {
                LantavoTracer.TraceException(ex);
            }

        }

        #endregion

        #region Other stuff

        /// <summary>
        /// Informs all clients that the stored queue may have changed.
        /// </summary>
        private void CheckStoredJobsQuota()
        {
            // Performs no quota check of its own; it only clears the cached clone and notifies
            // clients.
            InformStoredJobsChanged();
        }

        /// <summary>
        /// Triggered to initialize the stored queue.
        /// </summary>
        /// <param name="storedJobItems">List of <see cref="LantavoJobItem"/>s which
        /// should be added to the stored queue.</param>
        [LantavoTraceEntryExit]
        private void InitializeStoredQueue(List<LantavoJobItem> storedJobItems)
        {
            // Null entries are skipped, and each item is appended as a subset with no duplicate
            // check.
            lock (_syncStoredQueue)
            {
                for (int i = 0; i < storedJobItems.Count; i++)
                {
                    LantavoJobItem jobItem = storedJobItems[i];
                    if (jobItem != null)
                    {
                        _storedQueue.Add(new LantavoJobItemSubset(jobItem));
                    }
                }
            }
            // The notification is sent after the stored-queue lock is released, so client
            // notification never runs while that lock is held.
            InformStoredJobsChanged();
        }

        /// <summary>
        /// Triggered to informs all clients about new information in the
        /// stored queue.
        /// </summary>
        private void InformStoredJobsChanged()
        {
            lock (_syncClonedStoredJobs)
            {
                // Drops the cached clone of the stored jobs under its own lock.
                _clonedStoredJobs = null;
            }
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.StoredJobs);
        }

        #endregion

        #endregion

        #region Public methods

        /// <summary>
        /// Retrieves all stored jobs.
        /// </summary>
        /// <returns>Job items which are stored in the stored queue.</returns>
        [LantavoTraceEntryExit]
        public IEnumerable<LantavoJobItemSubset> RetrieveStoredJobs()
        {
            // The disposed check comes first, so a disposed instance throws
            // ObjectDisposedException even if it was never initialized.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }
            lock (_syncStoredQueue)
            {
                // Copies the queue while the lock is held, so callers can enumerate the result
                // without holding the lock while the queue changes.
                return _storedQueue.ToList();
            }
        }

        /// <summary>
        /// Checks if there are any active areas for a specific printer
        /// </summary>
        /// <param name="printer"></param>
        /// <returns></returns>
        public bool AreAnyActiveJobsForPrinterAvailable(LantavoInstalledPrinter printer)
        {
            // The result stays false when the pending jobs are null, the printer is null, or the
            // pending queue has the Pause flag set.
            bool anyActiveAreas = false;
            var pendingJobs = RetrievePendingJobs();
            if (pendingJobs != null)
            {
                if (printer != null && !PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.Pause))//When printer is for example removed -> quick return and false
                {
                    foreach (var job in pendingJobs)
                    {
                        // An area counts as active when any of its panels holds any object whose
                        // status has Waiting or Processing set, and the area's TargetId equals
                        // printer.Id. The loop stops at the first job with such an area.
                        if (job.AllJobAreaSubsets().Where(x => x.JobPanelSubsets.Any(
                            jobPanelSubset => jobPanelSubset.JobObjectSubsets.Any(
                                jobObjectSubset => jobObjectSubset.Status.HasAny(LantavoProcessingStatuses.Waiting | LantavoProcessingStatuses.Processing) )))
                            .Any(x => x.TargetId == printer.Id))
                        {
                            anyActiveAreas = true;
                            break;
                        }
                    }
                    // This is logged only when the printer is not null and the queue is not
                    // paused.
                    LantavoTracer.TraceInfo($"ActiveAreas for printer {(anyActiveAreas ? "found" : "not found")}");
                }
            }
            return anyActiveAreas;
        }

        [LantavoTraceEntryExit]
        public void Dispose()
        {
            // Runs the managed cleanup, then suppresses finalization, because nothing is left for
            // a finalizer to do.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Retrieves status information about queues.
        /// </summary>
        /// <param name="queue">Job queue which should be checked.</param>
        /// <returns>Status information about the requested queue.</returns>
        public LantavoJobQueueStatus GetJobQueueStatus(LantavoJobQueue queue)
        {
            LantavoJobQueueStatus queueStatus = new LantavoJobQueueStatus();
            switch (queue)
            {
                case LantavoJobQueue.Queue:
                    lock (_syncPendingJobs)
                    {
                        // The pending queue is always reported as within quota.
                        queueStatus.NumberOfJobs = _pendingJobs.Count();
                        queueStatus.TotalFileSize = _pendingJobs.SelectMany(x => x.JobFileSubsets).Sum(y => y.FileSizeInBytes);
                        queueStatus.QueueOverQuota = false;
                    }
                    break;
                case LantavoJobQueue.HistoryQueue:
                    lock (_syncJobHistoryQueue)
                    {
                        queueStatus.NumberOfJobs = _jobHistoryQueue.Count();
                        queueStatus.TotalFileSize = _jobHistoryQueue.SelectMany(x => x.JobItemSubset.JobFileSubsets).Sum(y => y.FileSizeInBytes);
                        // QueueSize is in gigabytes. A value of 0 always counts as over quota. For
                        // example, QueueSize 2 gives a limit of 2 × 1024³ = 2,147,483,648 bytes.
                        // The 1024L factors make the product long, so it cannot overflow int.
                        queueStatus.QueueOverQuota = _serverSetting.SystemSetting.HistoryQueueSetting.QueueSize == 0 || queueStatus.TotalFileSize > (_serverSetting.SystemSetting.HistoryQueueSetting.QueueSize * 1024L * 1024L * 1024L);

                        if (_serverSetting.SystemSetting.HistoryQueueSetting.PurgeByJobCountEnabled)
                        {
                            // The count limit is ORed into the size result. With
                            // MaximumNumberOfJobs 100, a queue of 100 jobs is already over quota.
                            queueStatus.QueueOverQuota |= (queueStatus.NumberOfJobs >= _serverSetting.SystemSetting.HistoryQueueSetting.MaximumNumberOfJobs);
                        }
                    }
                    break;
                case LantavoJobQueue.StoredJobsQueue:
                    lock (_syncStoredQueue)
                    {
                        queueStatus.NumberOfJobs = _storedQueue.Count();
                        queueStatus.TotalFileSize = _storedQueue.SelectMany(x => x.JobFileSubsets).Sum(y => y.FileSizeInBytes);
                        // The stored queue follows the same rule, using StoredQueueSize and
                        // MaximumNumberOfStoredJobs, which are also read from HistoryQueueSetting.
                        queueStatus.QueueOverQuota = _serverSetting.SystemSetting.HistoryQueueSetting.StoredQueueSize == 0 || queueStatus.TotalFileSize > (_serverSetting.SystemSetting.HistoryQueueSetting.StoredQueueSize * 1024L * 1024L * 1024L);

                        if (_serverSetting.SystemSetting.HistoryQueueSetting.StoredJobsQuotaByCountEnabled)
                        {
                            queueStatus.QueueOverQuota |= (queueStatus.NumberOfJobs >= _serverSetting.SystemSetting.HistoryQueueSetting.MaximumNumberOfStoredJobs);
                        }
                    }
                    break;
                default:
                    // Any queue value other than the three handled above throws.
                    throw new ArgumentOutOfRangeException(nameof(queue));
            }
            return queueStatus;
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Cleanup runs only once, guarded by _disposed. When disposing is false, only the flag is
        /// set.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Dispose of allocated resources.
                if (disposing)
                {
                    // Each event source is unsubscribed only if it is set, so disposing an
                    // instance whose fields were never assigned does not throw here.
                    if (_targetManager != null)
                    {
                        _targetManager.TargetChanged -= TargetManager_TargetChanged;
                    }
                    if (_sessionManager != null)
                    {
                        _sessionManager.ClientLogOff -= SessionManager_ClientLogOff;
                        _sessionManager.ClientLogOn -= SessionManager_ClientLogOn;
                    }
                    if (_serverSetting!=null)
                    {
                        _serverSetting.SystemSetting.HostPrinterSetting.PropertyChanged -= HostPrinterSetting_PropertyChanged;
                        _serverSetting.SystemSetting.HistoryQueueSetting.PropertyChanged -= HistoryQueueSetting_PropertyChanged;
                    }
                    if (_userAccountingManager != null)
                    {
                        _userAccountingManager.SettingChanged -= UserAccountingManager_SettingChanged;
                    }
                    if (_pendingJobs != null)
                    {
                        _pendingJobs.CollectionChanged -= PendingJobs_CollectionChanged;
                    }

                    _jobTicketImportTimer?.Dispose();
                    if (_initializationThreadTimer != null)
                    {
                        _initializationThreadTimer.Dispose();
                        _initializationThreadTimer = null;
                    }
                    // Both initialization fields are set to null after disposal, so they are not
                    // disposed twice.
                    if (_initializationThread != null)
                    {
                        _initializationThread.Dispose();
                        _initializationThread = null;
                    }
                }

                // Indicate Dispose has been called.
                _disposed = true;
            }
        }
        #endregion
    }
}
