/*
 * Keeps backup copies of job items and tracks the source files those jobs need. Missing files are
 * requested through a file transfer controller, and received downloads go into a Download folder
 * under the client temp directory. The instance registers itself as download acceptor for job and
 * preview transports, so the controller calls GetDownloadPath for a target path and later
 * InformDownloadFinished to report the result. Two concurrent maps hold the shared state:
 * fingerprints to backup paths (empty while awaited), and download interaction ids to
 * fingerprints; DownloadPending is recomputed from both. RegisterFileTransferController must be
 * called before AddJobForTransfer, which otherwise throws.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoJobTransferManager : ILantavoJobTransferManager, ILantavoDownloadAcceptor, INotifyPropertyChanged, ILantavoPreviewSourceProvider
    {
        /// <summary>
        /// Subfolder name combined with the client temp directory to build _storageFolder; all
        /// top-level files in it are deleted at construction.
        /// </summary>
        private const string LOCAL_STORAGE_FOLDER = "Download";
        private readonly string _storageFolder;
        private readonly ILantavoFileSystemFactory _fileSystemFactory;
        /// <summary>
        /// Set only by RegisterFileTransferController; the controller given to the constructor is
        /// used there just for registration and is not stored here.
        /// </summary>
        private ILantavoFileTransferController _fileTransferController;

        public const string DownloadPendingPropertyName = "DownloadPending";
        private bool _downloadPending;

        public bool DownloadPending
        {
            get => _downloadPending;
            set
            {
                // Raises PropertyChanged only on an actual change, so recomputing the same value
                // in InformDownloadFinished notifies nobody.
                if (value != _downloadPending)
                {
                    _downloadPending = value;
                    OnPropertyChanged(DownloadPendingPropertyName);
                }
            }
        }

        // Key: Fingerprint of the original ressource
        // Value: Originally empty or the filename or path of the backup on the local storage folder
        private readonly ConcurrentDictionary<string, string> _backupNonLocalFiles = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Deep clones of job items keyed by job key; entries are replaced by AddJobForTransfer and
        /// removed by TryRemoveJobFromBackup or the parameterless ClearBackupStorage.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoJobItem> _backupJobItemCatalog = new ConcurrentDictionary<Guid, LantavoJobItem>();

        // Key:Uploadid; value:fingerprint
        private ConcurrentDictionary<Guid, string> _activeDownloads = new ConcurrentDictionary<Guid, string>();
        // Key: Custom id, used in file info request; 
        // Value: job file from current selection
        private Dictionary<Guid, LantavoJobFile> _pendingUploads = new Dictionary<Guid, LantavoJobFile>();

        /// <summary>
        /// Validates all three dependencies, hooks this instance into the transfer controller and
        /// providers, then prepares the storage folder.
        /// </summary>
        public LantavoJobTransferManager(ILantavoFileSystemFactory fileSystemFactory, ILantavoFileTransferController fileTransferController, ILantavoProviders providers)
        {
            if (fileSystemFactory == null)
            {
                throw new ArgumentNullException(nameof(fileSystemFactory));
            }

            if (fileTransferController == null)
            {
                throw new ArgumentNullException(nameof(fileTransferController));
            }

            if (providers == null)
            {
                throw new ArgumentNullException(nameof(providers));
            }

            _fileSystemFactory = fileSystemFactory;

            // Both categories are routed to this instance, which is why GetDownloadPath and
            // InformDownloadFinished switch on the same two values.
            fileTransferController.RegisterDownloadAcceptor(LantavoInteractionCategory.LantavoJobTransport, this);
            fileTransferController.RegisterDownloadAcceptor(LantavoInteractionCategory.LantavoPreviewFileTransport, this);
            providers.PreviewSourceProvider = this;

            _storageFolder = Path.Combine(LantavoClientSetting.TempDirectoryPath, LOCAL_STORAGE_FOLDER);
            if (Directory.Exists(_storageFolder))
            {
                // Leftover downloads from an earlier run are deleted; only files directly in the
                // folder are enumerated, and a failure on any file stops the loop and is only
                // traced, so construction still succeeds.
                try
                {
                    Directory.EnumerateFiles(_storageFolder).ToList().ForEach(f => File.Delete(f));
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceWarning("Failed to delete all files in folder {0}, Exception {1}", _storageFolder, ex.MessageAndType());
                }
            }
            else
            {
                // Created when absent so that GetDownloadPath can write into it.
                Directory.CreateDirectory(_storageFolder);
            }
        }

        /// <summary>
        /// Requests every job file that exists neither at its original path nor at a download path,
        /// records it as awaited, then stores a deep clone under jobKey. Example: with file A
        /// present on disk and file B missing with no download path, only B's hash code is sent,
        /// DownloadPending becomes true and B's hash is added with an empty value.
        /// </summary>
        public void AddJobForTransfer(Guid jobKey, LantavoJobItem jobItem)
        {
            LantavoJobItem backupJobItem;
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }

            // The check runs before the plot-streaming test, so it applies to every job type.
            if (_fileTransferController == null)
            {
                throw new InvalidOperationException("file transfer controller not registered yet");
            }
            // Plot-streaming jobs request no files and leave DownloadPending and the awaited map
            // unchanged.
            if (!jobItem.JobType.HasFlag(LantavoJobTypes.PlotStreaming))
            {
                var fileNameChecks = jobItem.JobFiles.Where(x => !_fileSystemFactory.CreateFileInfo(x.OriginalFileName).Exists && string.IsNullOrEmpty(x.FileDetail.DownloadFilePath)).Select(x => x.FileDetail.HashCode);

                DownloadPending = fileNameChecks.Any();
                foreach (var fileName in fileNameChecks)
                {
                    // An empty value marks the fingerprint as awaited; GetDownloadPath later
                    // replaces it with the target path.
                    _backupNonLocalFiles[fileName] = string.Empty;
                }

                // No custom id is passed, so InformDownloadFinished handles these downloads by
                // fingerprint through _activeDownloads rather than through _pendingUploads.
                _fileTransferController.RequestFileUpload(null, LantavoInteractionCategory.LantavoJobTransport, fileNameChecks, true, true);
            }

            // Order indexes are adjusted on the live item before cloning, so the backup carries
            // the same indexes.
            jobItem.AdjustOrderIndexes();

            backupJobItem = jobItem.DeepClone();
            // Some references are getting lost during deepclone, so make sure all providers within the cloned ojbect are set to the original ones.
            backupJobItem.SetProvidersRecursively(jobItem.Providers);
            // Indexer assignment replaces any earlier backup under the same key without clearing
            // that backup's downloads.
            _backupJobItemCatalog[jobKey] = backupJobItem;
        }

        public bool TryGetJobForBackup(Guid jobKey, out LantavoJobItem jobItem)
        {
            return _backupJobItemCatalog.TryGetValue(jobKey, out jobItem);
        }

        /// <summary>
        /// On success also removes the removed job's fingerprints from the backup map and deletes
        /// their downloaded copies in the storage folder.
        /// </summary>
        public bool TryRemoveJobFromBackup(Guid jobKey)
        {
            LantavoJobItem job;
            var success = _backupJobItemCatalog.TryRemove(jobKey, out job);
            if (success)
            {
                ClearBackupStorage(job);
            }

            return success;
        }

        /// <summary>
        /// Uses each job file's HashCode as fingerprint; since the map is keyed by fingerprint, an
        /// entry shared with another backed-up job is cleared for that job too.
        /// </summary>
        public void ClearBackupStorage(LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }

            ClearBackupDownloads(jobItem.JobFiles.Select(x => x.HashCode));
        }

        /// <summary>
        /// Clears only the job catalog; fingerprint entries and downloaded files in the storage
        /// folder stay in place.
        /// </summary>
        public void ClearBackupStorage()
        {
            _backupJobItemCatalog.Clear();
        }

        public IEnumerable<KeyValuePair<Guid, LantavoJobItem>> GetAllBackupJobs()
        {
            // Returns a list snapshot, so callers can enumerate it while the catalog changes.
            return _backupJobItemCatalog.ToList();
        }

        /// <summary>
        /// Builds the path list for a backed-up job in FileIndex order, skipping files without
        /// FileDetail; an unknown job key yields an empty list.
        /// </summary>
        public IEnumerable<string> GetFilesForUpload(Guid jobKey)
        {
            var downloadList = new List<string>();

            LantavoJobItem jobItem;
            if (_backupJobItemCatalog.TryGetValue(jobKey, out jobItem))
            {
                foreach (var jobFile in jobItem.JobFiles.OrderBy(jf => jf.FileIndex).Where(x => x.FileDetail != null))
                {
                    var ret = string.Empty;
                    // A backup map entry wins over the job's own paths, even while it is still the
                    // empty awaited marker; otherwise DownloadFilePath is preferred over
                    // OriginalFileName. Example: a hash mapped to the storage folder's {id}.pdf
                    // yields that path, while an unmapped file with no download path yields its
                    // original name.
                    if (!_backupNonLocalFiles.TryGetValue(jobFile.HashCode, out ret))
                    {
                        if (!string.IsNullOrEmpty(jobFile.FileDetail.DownloadFilePath))
                        {
                            ret = jobFile.FileDetail.DownloadFilePath;
                        }
                        else
                        {
                            ret = jobFile.OriginalFileName;
                        }
                    }

                    downloadList.Add(ret);
                }
            }

            return downloadList;
        }

        public void RegisterFileTransferController(ILantavoFileTransferController fileTransferController)
        {
            _fileTransferController = fileTransferController;
        }

        /// <summary>
        /// Called by the transfer controller to learn where to write an incoming file; returns null
        /// when no file info is given or the target file cannot be deleted.
        /// </summary>
        public Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic)
        {
            switch (interactionCategory)
            {
                case LantavoInteractionCategory.LantavoJobTransport:
                case LantavoInteractionCategory.LantavoPreviewFileTransport:
                {
                    if (fileInfoBasic == null)
                    {
                        return null;
                    }

                    // Links the interaction id to the fingerprint so InformDownloadFinished can
                    // find it; TryAdd keeps the first mapping if the same id arrives twice.
                    _activeDownloads.TryAdd(interactionId, fileInfoBasic.Fingerprint);

                    // Naming by interaction id keeps concurrent downloads apart while keeping the
                    // extension. Example: id {id} and FullPath plan.pdf give {storage
                    // folder}\{id}.pdf.
                    var destinationPath = Path.Combine(_storageFolder, interactionId + Path.GetExtension(fileInfoBasic.FullPath));
                    try
                    {
                        // File.Delete does not fail on a missing file, so only a file that cannot
                        // be removed ends the method here with null.
                        File.Delete(destinationPath);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return null;
                    }

                    // Replaces the empty awaited marker with the target path, so GetFilesForUpload
                    // returns it while the download still runs.
                    _backupNonLocalFiles[fileInfoBasic.Fingerprint] = destinationPath;

                    // Preview downloads also write the path into the job file that
                    // DownloadSourceForJobFile registered under the custom id.
                    if(interactionCategory == LantavoInteractionCategory.LantavoPreviewFileTransport)
                    {
                        if(customId.HasValue)
                        {
                            LantavoJobFile jobFile;
                            _pendingUploads.TryGetValue(customId.Value, out jobFile);
                            if(jobFile != null)
                            {
                                jobFile.FileDetail.DownloadFilePath = destinationPath;
                            }
                            else
                            {
                                LantavoTracer.TraceWarning("Can't set download file path, because the job file for the custom id {0} is null.", customId.Value);
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Can't set download file path, because the custom id is null.");
                        }
                    }
                    return new Tuple<string, bool>(destinationPath, false);
                }
            }

            // Other categories go to the shared unhandled-category helper.
            return this.GetDownloadPathUnhandled(interactionCategory);
        }

        /// <summary>
        /// Completes a download started through GetDownloadPath and returns true for the two
        /// handled categories.
        /// </summary>
        public bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath)
        {
            switch (interactionCategory)
            {
                case LantavoInteractionCategory.LantavoJobTransport:
                case LantavoInteractionCategory.LantavoPreviewFileTransport:
                    {                       
                        
                        if(interactionCategory == LantavoInteractionCategory.LantavoJobTransport)
                        {
                            // Throws InvalidOperationException if GetDownloadPath never recorded
                            // this interaction id.
                            var fingerprint = GetFingerprint(interactionId);

                            // A reported final path overrides the temporary target path.
                            if (finalFilePath != null)
                            {
                                _backupNonLocalFiles[fingerprint] = finalFilePath;
                            }

                            // A canceled download drops the fingerprint entirely, so it no longer
                            // counts as awaited and GetFilesForUpload falls back to the job file's
                            // own paths.
                            if (canceled)
                            {
                                string target;
                                _backupNonLocalFiles.TryRemove(fingerprint, out target);
                            }

                            RemoveFromActiveDownloads(interactionId);

                            // Stays true while any fingerprint is still awaited or any download is
                            // active. Example: with two files requested and one finished, the
                            // other is either still empty or in _activeDownloads, so
                            // DownloadPending remains true.
                            DownloadPending = _backupNonLocalFiles.Values.Any(x => string.IsNullOrEmpty(x)) || _activeDownloads.Any();

                        }
                        else
                        {
                            // Preview!
                            if (customId.HasValue)
                            {
                                // The pending entry is removed whatever the outcome, so each
                                // custom id completes once.
                                LantavoJobFile jobFile = null;
                                _pendingUploads.TryGetValue(customId.Value, out jobFile);
                                _pendingUploads.Remove(customId.Value);
                                if (jobFile != null)
                                {
                                    if (!String.IsNullOrWhiteSpace(finalFilePath))
                                    {
                                        jobFile.FileDetail.DownloadFilePath = finalFilePath;
                                    }

                                    // Resets the flag set by DownloadSourceForJobFile whether or
                                    // not a final path arrived.
                                    jobFile.FileDetail.DownloadingSourceFile = false;
                                }
                                else
                                {
                                    LantavoTracer.TraceWarning("Can't set final file path, because there is no job file for the custom id {0}", customId.Value);
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceWarning("Can't set final file path, because the custom id is null.");
                            }

                            RemoveFromActiveDownloads(interactionId);
                        }
                        return true;
                    }
                
            }

            return this.InformDownloadFinishedUnhandled(interactionCategory);
        }

        /// <summary>
        /// Requests one job file's source through the preview transport, tagging it with a fresh
        /// custom id so GetDownloadPath and InformDownloadFinished can find the job file again.
        /// </summary>
        public void DownloadSourceForJobFile(LantavoJobFile jobFile)
        {
            if (jobFile == null)
            {   
                throw new ArgumentNullException(nameof(jobFile));
            }

            var tempId = Guid.NewGuid();
            _pendingUploads.Add(tempId, jobFile);

            // Cleared again in InformDownloadFinished when the preview download completes.
            jobFile.FileDetail.DownloadingSourceFile = true;

            _fileTransferController.RequestFileUpload(tempId, LantavoInteractionCategory.LantavoPreviewFileTransport, new List<string> { jobFile.FileDetail.HashCode }, true, true);
        }

        public bool ContainsBackupJob(Guid jobKey)
        {
            return _backupJobItemCatalog.ContainsKey(jobKey);
        }

        /// <summary>
        /// Removes each fingerprint from the backup map and deletes its file only when its
        /// directory equals the storage folder, leaving paths elsewhere, such as original files,
        /// untouched.
        /// </summary>
        private void ClearBackupDownloads(IEnumerable<string> fingerPrints)
        {
            foreach (var fingerPrint in fingerPrints)
            {
                string tmpFile;
                if (_backupNonLocalFiles.TryRemove(fingerPrint, out tmpFile))
                {
                    if (!string.IsNullOrEmpty(tmpFile) && Path.GetDirectoryName(tmpFile) == _storageFolder)
                    {
                        try
                        {
                            // Only LantavoOperationFailedException is caught and traced; other
                            // exceptions reach the caller.
                            LantavoNewTools.SecureOrNormalDeleteFile(tmpFile, false);
                        }
                        catch (LantavoOperationFailedException ex)
                        {
                            LantavoTracer.TraceWarning("Could not delete {0}, Exception: {1}", tmpFile, ex.MessageAndType());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a download interaction id back to the fingerprint recorded by GetDownloadPath.
        /// </summary>
        private string GetFingerprint(Guid uploadId)
        {
            string fingerprint;
            if (_activeDownloads.TryGetValue(uploadId, out fingerprint))
            {
                return fingerprint;
            }

            throw new InvalidOperationException("Upload Id not found in active downloads.");
        }

        [LantavoTraceEntryExit]
        private void RemoveFromActiveDownloads(Guid uploadId)
        {
            string tmp;
            _activeDownloads.TryRemove(uploadId, out tmp);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged.Raise(this, e);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
