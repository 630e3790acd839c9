/*
 * Keeps the client's view of job items in step with the service. It requests new or existing jobs,
 * submits and closes them, and holds each job in two catalogs keyed by job key: _jobInfoCatalog
 * and _jobItemCatalog. A request first registers an entry with a fresh custom id under
 * _jobCatalogLock and then asks the service to build or open the job. RequestJobItemAsync polls
 * that entry until its custom id changes, and AddOrUpdateJobInfo stores whatever item arrives.
 * Removal retires the working template, closes reopened jobs and cancels pending preview, size
 * detection and interaction-card work for the dropped files. Change events are raised only after
 * the lock is released.
 */
#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.Model;

#endregion

namespace De.Lantavo.Client.Common.Controllers
{
#pragma warning disable 618

    /// <summary>
    ///     Describes the properties for the LantavoJobItemsController class
    /// </summary>
    public partial class LantavoJobItemsController : LantavoController, ILantavoJobItemsController
    {
        #region Methods

        /// <summary>
        /// Returns true whenever the transfer manager holds a backup for jobKey, even if nothing
        /// could be copied. The target file is matched by FileIndex; the callback traces if several
        /// backup files share the index. Pages are matched by PageIndex, and for each matched page
        /// only the first area, panel and object are restored.
        /// </summary>
        private bool CopyContentFromBackup(Guid jobKey, int fileIndex, LantavoJobFile jobFile, IEnumerable<LantavoJobPage> jobPages)
        {
            LantavoJobItem backupLantavoJobItem = null;
            // With no transfer manager the result is false and neither jobFile nor jobPages is
            // touched.
            var jobBackuped = _jobTransferManager != null && _jobTransferManager.TryGetJobForBackup(jobKey, out backupLantavoJobItem);

            if (jobBackuped)
            {
                var backupLantavoJobFile = backupLantavoJobItem.JobFiles.SingleOrFirstOrDefault(f => f.FileIndex == fileIndex,
                                                                                         f => LantavoTracer.TraceThisCannotHappen(
                                                                                             "More than one file has {0}.",
                                                                                             f.GetMemberNameAndValue(x => x.FileIndex)));

                if (backupLantavoJobFile == null)
                {
                    LantavoTracer.TraceThisCannotHappen("No file has FileIndex {0}.", fileIndex);
                    // Still returns true here, so callers see the backup as present although no
                    // content was copied.
                    return jobBackuped;
                }

                if (jobFile != null)
                {
                    // The full copy runs first; the file detail properties are then copied again
                    // on their own for every job that is not a scan job.
                    jobFile.CopyContentFrom(backupLantavoJobFile, LantavoCopyContentMode.Full);

                    // ScanClient has some problems with LantavoJobFile.FileDetail.ColorMode
                    if ((backupLantavoJobItem.JobType & LantavoJobTypes.Scan) != LantavoJobTypes.Scan)
                    {
                        // The bitwise test treats a job as a scan job only when all Scan bits are
                        // set; for those jobs the reconstruction copy of the file detail is
                        // skipped.
                        CopyFileDetailPropertiesForJobReconstruction(jobFile, backupLantavoJobFile);
                    }
                }

                if (jobPages != null)
                {
                    foreach (var jobPage in jobPages)
                    {
                        // The page is looked up in the backup file found above, not in the whole
                        // backup job.
                        var backupJobPage = backupLantavoJobFile.JobPages.SingleOrFirstOrDefault(p => p.PageIndex == jobPage.PageIndex,
                            p => LantavoTracer.TraceThisCannotHappen(
                                "More than one page has {0}.",
                                p.GetMemberNameAndValue(x => x.PageIndex)));

                        if (backupJobPage == null)
                        {
                            // A page with no backup counterpart keeps its current content, and the
                            // remaining pages are still processed.
                            continue;
                        }

                        // Indexing [0] requires at least one area, panel and object on both the
                        // current page and the backup page; an empty list throws
                        // ArgumentOutOfRangeException or IndexOutOfRangeException.
                        var jobArea = jobPage.JobAreas[0];
                        var backupJobArea = backupJobPage.JobAreas[0];
                        var jobPanel = jobArea.JobPanels[0];
                        var backupJobPanel = backupJobArea.JobPanels[0];
                        var jobObject = jobPanel.JobObjects[0];
                        var backupJobObject = backupJobPanel.JobObjects[0];

                        // Order of copying: the page, then its page detail, then area, panel and
                        // object, and finally the area fields that the overload below sets one by
                        // one.
                        jobPage.CopyContentFrom(backupJobPage, LantavoCopyContentMode.Full);
                        CopyPageDetailPropertiesForJobReconstruction(jobPage.PageDetail, backupJobPage.PageDetail);
                        jobArea.CopyContentFrom(backupJobArea, LantavoCopyContentMode.Full);
                        jobPanel.CopyContentFrom(backupJobPanel, LantavoCopyContentMode.Full);
                        jobObject.CopyContentFrom(backupJobObject, LantavoCopyContentMode.Full);
                        CopyContentFromBackup(jobArea, backupJobArea);
                    }
                }
            }

            return jobBackuped;
        }

        /// <summary>
        /// Restores the area's media and print-mode identifiers in place through UpdateComplexFrom,
        /// and assigns the stamp, feeder and finishing values directly. Both areas must have
        /// non-null identifiers and Finishing objects.
        /// </summary>
        private static void CopyContentFromBackup(LantavoJobArea jobArea, LantavoJobArea backupJobArea)
        {
            jobArea.MediaIdentifier.UpdateComplexFrom(backupJobArea.MediaIdentifier);
            jobArea.PrintModeIdentifier.UpdateComplexFrom(backupJobArea.PrintModeIdentifier);
            jobArea.StampId = backupJobArea.StampId;
            jobArea.RequestedFeederMediaSizeId = backupJobArea.RequestedFeederMediaSizeId;
            jobArea.RequestedFeederType = backupJobArea.RequestedFeederType;
            jobArea.Finishing.FoldingId = backupJobArea.Finishing.FoldingId;
            jobArea.Finishing.ExitTray = backupJobArea.Finishing.ExitTray;
        }

        /// <summary>
        /// Updates the TargetId properties of a job's LantavoJobArea objects.
        /// </summary>
        /// <param name="jobKey">The key for which to apply the target, if it is found.</param>
        /// <param name="jobAreas">The LantavoJobArea objects to update.</param>
        private void SetTargetToJobAreas(Guid jobKey, IEnumerable<LantavoJobArea> jobAreas)
        {
            // Areas are left unchanged when the job key has no entry. A TargetId of -1, which
            // AddOrUpdateJobInfo stores when the working template has none, is passed on as is.
            if (_jobInfoCatalog.TryGetValue(jobKey, out var jobInfo))
            {
                foreach (var jobArea in jobAreas)
                {
                    jobArea.TargetId = jobInfo.TargetId;
                }
            }
        }

        /// <summary>
        /// Returns false and traces a warning for a null job. Otherwise it sets the default title,
        /// renumbers the files and returns the result of DoSubmitJob.
        /// </summary>
        private bool SubmitJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, Guid authenticationToken)
        {
            if (jobItem != null)
            {
                // The title is computed before submission so that the service and the success
                // trace receive it.
                jobItem.CalculateDefaultJobTitle();

                var jobFiles = jobItem.JobFiles.ToArray();
                // make sure, that the file indexes are unique and properly filled
                for (short fileIndex = 0; fileIndex < jobFiles.Length; ++fileIndex)
                {
                    // Files are renumbered 0..n-1 in enumeration order, whatever their old values.
                    // For example, three files indexed 4, 4 and 7 become 0, 1 and 2.
                    jobFiles[fileIndex].FileIndex = fileIndex;
                }

                return DoSubmitJob(jobItem, submissionMode, authenticationToken);
            }

            LantavoTracer.TraceWarning("Could not submit the job, because the job item was null.");
            return false;
        }

        /// <summary>
        /// Performs the job submission
        /// </summary>
        /// <param name="jobItem">the job to submit</param>
        /// <param name="submissionMode">The method to submit the job.</param>
        /// <param name="authenticationToken">The authentication token, which is required for the job submission.</param>
        /// <returns>Returns a boolean value, indicating whether the job was successfully submitted</returns>
        protected virtual bool DoSubmitJob(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, Guid authenticationToken)
        {
            // A null job yields false without any service call.
            if (jobItem != null)
            {
                if (jobItem != null && jobItem.JobType.HasAny(LantavoJobTypes.Fax | LantavoJobTypes.Folder))
                {
                    // Fax and folder jobs are accounted before the service call, so the accounting
                    // has already happened even if the submission then fails.
                    _scanAccountingController.DoScanAccounting(jobItem);
                }

                // Only CommunicationException is turned into false; any other exception from the
                // call reaches the caller.
                try
                {
                    // submit the job to the service
                    CommunicationContext.ExecuteNoCatch(
                        service => service.ServiceSubmitJobItem(jobItem, submissionMode, authenticationToken),
                        "service.ServiceSubmitJobItem(jobItem, submissionMode, authenticationToken)",
                        "DoSubmitJob");

                    // Reached only after the service call returned without throwing.
                    LantavoTracer.TraceInfo("Successfully submitted the job \"{0}\" with id {1} ({2} pages).", jobItem.JobTitle, jobItem.Id, jobItem.JobPages.Count);
                }
                catch (CommunicationException cex)
                {
                    LantavoTracer.TraceException(cex, "THIS CATCH IS A TEMPORARY FIX ONLY.");
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Asks the service to undo the opening of the job by its Id. Returns false for a null job
        /// or a CommunicationException, and true when the call completed.
        /// </summary>
        private bool CloseJobItem(LantavoJobItem jobItem)
        {
            if (jobItem != null)
            {
                try
                {
                    // close the job at the service
                    CommunicationContext.ExecuteNoCatch(
                        service => service.ServiceUndoOpenJobItem(jobItem.Id),
                        "service.ServiceUndoOpenJobItem(jobItem.Id)",
                        "CloseJobItem");
                }
                catch (CommunicationException cex)
                {
                    LantavoTracer.TraceException(cex, "THIS CATCH IS A TEMPORARY FIX ONLY.");
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Registers the job key with a new custom id on the dispatcher and then sends the request
        /// at once. It does not wait for that catalog update, and the return value is the result of
        /// RequestJobItemPost.
        /// </summary>
        private bool RequestJobItem(Guid jobKey, LantavoJobTypes jobType, long? jobItemId, bool? onlyNotPrintedItems, LantavoTemplateType overrideTemplateType,
            Guid overrideTemplateId, string securityToken, bool doColorDetection, bool ignoreFileExtensionCheck)
        {
            var newCustomId = Guid.NewGuid();
            
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                lock (_jobCatalogLock)
                {
                    // Passing a null item resets an existing entry: a reopened previous job is
                    // closed and its files' pending work is cancelled before the new request is
                    // tracked.
                    AddOrUpdateJobInfo(jobKey, null, Guid.Empty, null, LantavoJobItemResult.Success, doColorDetection, ignoreFileExtensionCheck);
                    // The custom id marks which server answer belongs to this request.
                    // AddOrUpdateJobInfo takes _jobCatalogLock again, which is allowed because C#
                    // locks are re-entrant on the same thread.
                    _jobInfoCatalog[jobKey].CustomId = newCustomId;
                }
            });

            return RequestJobItemPost(jobType, jobItemId, onlyNotPrintedItems, overrideTemplateType, overrideTemplateId, securityToken, newCustomId);
        }


        /// <summary>
        /// Returns false without contacting the service when not logged on. Otherwise it chooses
        /// one of three service calls, and true means only that the call was sent without a
        /// CommunicationException.
        /// </summary>
        private bool RequestJobItemPost(LantavoJobTypes jobType, long? jobItemId, bool? onlyNotPrintedItems, LantavoTemplateType overrideTemplateType,
            Guid overrideTemplateId, string securityToken, Guid newCustomId)
        {
            bool returnValue;

            if (ConnectionController.IsLoggedOn)
            {
                try
                {
                    // An existing job id is honoured only for router jobs, that is, when all
                    // RouterJob bits are set. For example, jobItemId 5 with a non-router type
                    // still builds a new job from a template and ignores the id.
                    if (!jobItemId.HasValue || !((jobType & LantavoJobTypes.RouterJob) == LantavoJobTypes.RouterJob))
                    {
                        // get the template that should be used for the new default job
                        var templateOptions = new LantavoTemplateRequestOption();

                        // Takes the first setting whose JobTypes contain every flag of jobType.
                        // With no settings or no match, DeviceDefault is requested and TemplateId
                        // is left at its default.
                        var templateSetting = _templateSettings?.FirstOrDefault(x => x.JobTypes.HasFlag(jobType));
                        if (templateSetting == null)
                        {
                            templateOptions.RequestedTemplateType = LantavoTemplateType.DeviceDefault;
                        }
                        else
                        {
                            templateOptions.RequestedTemplateType = templateSetting.NewJobTemplateType;
                            // ClientDefault and RemoteOrLocal (the server's template for a client that
                            // is online) from the settings are never sent; they fall back to DeviceDefault.
                            if (templateOptions.RequestedTemplateType == LantavoTemplateType.ClientDefault || templateOptions.RequestedTemplateType == LantavoTemplateType.RemoteOrLocal)
                            {
                                templateOptions.RequestedTemplateType = LantavoTemplateType.DeviceDefault;
                            }
                            templateOptions.TemplateId = templateSetting.NewJobTemplateId;
                        }

                        // ClientDefault or None (a reset without template) as an override means no
                        // override. Any other value replaces both the type and the id taken from the settings.
                        if (overrideTemplateType != LantavoTemplateType.ClientDefault && overrideTemplateType != LantavoTemplateType.None)
                        {
                            // Example: an override of RemoteScanTemplate with id X discards both
                            // the type and the id taken from the settings.
                            templateOptions.RequestedTemplateType = overrideTemplateType;
                            templateOptions.TemplateId = overrideTemplateId;
                        }

                        templateOptions.JobType = jobType;
                        // Asks the service to create a working template too; RemoveJobInfo later
                        // retires it by TemplateId.
                        templateOptions.CreateWorkingTemplate = true;

                        CommunicationContext.ExecuteNoCatch(
                            service => service.ServiceConstructNewJobItem(newCustomId, templateOptions),
                            "service.ServiceConstructNewJobItem(newCustomId, templateOptions)",
                            "RequestJobItemPost");

                        // True here means the request was sent; the job item itself arrives later.
                        returnValue = true;
                    }
                    else if (onlyNotPrintedItems.HasValue)
                    {
                        // Builds a new job from an existing one. The last argument is true only
                        // when the override type is RemoteScanTemplate.
                        CommunicationContext.ExecuteNoCatch(
                            service => service.ServiceConstructNewJobItemFromExisting(
                                newCustomId, jobItemId.Value, onlyNotPrintedItems.Value, true, securityToken, overrideTemplateType == LantavoTemplateType.RemoteScanTemplate),
                            "service.ServiceConstructNewJobItemFromExisting(newCustomId, jobItemId.Value, onlyNotPrintedItems.Value, true, securityToken, templateOptions)",
                            "RequestJobItemPost");

                        returnValue = true;
                    }
                    else
                    {
                        // With an id for a router job and no onlyNotPrintedItems value, the
                        // existing job is opened directly.
                        CommunicationContext.ExecuteNoCatch(
                            service => service.ServiceOpenJobItem(newCustomId, jobItemId.Value, true, securityToken),
                            "service.ServiceOpenJobItem(newCustomId, jobItemId.Value, true, securityToken)",
                            "RequestJobItemPost");

                        returnValue = true;
                    }
                }
                catch (CommunicationException cex)
                {
                    // Only CommunicationException is caught; other exceptions from the calls
                    // propagate to the caller.
                    LantavoTracer.TraceException(cex, "THIS CATCH IS A TEMPORARY FIX ONLY.");
                    returnValue = false;
                }
            }
            else
            {
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// The class name the asynchronous methods are traced with.
        /// </summary>
        private const string THIS_CLASS = nameof(LantavoJobItemsController);

        /// <summary>
        /// How long a request waits for the server's answer with the job item.
        /// </summary>
        private static readonly TimeSpan JobItemAnswerTimeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Async variant that registers the key synchronously under the lock, with colour detection
        /// and the extension check turned off. It then waits up to JobItemAnswerTimeout for the
        /// server's answer and returns the catalog's item, or null. Its rules differ from
        /// RequestJobItemPost in three ways. An existing id is used for router jobs only when the
        /// server version is zero, NaN or at least 4.6.0; older servers get a new job. Only
        /// ClientDefault is mapped to DeviceDefault. Any override other than ClientDefault, None
        /// included, replaces the settings.
        /// </summary>
        private Task<LantavoJobItem> RequestJobItemAsync(Guid jobKey, LantavoJobTypes jobType, long? jobItemId, bool? onlyNotPrintedItems, LantavoTemplateType overrideTemplateType,
            Guid overrideTemplateId, string securityToken)
        {
            return Task.Run(async () =>
            {
                MethodDiagnosticTracer.TraceInAsync(THIS_CLASS, nameof(RequestJobItemAsync));

                var newJobItem = await Task.Run(async () =>
                {
                    var newCustomId = Guid.NewGuid();

                    lock (_jobCatalogLock)
                    {
                        AddOrUpdateJobInfo(jobKey, null, Guid.Empty, null, LantavoJobItemResult.Success, false, false);
                        _jobInfoCatalog[jobKey].CustomId = newCustomId;
                    }

                    // When not logged on, no request is sent and no wait happens, so the item just
                    // reset to null is returned.
                    if (ConnectionController.IsLoggedOn)
                    {
                        if (!jobItemId.HasValue || !((jobType & LantavoJobTypes.RouterJob) == LantavoJobTypes.RouterJob && (ServerVersion.IsZeroOrNaN() || ServerVersion >= LantavoVersion.FromString("4.6.0"))))
                        {
                            // get the template that should be used for the new default job
                            var templateOptions = new LantavoTemplateRequestOption();

                            var templateSetting = _templateSettings?.FirstOrDefault(x => x.JobTypes.HasFlag(jobType));
                            if (templateSetting == null)
                            {
                                templateOptions.RequestedTemplateType = LantavoTemplateType.DeviceDefault;
                            }
                            else
                            {
                                templateOptions.RequestedTemplateType = templateSetting.NewJobTemplateType;
                                if (templateOptions.RequestedTemplateType == LantavoTemplateType.ClientDefault)
                                {
                                    templateOptions.RequestedTemplateType = LantavoTemplateType.DeviceDefault;
                                }
                                templateOptions.TemplateId = templateSetting.NewJobTemplateId;
                            }

                            if (overrideTemplateType != LantavoTemplateType.ClientDefault)
                            {
                                templateOptions.RequestedTemplateType = overrideTemplateType;
                                templateOptions.TemplateId = overrideTemplateId;
                            }

                            templateOptions.JobType = jobType;
                            templateOptions.CreateWorkingTemplate = true;

                           await CommunicationContext.ExecuteAsync(
                                service => service.ServiceConstructNewJobItem(newCustomId, templateOptions),
                                "service.ServiceConstructNewJobItem(newCustomId, templateOptions)",
                                "RequestJobItemPost");

                        }
                        else if (onlyNotPrintedItems.HasValue)
                        {
                            await CommunicationContext.ExecuteAsync(
                                service => service.ServiceConstructNewJobItemFromExisting(
                                    newCustomId, jobItemId.Value, onlyNotPrintedItems.Value, true, securityToken, overrideTemplateType == LantavoTemplateType.RemoteScanTemplate),
                                "service.ServiceConstructNewJobItemFromExisting(newCustomId, jobItemId.Value, onlyNotPrintedItems.Value, true, securityToken, templateOptions)",
                                "RequestJobItemPost");
                        }
                        else
                        {
                           await CommunicationContext.ExecuteAsync(
                                service => service.ServiceOpenJobItem(newCustomId, jobItemId.Value, true, securityToken),
                                "service.ServiceOpenJobItem(newCustomId, jobItemId.Value, true, securityToken)",
                                "RequestJobItemPost");
                        }
                        // The server answers through its callback after the call returned: the request's custom id is
                        // cleared when the result arrived.
                        var answerDeadline = DateTime.UtcNow + JobItemAnswerTimeout;
                        // Polls every 50 ms for up to 60 seconds. The loop also ends as soon as
                        // the entry is removed. On timeout the current item, possibly still null,
                        // is returned.
                        while (DateTime.UtcNow < answerDeadline && _jobInfoCatalog.TryGetValue(jobKey, out var requestedJobInfo) && requestedJobInfo.CustomId == newCustomId)
                        {
                            await Task.Delay(50);
                        }
                    }
                

                    bool firstJobInfoPresent;
                    LantavoJobItem firstJobItem;
                    // The final read is taken under the lock so the presence check and the item
                    // are read together.
                    lock (_jobCatalogLock)
                    {
                        firstJobInfoPresent = _jobInfoCatalog.TryGetValue(jobKey, out var firstJobInfo);
                        firstJobItem = firstJobInfoPresent ? firstJobInfo.JobItem : null;
                    }

                    return firstJobInfoPresent ? firstJobItem : null;
                });
                
                // An exception thrown inside the inner task faults the returned task and skips
                // this trace.
                MethodDiagnosticTracer.TraceOutAsync(THIS_CLASS, nameof(RequestJobItemAsync));
                return newJobItem;
            });
        }

        /// <summary>
        /// Returns false both when the key is unknown and when its entry has no item yet, for
        /// example while a request is still pending.
        /// </summary>
        private bool TryGetJobItemNotNull(Guid jobKey, out LantavoJobItem jobItem)
        {
            jobItem = _jobInfoCatalog.TryGetValue(jobKey, out var jobInfo) ? jobInfo.JobItem : null;

            return jobItem != null;
        }

        /// <summary>
        /// Creates or updates the entry for jobKey under _jobCatalogLock and then raises change
        /// events outside the lock. A new entry raises Add for both the info and the item. An
        /// existing entry raises Replace when the item instance changed or the result is not
        /// Success. The same item with Success raises no event.
        /// </summary>
        private void AddOrUpdateJobInfo(Guid jobKey, LantavoJobItem jobItem, Guid templateId, LantavoJobItem workingTemplate, LantavoJobItemResult result, bool doColorDetection, bool ignoreFileExtensionCheck)
        {
            // The backup lookup runs before the lock is taken; its result later becomes
            // RequiresValidation.
            var requiresValidation = _jobTransferManager != null && _jobTransferManager.ContainsBackupJob(jobKey);

            bool jobReceived;
            LantavoJobItemsControllerJobInfo jobInfo;
            LantavoJobItem originalItem;
            lock (_jobCatalogLock)
            {
                jobReceived = _jobInfoCatalog.TryGetValue(jobKey, out jobInfo);

                var jobInfoFound = jobReceived;
                var jobItemFound = _jobItemCatalog.TryGetValue(jobKey, out originalItem);
                // A key present in only one catalog is traced, and processing continues as if the
                // info lookup were authoritative.
                if (jobInfoFound != jobItemFound)
                {
                    LantavoTracer.TraceThisCannotHappen("JobKey key '{0}' was found {1}in JobInfos but {2}in JobItems.",
                        jobKey, jobInfoFound ? "" : "not ", jobInfoFound ? "not " : "");
                }

                if (!jobInfoFound)
                {
                    // The colour detection and extension flags are applied only when the entry is
                    // created; for an existing entry those arguments are ignored.
                    jobInfo = new LantavoJobItemsControllerJobInfo(jobKey, Providers.SecurePrintingValidationProvider)
                    {
                        DoColorDetection = doColorDetection,
                        IgnoreFileExtensionCheck = ignoreFileExtensionCheck
                    };
                    try
                    {
                        _jobInfoCatalog.TryAdd(jobKey, jobInfo);
                    }
                    catch (OverflowException)
                    {
                        throw;
                    }
                }
                else if (jobInfo.JobItem != jobItem)
                {
                    // A reopened job that is being replaced is closed at the service first, and
                    // the outcome is only traced.
                    if (jobInfo.WasReopened)
                    {
                        var closed = CloseJobItem(jobInfo.JobItem);
                        LantavoTracer.TraceInfo("CloseJob={0}, closed={1}.", jobInfo.JobItem, closed);
                    }

                    if (jobInfo.JobItem != null)
                    {
                        // Pending preview, size detection and interaction-card work for the
                        // outgoing item's files is cancelled while the lock is held.
                        HandleJobFilesRemoval(jobInfo.JobItem.JobFiles);
                    }
                }

                if (workingTemplate != null && workingTemplate.JobFiles.Any())
                {
                    try
                    {
                        // The TargetId comes from the first file's first page's first area. Any
                        // FirstOrDefault returning null, such as a file without pages, ends in the
                        // NullReferenceException path and stores -1.
                        jobInfo.TargetId = workingTemplate.JobFiles.FirstOrDefault().JobPages.FirstOrDefault().JobAreas.FirstOrDefault().TargetId;
                    }
                    catch (NullReferenceException)
                    {
                        // no TargetId in working template found
                        jobInfo.TargetId = -1;
                    }
                }

                // Preparation progress is adjusted only for an item new to this entry, so
                // resending the same instance does not adjust it again.
                if (jobItem != null && jobInfo.JobItem != jobItem)
                {
                    foreach (var jobFile in jobItem.JobFiles)
                    {
                        jobFile.AdjustPreparationProgressRelatedPropertiesFromFileDetail();
                    }
                }

                if (workingTemplate != null)
                {
                    foreach (var jobFile in workingTemplate.JobFiles)
                    {
                        jobFile.AdjustPreparationProgressRelatedPropertiesFromFileDetail();
                    }
                }

                // The accounting setting is given this controller's providers before the item is
                // stored.
                if (jobItem?.AccountingSetting != null)
                {
                    jobItem.AccountingSetting.Providers = Providers;
                }

                _jobItemCatalog[jobKey] = jobInfo.JobItem;
                jobInfo.Result = result;
                jobInfo.TemplateId = templateId;
                jobInfo.WorkingTemplate = workingTemplate;
                jobInfo.JobItem = jobItem;
                // RequiresValidation is true exactly when the transfer manager reported a backup
                // for this key.
                jobInfo.RequiresValidation = requiresValidation;
                _jobItemCatalog[jobKey] = jobInfo.JobItem;
            }

            // Events run after the lock is released, so handlers do not run while _jobCatalogLock
            // is held.
            if (!jobReceived)
            {
                OnJobInfoChanged(new LantavoJobInfoChangedEventArgs(LantavoJobInfoChangedAction.Add, jobKey, jobInfo));
                OnJobItemChanged(new LantavoJobItemChangedEventArgs(LantavoJobItemChangedAction.Add, jobKey, jobInfo.JobItem, result));
            }
            else if (originalItem != jobInfo.JobItem || result != LantavoJobItemResult.Success)
            {
                // Example: storing the same item with result Failure still raises Replace, with
                // old and new item being the same instance.
                OnJobItemChanged(new LantavoJobItemChangedEventArgs(LantavoJobItemChangedAction.Replace, jobKey, originalItem, jobInfo.JobItem, result));
            }
        }

        /// <summary>
        /// Removes the entry for jobKey from both catalogs under the lock and raises Remove events
        /// afterwards, but only if the info entry existed. Any failure to retire the working
        /// template is traced and does not stop the removal.
        /// </summary>
        private void RemoveJobInfo(Guid jobKey, bool removeBackup, bool closeJobItemIfReopened)
        {
            LantavoJobItemsControllerJobInfo removedJobInfo;
            LantavoJobItem removedJobItem = null;
            bool jobInfoRemoved;

            lock (_jobCatalogLock)
            {
                jobInfoRemoved = _jobInfoCatalog.TryRemove(jobKey, out removedJobInfo);
                if (jobInfoRemoved)
                {
                    // The entry is retired before any service call, so later uses of this info see
                    // it as retired.
                    removedJobInfo.Retire();

                    // dispose the working template at the service
                    if (ConnectionController.IsLoggedOn)
                    {
                        try
                        {
                            CommunicationContext.Execute(
                                service => service.ServiceRetireWorkingTemplate(removedJobInfo.TemplateId),
                                "service.ServiceRetireWorkingTemplate(removedJobInfo.TemplateId)",
                                "RemoveJobInfo");
                        }
                        catch (Exception ex)
                        {
                            LantavoTracer.TraceException(ex);
                        }
                    }


                    // A reopened job is closed only when the caller asks for it;
                    // RemoveAllScanJobInfos always does.
                    if (closeJobItemIfReopened && removedJobInfo.WasReopened)
                    {
                        var closed = CloseJobItem(removedJobInfo.JobItem);
                        LantavoTracer.TraceInfo("CloseJob={0}, closed={1}.", removedJobInfo.JobItem, closed);
                    }

                    if (removedJobInfo.JobItem != null)
                    {
                        HandleJobFilesRemoval(removedJobInfo.JobItem.JobFiles);
                    }
                }

                // The item catalog entry is removed even when no info entry existed; a mismatch is
                // only traced.
                var jobItemRemoved = _jobItemCatalog.TryRemove(jobKey, out removedJobItem);
                if (jobInfoRemoved != jobItemRemoved)
                {
                    LantavoTracer.TraceThisCannotHappen("JobKey key '{0}' was removed {1}from JobInfos but {2}from JobItems.",
                        jobKey, jobInfoRemoved ? "" : "not ", jobInfoRemoved ? "not " : "");
                }

                if (jobInfoRemoved && removeBackup && _jobTransferManager != null)
                {
                    // Passes the item taken from the item catalog; if that is null, only the
                    // backup entry is removed.
                    RemoveJobFromBackup(jobKey, removedJobItem);
                }
            }
            if (jobInfoRemoved)
            {
                OnJobInfoChanged(new LantavoJobInfoChangedEventArgs(LantavoJobInfoChangedAction.Remove, jobKey, removedJobInfo));
                OnJobItemChanged(new LantavoJobItemChangedEventArgs(LantavoJobItemChangedAction.Remove, jobKey, removedJobItem, LantavoJobItemResult.Success));
            }
        }

        /// <summary>
        /// Expects a non-null transfer manager, which the only caller here checks first.
        /// </summary>
        private void RemoveJobFromBackup(Guid jobKey, LantavoJobItem jobItem)
        {
            // remove the job from the backup
            _jobTransferManager.TryRemoveJobFromBackup(jobKey);

            if (jobItem != null)
            {
                // clear the job item's backup storage data
                _jobTransferManager.ClearBackupStorage(jobItem);
            }
        }

        /// <summary>
        /// Cancels processing pending file detection requests
        /// </summary>
        /// <param name="fileIdentifiers">The identifiers of the files to cancel the file size detection for.</param>
        protected virtual void CancelFileSizeDetections(IEnumerable<string> fileIdentifiers)
        {
            // A null argument throws; an empty sequence is still sent to the service. Exceptions
            // from Execute reach the caller, and HandleJobFilesRemoval catches them.
            if (fileIdentifiers == null)
            {
                throw new ArgumentNullException(nameof(fileIdentifiers));
            }

            CommunicationContext.Execute(
                service => service.ServiceCancelFileSizeDetections(fileIdentifiers),
                "service.ServiceCancelFileSizeDetections(fileIdentifiersPendingDetection)",
                "CancelFileSizeDetections");
        }

        /// <summary>
        /// Cancels outstanding work for files that are leaving a job. Local files have their
        /// preview requests cancelled by FileDetail.HashCode, and CClient files have size detection
        /// cancelled by the file's own HashCode. Interaction cards that reference any removed file
        /// are removed as well. A null or empty sequence only writes a debug trace.
        /// </summary>
        private void HandleJobFilesRemoval(IEnumerable<LantavoJobFile> removedJobFiles)
        {
            int computedCancelCount = 0, actualCancelCount;

            if (removedJobFiles != null && removedJobFiles.Any())
            {
                if (Providers?.PreviewProvider != null)
                {
                    // The query is deferred and is evaluated when the preview provider enumerates
                    // it. Distinct means two local files with the same hash produce a single
                    // cancellation.
                    var localIdentifiersPendingPreview =
                        removedJobFiles
                            .Where(x => x.FileDetail.LocationType == LantavoFileLocationType.Local)
                            .Select(x => x.FileDetail.HashCode)
                            .Distinct();

                    Providers.PreviewProvider.CancelPreviewRequest(localIdentifiersPendingPreview);
                }

                var cclientReferencedIdentifiersPendingDetection =
                    removedJobFiles
                        .Where(x => x.FileDetail.LocationType == LantavoFileLocationType.CClient)
                        .Select(x => x.HashCode)
                        .Distinct();
                // A failure to cancel size detection is traced so that the interaction cards are
                // still cleaned up.
                try
                {
                    CancelFileSizeDetections(cclientReferencedIdentifiersPendingDetection);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }

                // ToList takes a snapshot, so removing cards in the loop does not change the
                // sequence being iterated.
                var interactionCardsReferencingRemovedFiles = GetInteractionCards(c => removedJobFiles.Contains(c.JobFile)).ToList();
                actualCancelCount = interactionCardsReferencingRemovedFiles.Count;
                foreach (var interactionCard in interactionCardsReferencingRemovedFiles)
                {
                    if (RemoveInteractionCard(interactionCard.InteractionId))
                    {
                        LantavoTracer.TraceInfo("Removed InteractionCard with Id {0} (File: {1}) from catalog.", interactionCard.InteractionId, interactionCard.JobFile);
                        computedCancelCount++;
                    }
                }
                // computedCancelCount counts only successful removals. For example, three matching
                // cards with one failed removal trace "Removed 2 out of 3".
                LantavoTracer.TraceInfo("Removed {0} out of {1} InteractionCards from catalog.", computedCancelCount, actualCancelCount);
            }
            else
            {
                LantavoTracer.TraceDebug("Requested removal of 0 files");
            }
        }

        /// <summary>
        /// Removes every entry that is a scan job or has no item yet, which includes pending
        /// requests. Reopened jobs are closed, and backups are kept because removeBackup is false.
        /// </summary>
        private void RemoveAllScanJobInfos()
        {
            lock (_jobCatalogLock)
            {
                // Keys are collected in a first pass and removed in a second pass, all under the
                // same re-entrant lock that RemoveJobInfo takes again.
                var keysToRemove = new List<Guid>();

                foreach (var keyValuePair in _jobInfoCatalog)
                {
                    var jobKey = keyValuePair.Key;
                    var jobInfo = keyValuePair.Value;
                    if (jobInfo.JobItem == null || jobInfo.JobItem.JobType.HasAny(LantavoJobTypes.Scan))
                    {
                        keysToRemove.Add(jobKey);
                    }
                }

                foreach (var jobKey in keysToRemove)
                {
                    RemoveJobInfo(jobKey, false, true);
                }
            }
        }

        /// <summary>
        /// Chooses the arguments for the two-argument overload. A printer gives true and its Id. No
        /// printer while offline without print gives true and -1. Otherwise the result is false and
        /// null.
        /// </summary>
        private void RemoveAllJobInfos(ILantavoTarget printer)
        {
            var isPrinterIndependentRouterJob = false;
            long? printerId = null;
            if (printer != null)
            {
                isPrinterIndependentRouterJob = true;
                printerId = printer.Id;
            }
            else if (ServerType.IsOfflineWithoutPrint())
            {
                isPrinterIndependentRouterJob = true;
                printerId = -1;
            }

            RemoveAllJobInfos(isPrinterIndependentRouterJob, printerId);
        }

        #endregion
    }
}
