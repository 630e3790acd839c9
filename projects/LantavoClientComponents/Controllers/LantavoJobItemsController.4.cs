/*
 * Clears the job catalog while saving Copy, Scan and Fax jobs to the transfer manager, and later
 * rebuilds catalog jobs from those backups. It also tracks file interactions as interaction cards,
 * keyed by interaction id. Each card is created for a job key and gets a file index taken under
 * `_jobCatalogLock`; it removes itself when its process synchronizer completes, and its removal
 * releases it as a blocker on every other card. `_jobInfoCatalog` is read and written only under
 * `_jobCatalogLock`, while `_interactionCatalog` is a concurrent dictionary used without that
 * lock. Extended-detection requests and template merging reuse the same card and catalog
 * machinery.
 */
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace De.Lantavo.Client.Common.Controllers
{
    public partial class LantavoJobItemsController : LantavoController, ILantavoJobItemsController
    {
        /// <summary>
        /// Chooses which catalog entries to drop and, when `backupJobs` is set and a transfer
        /// manager exists, which jobs to save first. With printerId 5, a Copy job with files whose
        /// areas all target 5 is saved and kept, while one targeting 7 is neither saved nor kept.
        /// With a null printerId, every entry is dropped.
        /// </summary>
        private void RemoveAllJobInfos(bool backupJobs, long? printerId)
        {
            // The key list is built under the catalog lock, but the removals themselves are handed
            // to the dispatcher helper below.
            lock (_jobCatalogLock)
            {
                var jobKeysToDelete = new List<Guid>();
                if (backupJobs && _jobTransferManager != null)
                {
                    // A null printerId also passes this test, because a null nullable never equals
                    // -1. Only an explicit -1 keeps the existing backup storage.
                    if (printerId != -1)
                    {
                        _jobTransferManager.ClearBackupStorage();
                    }
                    foreach (var kvp in _jobInfoCatalog)
                    {
                        var jobKey = kvp.Key;
                        var jobSubJobInfo = kvp.Value;
                        if (jobSubJobInfo != null && jobSubJobInfo.JobItem != null)
                        {
                            // A Copy or Scan job with files is saved as its JobItem, but only when
                            // no printer is given or every job area targets that printer.
                            if (jobSubJobInfo.JobItem.JobFiles.Any() &&
                                jobSubJobInfo.JobItem.JobType.HasAny(LantavoJobTypes.Copy | LantavoJobTypes.Scan))
                            {
                                if (!printerId.HasValue ||
                                    jobSubJobInfo.JobItem.AllJobAreas().All(ja => ja.TargetId == printerId.Value))
                                {
                                    LantavoTracer.TraceInfo($"Saving job of type {jobSubJobInfo.JobItem.JobType} for transfer (JobKey {jobKey})");
                                    _jobTransferManager.AddJobForTransfer(jobKey, jobSubJobInfo.JobItem);
                                    jobSubJobInfo.JobItem.AdjustOrderIndexes();
                                }
                            }
                            // Scan jobs, and Fax jobs without children, are saved through their
                            // WorkingTemplate under the same key. The template first takes the
                            // item's media size group, so the backup carries the group chosen on
                            // the item.
                            if (jobSubJobInfo.JobItem.JobType.HasAny(LantavoJobTypes.Scan) ||
                                ((jobSubJobInfo.JobItem.JobType.HasAny(LantavoJobTypes.Fax))
                                    && jobSubJobInfo.JobItem.Children.Count() == 0))
                            {
                                LantavoTracer.TraceInfo($"Saving job of type {jobSubJobInfo.JobItem.JobType} for transfer (JobKey {jobKey})");
                                jobSubJobInfo.WorkingTemplate.MediaSizeGroup = jobSubJobInfo.JobItem.MediaSizeGroup;
                                _jobTransferManager.AddJobForTransfer(jobKey, jobSubJobInfo.WorkingTemplate);
                            }
                        }
                        // Entries bound to the given printer survive unless they are Scan jobs.
                        // Scan jobs are always dropped here because they were saved for transfer
                        // above.
                        if (!printerId.HasValue || jobSubJobInfo?.JobItem == null || jobSubJobInfo.TargetId != printerId.Value ||
                            jobSubJobInfo.JobItem.JobType.HasAny(LantavoJobTypes.Scan))
                        {
                            jobKeysToDelete.Add(jobKey);
                        }
                    }
                }
                else
                {
                    foreach (var kvp in _jobInfoCatalog)
                    {
                        var jobKey = kvp.Key;
                        var jobSubJobInfo = kvp.Value;
                        // Without saving, Scan jobs are always kept. Other jobs are kept only when
                        // their TargetId equals the given printerId.
                        if (jobSubJobInfo.JobItem == null ||
                            (!jobSubJobInfo.JobItem.JobType.HasAny(LantavoJobTypes.Scan) &&
                             (!printerId.HasValue || jobSubJobInfo.TargetId != printerId.Value)))
                        {
                            jobKeysToDelete.Add(jobKey);
                        }
                    }
                }

                // Important: RemoveJobInfo must run on the ui-thread, to enable transfer of the kept jobInfos to the print/scan pages.
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    foreach (var key in jobKeysToDelete)
                    {
                        // The two false flags are passed for every key in this bulk removal.
                        RemoveJobInfo(key, false, false);
                    }
                });
            }
        }

        /// <summary>
        /// Polls every 25 ms until a transfer manager is set. It always waits at least once and
        /// never returns if none is ever assigned.
        /// </summary>
        private async Task WaitForJobTransferManagerAsync()
        {
            await Task.Delay(25);
            while (_jobTransferManager == null)
            {
                await Task.Delay(25);
            }
        }

        /// <summary>
        /// Rebuilds a catalog job for each backup job, passing the optional colour change on. It
        /// does nothing when no transfer manager exists.
        /// </summary>
        private void ReconstructJobInfos(bool? changeColorToMono)
        {
            if (_jobTransferManager != null)
            {
                var backupJobs = _jobTransferManager.GetAllBackupJobs();
                foreach (var kvp in backupJobs)
                {
                    DoReconstructJobForTransfer(kvp.Value, kvp.Key, changeColorToMono);
                }
            }
        }

        /// <summary>
        /// Runs on a pool task, so the backup scan and each reconstruction happen off the calling
        /// thread.
        /// </summary>
        private void ReconstructJobInfosForScan()
        {
            if (_jobTransferManager != null)
            {
                Task.Run(() =>
                    {
                        // The filtered list is materialised with ToList before the loop, because
                        // the loop removes entries from the backup.
                        var scanJobs = _jobTransferManager.GetAllBackupJobs().Where(x => x.Value.JobType.HasAny(LantavoJobTypes.Scan)).ToList();
                        foreach (var kvp in scanJobs)
                        {
                            LantavoTracer.TraceInfo("Reconstructing scan job with ID {0}", kvp.Value);
                            DoReconstructJobForTransfer(kvp.Value, kvp.Key, null);
                            // Each scan job is dropped from the backup right after it has been
                            // rebuilt, so a second call does not rebuild it again.
                            RemoveJobFromBackup(kvp.Key,kvp.Value);
                        }
                    }).WaitNot("ReconstructJobInfosForScan");
            }
        }

        /// <summary>
        /// Expects a non-null `_jobTransferManager`, which is used without a check at the end. The
        /// callers above test it first.
        /// </summary>
        private void DoReconstructJobForTransfer(LantavoJobItem backupJobItem, Guid jobKey, bool? changeColorToMono)
        {
            // The Estimate flag is stripped in every case, so the requested job never carries it.
            // For example, Copy|Estimate with changeColorToMono true becomes Copy and then CopyBw.
            var jobType = backupJobItem.JobType & ~(LantavoJobTypes.Estimate);
            if (changeColorToMono.HasValue)
            {
                if (changeColorToMono.Value)
                {
                    // The switch tests the type without Estimate, so only a Copy, Copy1To2 or
                    // Copy2To1 value (or its Bw form) is converted. A type combined with any other
                    // flag keeps the masked type.
                    switch (jobType)
                    {
                        case LantavoJobTypes.Copy:
                            jobType = LantavoJobTypes.CopyBw;
                            break;
                        case LantavoJobTypes.Copy1To2:
                            jobType = LantavoJobTypes.Copy1To2Bw;
                            break;
                        case LantavoJobTypes.Copy2To1:
                            jobType = LantavoJobTypes.Copy2To1Bw;
                            break;
                    }
                }
                else
                {
                    switch (jobType)
                    {
                        case LantavoJobTypes.CopyBw:
                            jobType = LantavoJobTypes.Copy;
                            break;
                        case LantavoJobTypes.Copy1To2Bw:
                            jobType = LantavoJobTypes.Copy1To2;
                            break;
                        case LantavoJobTypes.Copy2To1Bw:
                            jobType = LantavoJobTypes.Copy2To1;
                            break;
                    }
                }
            }

            // Blocks until the server has created a job item of the adjusted type for the same
            // key. The backup's content is then copied into it on the dispatcher, and its own
            // related properties and relationships are kept.
            var jobItem = RequestJobItemAsync(jobKey, jobType, null, null, LantavoTemplateType.SelectedByServer, Guid.Empty, string.Empty).WaitSync();
            if (jobItem != null)
            {
                LantavoDispatcherHelper.RunNormalPriorityAsync(() => jobItem.CopyContentFrom(backupJobItem,LantavoCopyContentMode.KeepNonRelatedPropertiesAndRelationships, true));
            }
            else
            {
                LantavoTracer.TraceError("Could not construct job info!");
            }

            // Scan jobs and Fax-Send jobs also restore the catalog entry's WorkingTemplate, its
            // first job file and its first job area from the backup.
            if (backupJobItem.JobType.HasAny(LantavoJobTypes.Scan) ||
                (backupJobItem.JobType.HasAny(LantavoJobTypes.Fax) && backupJobItem.JobType.HasAny(LantavoJobTypes.Send)))
            {
                var jobInfo = GetJobInfoOrNullByKey(jobKey);
                if (jobInfo?.WorkingTemplate != null)
                {
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    {
                        jobInfo.WorkingTemplate.CopyContentFrom(backupJobItem);
                        // First() expects the backup to hold at least one job file.
                        var jf = backupJobItem.JobFiles.First();
                        LantavoTracer.TraceInfo("Reconstruction scan setting: {0}", jf.ScanSetting.FileFormatOutputSetting);
                        jobInfo.WorkingTemplate.JobFiles.First().CopyContentFrom(jf);
                        var backupJobArea = jf.AllJobAreas()?.FirstOrDefault();
                        // The backup's first area is retargeted to the host printer, when one is
                        // known, before it is copied into the template.
                        if (_targetController.HostPrinter != null && backupJobArea != null)
                        {
                            backupJobArea.TargetId = _targetController.HostPrinter.Id;
                        }
                        if (backupJobArea != null)
                        {
                            jobInfo.WorkingTemplate.AllJobAreas().FirstOrDefault()?.CopyContentFrom(backupJobArea);
                        }
                    });
                }
            }
            // Files the transfer manager still holds for this key are added back to the rebuilt
            // job, and the call blocks until that finishes.
            var filePaths = _jobTransferManager.GetFilesForUpload(jobKey);
            if (filePaths.Any())
            {
                TriggerAddFilesToJobItemAsync(jobKey, jobType, CreateFileInfosFromFilePaths(filePaths)).WaitSync();
            }
        }

        /// <summary>
        /// Only applies after a backup was restored. Pages with a negative OrderIndex get
        /// int.MaxValue, so they sort after all other pages before Reorder runs.
        /// </summary>
        private void ReorderDuringReconstruction(LantavoJobItem jobItem, bool gotBackup)
        {
            if (jobItem != null && gotBackup)
            {
                foreach (var jobPage in jobItem.JobPages.Where(jp=>jp.OrderIndex<0))
                {
                    jobPage.OrderIndex = int.MaxValue;
                }
                jobItem.Reorder();
            }
        }

        /// <summary>
        /// An empty templateId is only logged, and the interaction still starts. Only
        /// ArgumentNullException and OverflowException are caught; any other exception reaches the
        /// caller.
        /// </summary>
        protected virtual void InitiateFileAdding(Guid jobKey, ILantavoFileInfoBasic fileInfo, Guid templateId,
            LantavoJobPage placeholderJobPage, bool doColorDetection)
        {
            if (templateId == Guid.Empty)
            {
                LantavoTracer.TraceError("The templateId for the FileInteraction with the jobKey {0} shouldn't be Guid.Empty.",
                    jobKey);
            }
            try
            {
                var interactionCategory = LantavoInteractionCategory.FileAdd;
                // The category asks for extended detection as well whenever the graphics engine
                // reports it can do detection in the client for this file.
                if (GraphicsEngineProvider != null && GraphicsEngineProvider.CanDoDetectionInClient(fileInfo))
                {
                    interactionCategory = LantavoInteractionCategory.FileAddAndExtendedFileDetection;
                }

                var fileDetectOptions = new LantavoFileDetectionOption(templateId, GetDoDetectColor(doColorDetection));
                // The server names the file's pool copy and the job file's hash by its fingerprint.
                fileInfo.Fingerprint = Guid.NewGuid().ToString();

                // Once the transfer controller has started the interaction, the callback creates
                // the matching FileAdd card with a fresh file index.
                _fileTransferController.InitiateFileInteraction(jobKey, interactionCategory, fileInfo, fileDetectOptions,
                    (cId, iId) =>
                    {
                        CreateInteractionCardWithFileForAdd(cId, iId, placeholderJobPage);
                    });
            }
            catch (ArgumentNullException ane)
            {
                LantavoTracer.TraceExceptionMessageAndType(ane);
            }
            catch (OverflowException oe)
            {
                LantavoTracer.TraceExceptionMessageAndType(oe);
            }
        }

        /// <summary>
        /// Passes no file index, so CreateInteractionCard allocates a new one and marks the
        /// placeholder page. The card has no blockers and no starting task.
        /// </summary>
        protected void CreateInteractionCardWithFileForAdd(Guid? customId, Guid interactionId,
            LantavoJobPage placeholderJobPage)
        {
            CreateInteractionCard(customId, interactionId, LantavoInteractionCategory.FileAdd, null, null, null, placeholderJobPage);
        }

        /// <summary>
        /// customId is the job key into `_jobInfoCatalog`. If it is null or not in the catalog,
        /// only a trace is written and no card is created.
        /// </summary>
        protected void CreateInteractionCard(Guid? customId, Guid interactionId, LantavoInteractionCategory interactionCategory, int? fileIndex, 
            IEnumerable<Guid> blockingInteractions, Func<LantavoProcessSynchronizer<Guid>, Task> startingTask, LantavoJobPage placeholderJobPage = null)
        {
            if (customId != null)
            {
                var customKeyValue = customId.Value;
                bool customIdMatches;
                // Reading and advancing NextFileIndex under the catalog lock gives concurrent adds
                // to one job distinct indexes. With NextFileIndex 3, this card gets 3 and the job
                // info moves on.
                lock (_jobCatalogLock)
                {
                    LantavoJobItemsControllerJobInfo jobInfo;
                    customIdMatches = _jobInfoCatalog.TryGetValue(customKeyValue, out jobInfo);
                    if (customIdMatches && fileIndex == null)
                    {
                        fileIndex = jobInfo.NextFileIndex;
                        jobInfo.IncrementNextFileIndex();
                        // A placeholder page is only updated when an index was allocated here.
                        // Missing settings are created so the page can carry the index and the
                        // Adding status.
                        if (placeholderJobPage != null)
                        {
                            if (placeholderJobPage.PlaceholderSetting == null)
                            {
                                LantavoTracer.TraceThisCannotHappen(
                                    "No PlaceholderSetting within expected placeholder JobPage: {0}", placeholderJobPage);
                                placeholderJobPage.PlaceholderSetting = new LantavoJobPagePlaceholderSetting();
                            }
                            placeholderJobPage.PlaceholderSetting.FileIndex = fileIndex.Value;
                            placeholderJobPage.PlaceholderSetting.SetStatus(LantavoPlaceholderStatus.Adding);
                        }
                    }
                }
                if (customIdMatches)
                {
                    var interactionCard = new LantavoJobItemsControllerInteractionCard(interactionId, interactionCategory, fileIndex.Value, blockingInteractions,
                        startingTask, (processSynchronizer) =>
                        {
                            if (processSynchronizer.ProcessException != null)
                            {
                                LantavoTracer.TraceException(processSynchronizer.ProcessException,
                                    "Reported by the process synchronizer for InteractionID '{0}' subprocess '{1}'.",
                                    interactionId, processSynchronizer.ProcessExceptionOrderNumber);
                            }
                            RemoveInteractionCard(interactionId);
                            return LantavoTaskExtensions.CreateCompletedTask();
                        });
                    
                    AddInteractionCard(interactionCard);
                    // The card is unpaused even if AddInteractionCard rejected it as a duplicate.
                    interactionCard.TrySetProcessPaused(false);
                }
                else
                {
                    LantavoTracer.TraceThisCannotHappen("No JobInfo exists for JobKey '{0}'.", customKeyValue);
                }
            }
            else
            {
                LantavoTracer.TraceThisCannotHappen("There was an interaction without a JobKey, or more precisely with CustomID 'null'.");
            }
        }

        private void AddInteractionCard(LantavoJobItemsControllerInteractionCard interactionCard)
        {
            // TryAdd fails on a duplicate interaction id. The card already stored is kept and the
            // new one is only traced.
            if (!_interactionCatalog.TryAdd(interactionCard.InteractionId, interactionCard))
            {
                LantavoTracer.TraceWarning("The InteractionCard for InteractionID '{0}' could not be added.",
                    interactionCard.InteractionId);
            }
        }

        /// <summary>
        /// Returns false when the id is absent. TryRemove can still fail after ContainsKey if
        /// another thread removed the card in between.
        /// </summary>
        private bool RemoveInteractionCard(Guid interactionId)
        {
            if (!_interactionCatalog.ContainsKey(interactionId))
            {
                LantavoTracer.TraceWarning("The InteractionCard for InteractionID '{0}' could not be found.", interactionId);
                return false;
            }

            LantavoJobItemsControllerInteractionCard removedInteractionCard;
            if (!_interactionCatalog.TryRemove(interactionId, out removedInteractionCard))
            {
                LantavoTracer.TraceWarning("The InteractionCard for InteractionID '{0}' could not be removed.", interactionId);
                return false;
            }
            
            // Every remaining card drops the removed id from its blockers with force, so cards
            // that were waiting on it can proceed.
            foreach (
                var interactionCard in GetInteractionCards(c => true))
            {
                interactionCard.RemoveBlocker(interactionId, force:true);
            }

            return true;
        }

        /// <summary>
        /// Returns false when no card exists for the id or the card rejects the job file.
        /// </summary>
        protected bool SetJobFileForFileInteraction(Guid interactionId, LantavoJobFile jobFile)
        {
            var interactionCard = GetInteractionCardByInteractionId(interactionId);
            return interactionCard != null && interactionCard.SetJobFile(jobFile);
        }

        protected bool AddSubProcessForFileInteraction(Guid interactionId, bool isFinalSubProcess,
            int orderNumber, Action<LantavoJobFile, int> action)
        {
            var interactionCard = GetInteractionCardByInteractionId(interactionId);
            return interactionCard != null && interactionCard.AddSubProcess(isFinalSubProcess, orderNumber, action);
        }

        /// <summary>
        /// A stored null card is treated the same as a missing one and yields null.
        /// </summary>
        private LantavoJobItemsControllerInteractionCard GetInteractionCardByInteractionId(Guid interactionId)
        {
            LantavoJobItemsControllerInteractionCard interactionCard;
            if(!_interactionCatalog.TryGetValue(interactionId, out interactionCard))
            {
                return null;
            }
            if (interactionCard == null)
            {
                LantavoTracer.TraceThisCannotHappen("InteractionCard for the InteractionId '{0}' is null.", interactionId);
                return null;
            }
            return interactionCard;
        }

        /// <summary>
        /// Returns a snapshot array, so callers can iterate while cards are added or removed
        /// concurrently.
        /// </summary>
        private LantavoJobItemsControllerInteractionCard[] GetInteractionCards(
            Func<LantavoJobItemsControllerInteractionCard, bool> predicate)
        {
            return _interactionCatalog.Values.Where(c => predicate.Invoke(c)).ToArray();
        }

        /// <summary>
        /// The category is narrowed to NoJobObjectModifications only when the client can detect and
        /// none of the file's job objects can be changed.
        /// </summary>
        private void RequestExtendedFileSizeDetection(LantavoJobFile jobFile)
        {
            var category = LantavoInteractionCategory.ExtendedFileDetection;
            if (GraphicsEngineProvider != null &&
                GraphicsEngineProvider.CanDoDetectionInClient(jobFile.FileDetail))
            {
                if (!jobFile.AllJobObjects().Any(jo => jo.CanBeChanged))
                {
                    category = LantavoInteractionCategory.ExtendedFileDetectionNoJobObjectModifications;
                }
            }

            // The file is marked Requested even when a request of the same category is already
            // pending.
            jobFile.PreparationStatus = LantavoPreparationStatuses.Requested;

            var interactionCards = GetInteractionCards(c => c.JobFile == jobFile);
            bool categoryAlreadyRequested = interactionCards.Any(c => c.InteractionCategory == category);
            if (!categoryAlreadyRequested)
            {
                // Every existing card for this job file becomes a blocker, so the new detection
                // waits for those interactions to finish.
                var blockingInteractionIds = interactionCards.Select(c => c.InteractionId);
                Guid? customId = null;
                Guid templateId = Guid.Empty;
                // The first catalog entry whose JobItem is the file's job supplies the job key and
                // template. With no match, customId stays null and no card is created.
                lock (_jobCatalogLock)
                {
                    foreach (var kv in _jobInfoCatalog.Where(kv => kv.Value.JobItem == jobFile.JobItem))
                    {
                        customId = kv.Key;
                        templateId = kv.Value.TemplateId;
                        break;
                    }
                }
                var fileDetectOptions = new LantavoFileDetectionOption(templateId, GetDoDetectColor(false));

                var interactionId = Guid.NewGuid();
                // The starting task attaches the job file to the card and then asks the server to
                // run the detection. The file's hash serves as the fingerprint.
                CreateInteractionCard(customId, interactionId, category, (int)jobFile.FileIndex, blockingInteractionIds,
                    processSynchronizer =>
                    {
                        SetJobFileForFileInteraction(interactionId, jobFile);
                        var fileInfo = new LantavoFileInfoBasic(LantavoFileTransferType.FileDetection,
                            jobFile.FileDetail.OriginalFileName, jobFile.FileDetail.FileSizeInBytes,
                            jobFile.OriginalFileName) {Fingerprint = jobFile.FileDetail.HashCode};

                        CommunicationContext.Execute(service => service.ServiceInitiateFileInteraction(interactionId, customId, category,
                             fileInfo, fileDetectOptions),
                             "service.ServiceInitiateFileInteraction(interactionId, customId, category, fileInfo, fileDetectOptions)",
                             "RequestExtendedFileSizeDetection");
                        return LantavoTaskExtensions.CreateCompletedTask();
                    }, null);

                // Adds the opening sub-processes that a normal add would report, so the card's
                // file shows Requested and then WaitingInQueue.
                EmulateInitalFileInteractionSubProcesses(interactionId);
            }
        }

        /// <summary>
        /// Registers two non-final sub-processes, ordered 1 and 2. The first attaches Providers,
        /// resets progress to 0 and sets Requested; the second sets WaitingInQueue. A missing card
        /// makes both calls return false silently.
        /// </summary>
        protected void EmulateInitalFileInteractionSubProcesses(Guid interactionId)
        {
            AddSubProcessForFileInteraction(interactionId, false, 1, (jf, fi) => {
                jf.Providers = Providers;
                jf.PreparationProgress = 0;
                jf.PreparationStatus = LantavoPreparationStatuses.Requested;
            });

            AddSubProcessForFileInteraction(interactionId, false, 2, (jf, fi) => {
                jf.PreparationStatus = LantavoPreparationStatuses.WaitingInQueue;
            });
        }

        private bool GetDoDetectColor(bool doColorDetection)
        {
            // Panel, Window and Uc clients detect colour only when asked; other clients always
            // may. Either way, the DetectColor setting must be on.
            var detectColor = (doColorDetection || !ConnectionController.ClientType.HasAny(LantavoClientTypes.Panel | LantavoClientTypes.Window | LantavoClientTypes.Uc)) && _settingController.Setting.FileFormatSetting.DetectColor;
            // A known host printer overrides the result with its own colour support, so a mono
            // printer always yields false.
            if (detectColor && _targetController.HostPrinter != null)
            {
                detectColor = _targetController.HostPrinter.PrinterDescription.SupportsColor;
            }
            return detectColor;
        }

        /// <summary>
        /// Fetches the latest templates and merges them on a pool task. Any exception is traced and
        /// swallowed, leaving the current templates unchanged.
        /// </summary>
        private async Task UpdateTemplatesViaExecutionHelperAsync()
        {
            try
            {
                var supportedTemplates = await GetLatestTemplatesAsync();
                await Task.Run(() => MergeJobTemplateSubsetList(supportedTemplates));
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
            }
        }

        /// <summary>
        /// A null list empties `_jobTemplates`. Otherwise, entries matched by IdComparer take the
        /// new entry's content in place.
        /// </summary>
        private void MergeJobTemplateSubsetList(IEnumerable<LantavoJobTemplateSubset> newTemplates)
        {
            if (newTemplates == null)
            {
                _jobTemplates.Clear();
            }
            else
            { 
                _jobTemplates.UpdateFrom(newTemplates, LantavoJobTemplateSubset.IdComparer, (entry, other) =>
                {
                    entry.CopyContentFrom(other);
                });
            }
            // Raised after both branches, including after clearing.
            OnJobTemplateSubsetsChanged();
        }

    }
}
