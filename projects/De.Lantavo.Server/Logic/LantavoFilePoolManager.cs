/*
 * Deletes files in the file pool directory that no pending, finished or stored job refers to. The
 * constructor subscribes three handlers to the job manager's queue-initialized events. Each
 * handler sets its own flag and calls TryRemoveOrphanedFiles, which runs the cleanup only once all
 * three flags are set. RemoveOrphanedFiles is also public and can be called directly. Initialize
 * must be called once before CombinePathWithFileName, which joins the pool directory with a file
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// Class for managing Files in Filepool Directory.
    /// </summary>
    public sealed class LantavoFilePoolManager : ILantavoFilePoolManager
    {
        /// <summary>
        /// Set only by Initialize. CombinePathWithFileName throws until it is true, and a second
        /// Initialize call throws once it is true.
        /// </summary>
        private bool _initialized;
        private readonly String _filePoolDirectoryPath;
        private ILantavoJobManager _jobManager;
        private LantavoServerSetting _serverSetting;
        /// <summary>
        /// These three flags are set by the matching event handlers and are never cleared. Once all
        /// three are true, every later queue event triggers another full cleanup pass.
        /// </summary>
        private bool _historyQueueInitialized;
        private bool _storedQueueInitialized;
        private bool _pendingQueueInitialized;

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="settingManager">Instance of ILantavoSettingManager. Must not be null.</param>
        /// <param name="jobManager">Instance of ILantavoJobManager. Must not be null.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="settingManager"/> or <paramref name="jobManager"/> is null.</exception>
        [Inject]
        [LantavoTraceEntryExit]
        public LantavoFilePoolManager(ILantavoSettingManager settingManager, ILantavoJobManager jobManager)
        {
            if (settingManager == null) throw new ArgumentNullException("settingManager");
            if (jobManager == null) throw new ArgumentNullException("jobManager");
            _serverSetting = settingManager.ServerSetting;
            _filePoolDirectoryPath = settingManager.ServerSetting.FilePoolDirectory;
            _jobManager = jobManager;
            _jobManager.PendingQueueInitialized += JobManager_PendingQueueInitialized;
            _jobManager.HistoryQueueInitialized += JobManager_HistoryQueueInitialized;
            _jobManager.StoredQueueInitialized += JobManager_StoredQueueInitialized;
            _initialized = false;
        }

        /// <summary>
        /// Marks the manager as initialized.
        /// </summary>
        public void Initialize()
        {
            // Initialize may succeed only once; calling it again throws instead of silently
            // re-initializing.
            if (_initialized)
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonAlreadyInitialized, GetType().FullName));
            _initialized = true;
            return;
        }

        /// <summary>
        /// combines the filepool directory path with the file path.
        /// </summary>
        /// <param name="fileNamePath">file path</param>
        /// <returns></returns>
        public String CombinePathWithFileName(String fileNamePath)
        {
            // Precondition: Initialize must have run first, otherwise this throws
            // InvalidOperationException.
            if (!_initialized)
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));

            return LantavoNewTools.CombinePathWithFileName(_filePoolDirectoryPath, fileNamePath);
        }

        [LantavoTraceEntryExit]
        public void RemoveOrphanedFiles()
        {
            // Collects the file subsets of pending, finished and stored jobs, so a file referenced
            // by any one of them is kept.
            var allSubsets = new List<LantavoJobFileSubset>();
            allSubsets.AddRange(_jobManager.RetrievePendingJobs().SelectMany(x => x.JobFileSubsets));
            allSubsets.AddRange(_jobManager.RetrieveAllFinishedJobs().SelectMany(x => x.JobFileSubsets));
            allSubsets.AddRange(_jobManager.RetrieveStoredJobs().SelectMany(x => x.JobFileSubsets));
            // Distinct collapses shared references: two jobs that use the same pool file
            // contribute one entry.
            var usedFiles = allSubsets.Select(x => x.FilePoolFileName).Distinct().ToList();
            var files = System.IO.Directory.EnumerateFiles(_filePoolDirectoryPath).ToList();
            // A file counts as orphaned when no referenced name equals its enumerated path,
            // ignoring case. For example, with 10 files in the pool of which 7 match, 3 are
            // deleted. Directory.EnumerateFiles without options lists only the top-level
            // directory, so subfolders are not scanned.
            var orphanedFiles = files.Where(x => !usedFiles.Any(y => string.Equals(x, y,StringComparison.OrdinalIgnoreCase))).ToList();
            LantavoTracer.TraceInfo("Deleting {0} orphaned files out of {1} files in pool", orphanedFiles.Count, files.Count);
            foreach (var file in orphanedFiles)
            {
                try
                {
                    // The history queue setting decides between secure shredding and a normal
                    // delete.
                    LantavoNewTools.SecureOrNormalDeleteFile(file, _serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);
                }
                catch (LantavoOperationFailedException e)
                {
                    // A failed delete is traced and skipped so the remaining orphans still get
                    // removed; only LantavoOperationFailedException is caught here.
                    LantavoTracer.TraceExceptionMessageAndType(e.InnerException ?? e, "Error deleting file {0}", file);
                }
            }
        }

        private void TryRemoveOrphanedFiles()
        {
            // Cleanup waits for all three queues. Run earlier, it would treat files of jobs in a
            // not-yet-loaded queue as unused and delete them.
            if (_storedQueueInitialized
                && _historyQueueInitialized
                && _pendingQueueInitialized)
            {
                RemoveOrphanedFiles();
            }
        }

        /// <summary>
        /// Each handler catches and traces every exception from the cleanup, so a failure such as
        /// an enumeration error does not propagate to the code raising the event.
        /// </summary>
        private void JobManager_HistoryQueueInitialized(object sender, EventArgs e)
        {
            try
            {
                _historyQueueInitialized = true;
                TryRemoveOrphanedFiles();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobManager_PendingQueueInitialized(object sender, EventArgs e)
        {
            try
            {
                _pendingQueueInitialized = true;
                TryRemoveOrphanedFiles();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobManager_StoredQueueInitialized(object sender, EventArgs e)
        {
            try
            {
                _storedQueueInitialized = true;
                TryRemoveOrphanedFiles();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
