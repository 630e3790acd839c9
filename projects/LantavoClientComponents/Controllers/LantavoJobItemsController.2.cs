/*
 * Handles the preparation service's callbacks and the client's template and detail requests for
 * job items. The file-detail and page-detail callbacks check their arguments, then queue
 * sub-processes through AddSubProcessForFileInteraction that act on the local job file under a
 * lock on that object. In successive mode each page gets its own step and the file step carries
 * the highest order number; otherwise one step merges the whole received file. Template methods
 * send job items and ids to the remote service through CommunicationContext, and ApplyTemplate
 * copies a fetched template into the catalogued job and its working template.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;


namespace De.Lantavo.Client.Common.Controllers
{
    public partial class LantavoJobItemsController
    {
        /// <summary>
        /// Receives a finished file detail for the job keyed by customId. A null customId or
        /// jobFile is traced and ignored. Any other exception is traced and swallowed, so nothing
        /// is thrown back to the caller. The queued lambdas get the local job file jf and its
        /// index, and they capture the received jobFile.
        /// </summary>
        public void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
        {
            try
            {
                // Each null argument adds one line, so with both null the traced text names both.
                // An empty result means every input is present.
                var errorMessages =
                    string.Empty +
                    ((customId != null) ? string.Empty : LantavoTracer.Format("'{0}' is null.\n", nameof(customId)))
                    +
                    ((jobFile != null) ? string.Empty : LantavoTracer.Format("'{0}' is null.\n", nameof(jobFile)));

                if (!string.IsNullOrEmpty(errorMessages))
                {
                    LantavoTracer.TraceThisCannotHappen(errorMessages.FlatLine());
                    return;
                }

                Guid jobKey = customId.Value;

                // This runs before either branch queues its step, so the received file's areas are
                // set up with the job key even if the step later finds the job gone.
                this.SetTargetToJobAreas(jobKey, jobFile.AllJobAreas());

                if (this._addPagesSuccessively)
                {
                    // Worked example: a file of 10 pages gives 14. Page steps from the page
                    // callback use 4 + index, so they get 4 through 13, and this final file step's
                    // number is above every one of them.
                    var subProcessTotalSteps = 4 + jobFile.FileDetail.TotalNumberOfPages;

                    this.AddSubProcessForFileInteraction(interactionId, isFinalSubProcess: true, orderNumber: subProcessTotalSteps,
                        action: (jf, fileIndex) =>
                        {
                            // The page steps lock the same jf object, so this step and the page
                            // merges never run on it at the same time.
                            lock (jf)
                            {
                                // A null JobItem marks a file that is no longer attached to a job.
                                // Such a file only gets providers and manual initialization.
                                if (jf.JobItem != null)
                                {
                                    // This must run before the FileDetail swap below. It moves
                                    // values held on the local detail (download path, source-file
                                    // flag, original names, positive inked areas, defined legend
                                    // corners) into the received detail, so they survive when the
                                    // received detail replaces the local one.
                                    CopyFileDetailPropertiesForJobReconstruction(jobFile, jf);

                                    //replace initialized file detail
                                    jf.FileDetail = jobFile.FileDetail;
                                    // Each existing page is refreshed after the swap so it works
                                    // from the new FileDetail.
                                    foreach (var jpItem in jf.JobPages)
                                    {
                                        jpItem.RefreshPageDetail();
                                    }

                                    //set Providers of the new joablocks
                                    foreach (var jobArea in jf.AllJobAreas())
                                    {
                                        jobArea.Providers = this.Providers;
                                        jobArea.UpdateUnitaryPrintQualitySetting();
                                    }
                                    // A refused status change is only traced; the steps after it
                                    // still run.
                                    if (!jf.SetPreparationStatusFinished())
                                    {
                                        LantavoTracer.TraceThisCannotHappen("PreparationStatus cannot be set to {0} from {1}/{2}. file: {3}",
                                            LantavoPreparationStatuses.Finished, jf.PreparationStatus, jf.PreparationProgress, jf);
                                    }

                                    // Any inked-area page whose area is still 0 triggers one
                                    // extended detection request for the whole file.
                                    if (jf.JobPages.Any(x => x.IsInkedArea && x.PageDetail.InkedArea.Area == 0))
                                    {
                                        // inkedAre could not be calculated, so a second try must be initiated
                                        this.RequestExtendedFileSizeDetection(jf);
                                    }
                                }
                                else
                                {
                                    jf.SetProvidersRecursively(this.Providers);
                                    jf.InitializeManuallyRecursively();
                                }
                            }

                            // A template file is matched to the job page whose placeholder points
                            // at this file's index. With no such page the file is detached by
                            // clearing its JobItem. Otherwise the placeholder is marked replaced
                            // and the status goes back to PageDetailsAvailable, overriding the
                            // Finished status set above.
                            if (jf.FileDetail != null && jf.FileDetail.FileType == LantavoFileType.Template)
                            {
                                lock (jf)
                                {
                                    var placeholderPage = jf.JobItem.JobPages.FirstOrDefault(x => x.PlaceholderSetting != null && x.PlaceholderSetting.FileIndex == jf.FileIndex);
                                    if (placeholderPage == null)
                                    {
                                        // File unused in template
                                        jf.JobItem = null;
                                    }
                                    else
                                    {
                                        placeholderPage.PlaceholderSetting.SetStatus(LantavoPlaceholderStatus.Replaced, LantavoPlaceholderError.NoError, string.Empty);
                                        jf.PreparationStatus = LantavoPreparationStatuses.PageDetailsAvailable;
                                    }
                                }
                            }
                        });
                }
                else
                {
                    // Non-successive mode: a single final step with order number 3 merges the
                    // complete received file, including all its pages.
                    this.AddSubProcessForFileInteraction(interactionId, isFinalSubProcess: true, orderNumber: 3,
                        action: (jf, fileIndex) =>
                        {
                            lock (jf)
                            {
                                if (jf.JobItem != null)
                                {
                                    //copy the content for restore the undo stack
                                    bool orderChanged = this.CopyContentFromBackup(jobKey, fileIndex, null, jobFile.JobPages);

                                    this.SetTargetToJobAreas(jobKey, jobFile.AllJobAreas());
                                    jf.MergeJobFileIntoJobFile(jobFile);

                                    this.ReorderDuringReconstruction(jf.JobItem, orderChanged);

                                    if (!jf.SetPreparationStatusFinished())
                                    {
                                        LantavoTracer.TraceThisCannotHappen("PreparationStatus cannot be set to {0} from {1}/{2}. file: {3}",
                                            LantavoPreparationStatuses.Finished, jf.PreparationStatus, jf.PreparationProgress, jf);
                                    }

                                    // Unlike the successive branch, this branch leaves template
                                    // files out of the zero-inked-area recheck.
                                    if (jf.FileDetail.FileType != LantavoFileType.Template
                                        && jf.JobPages.Any(x => x.IsInkedArea && x.PageDetail.InkedArea.Area == 0))
                                    {
                                        // inkedAre could not be calculated, so a second try must be initiated
                                        this.RequestExtendedFileSizeDetection(jf);
                                    }
                                }
                                else
                                {
                                    jf.SetProvidersRecursively(this.Providers);
                                    jf.InitializeManuallyRecursively();
                                }
                            }
                        });
                }
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
            }
        }



        /// <summary>
        /// This callback acts only in successive mode; otherwise it does nothing after validation,
        /// because the file callback merges all pages at once. Page steps are not final. Their
        /// order numbers, 4 + indexWithinPageDetails, stay below the file step's 4 +
        /// TotalNumberOfPages as long as the index is below the page count.
        /// </summary>
        public void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, LantavoJobPage jobPage, LantavoPageDetail pageDetail, int indexWithinPageDetails)
        {
            try
            {
                var errorMessages =
                    string.Empty +
                    ((customId != null) ? string.Empty : LantavoTracer.Format("'{0}' is null.\n", nameof(customId)))
                    +
                    ((jobPage != null) ? string.Empty : LantavoTracer.Format("'{0}' is null.\n", nameof(jobPage)))
                    +
                    ((pageDetail != null) ? string.Empty : LantavoTracer.Format("'{0}' is null.\n", nameof(pageDetail)));

                if (!string.IsNullOrEmpty(errorMessages))
                {
                    LantavoTracer.TraceThisCannotHappen(errorMessages.FlatLine());
                    return;
                }

                if (this._addPagesSuccessively)
                {
                    this.AddSubProcessForFileInteraction(interactionId, isFinalSubProcess: false, orderNumber: 4 + indexWithinPageDetails,
                        action: (jf, fileIndex) =>
                        {
                            // first set all providers, Maps... in page fore use inside other threads
                            // so all structures are complete set when the page is added to JobItem.JobPages
                            if (jobPage != null)
                            {
                                jobPage.SetProvidersRecursively(this.Providers);
                                jobPage.InitializeManuallyRecursively();
                            }

                            lock (jf)
                            {
                                if (jf.JobItem != null)
                                {
                                    // The steps run in this order: merge the page, restore backup
                                    // content, retarget its areas, reorder the job, and only then
                                    // recompute each area's scaling placement on the completed
                                    // content.
                                    jf.MergeJobPageIntoJobFile(jobPage, pageDetail);
                                    jobPage.RefreshPageDetail();

                                    bool orderChanged = this.CopyContentFromBackup(customId.Value, fileIndex, null, new[] { jobPage });
                                    this.SetTargetToJobAreas(customId.Value, jobPage.JobAreas);
                                    this.ReorderDuringReconstruction(jf.JobItem, orderChanged);

                                    foreach (var jobArea in jobPage.JobAreas)
                                    {
                                        jobArea.CalculateEffectiveScalingPlacement(false);
                                    }
                                }
                                else
                                {
                                    // JobItem already removed, so not relevant anymore
                                }
                            }
                        });
                }
                else
                {
                    // nothing to do. 
                    // ok!
                }
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
            }
        }

        /// <summary>
        /// Forwards a detection request to the graphics engine provider. A missing provider throws,
        /// but the throw is caught and traced like any other failure, so the caller sees no error.
        /// </summary>
        public void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, LantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor)
        {
            try
            {
                var errorMessages =
                    string.Empty +
                    ((customId != null) ? string.Empty : LantavoTracer.Format("'{0}' is null.\n", nameof(customId)))
                    +
                    ((fileInfoBasic != null) ? string.Empty : LantavoTracer.Format("'{0}' is null.\n", nameof(fileInfoBasic)));

                if (!string.IsNullOrEmpty(errorMessages))
                {
                    LantavoTracer.TraceThisCannotHappen(errorMessages.FlatLine());
                    return;
                }


                if (GraphicsEngineProvider == null)
                {
                    throw new InvalidOperationException("Graphics engine provider is null");
                }

                GraphicsEngineProvider.CalculateFileDetails(interactionId, customId, fileInfoBasic, isExtended, detectColor);

            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
            }
        }

        /// <summary>
        /// The provider check comes first, so a missing provider is traced even for an empty list.
        /// A null or empty id list sends nothing to the provider.
        /// </summary>
        public void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> interactionIds)
        {
            try
            {
                if (GraphicsEngineProvider == null)
                {
                    throw new InvalidOperationException("Graphics engine provider is null");
                }

                if ((interactionIds != null) && (interactionIds.Any()))
                {
                    this.GraphicsEngineProvider.CancelFileDetailCalculation(interactionIds);
                }
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
            }
        }

        /// <summary>
        /// Fetches a job subset from the service. A null result is traced as info and returned as
        /// null. A subset is only given providers and initialized when Providers is set; otherwise
        /// it is returned uninitialized with a warning.
        /// </summary>
        public LantavoJobItemSubset GetJobItemSubset(long jobId)
        {
            return CommunicationContext.Execute<LantavoJobItemSubset>(service =>
                {
                    LantavoJobItemSubset jobItemSubset = service.ServiceGetJobItemSubset(jobId);

                    if (jobItemSubset != null)
                    {
                        if (this.Providers != null)
                        {
                            jobItemSubset.SetProvidersRecursively(this.Providers);
                            jobItemSubset.InitializeManuallyRecursively();
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Providers are not set!");
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Job not found.");
                    }
                    return jobItemSubset;
                }, "service.ServiceGetJobItemSubset(jobId)");
        }

        /// <summary>
        /// The template job is passed to the service as it is, with no provider setup, and the
        /// service's bool is returned.
        /// </summary>
        public bool UpdateTemplate(Guid templateId, LantavoJobItem templateJob)
        {
            return CommunicationContext.Execute<bool>(service =>
                {
                    return service.ServiceUpdateTemplate(templateId, templateJob);
                }, "service.ServiceUpdateTemplate(templateId, jobTemplate)");
        }

        /// <summary>
        /// Returns Guid.Empty when the key has no non-null job item or when the service call throws
        /// a CommunicationException. Exceptions of any other type are not caught here and reach the
        /// caller.
        /// </summary>
        public Guid CreateTemplateFromJob(Guid jobKey, string displayName, LantavoJobPage referencePage, string userSid, bool isPrivate)
        {
            LantavoJobItem jobItem;
            Guid templateId = Guid.Empty;
            if (TryGetJobItemNotNull(jobKey, out jobItem))
            {
                try
                {
                    // -1 is sent when no reference page is given.
                    int pageIndex = -1;

                    if (referencePage != null)
                    {
                        pageIndex = jobItem.JobPages.IndexOf(referencePage);
                    }

                    templateId = CommunicationContext.ExecuteNoCatch<Guid>(service =>
                        {
                            return service.ServiceCreateTemplate(jobItem, pageIndex, displayName, userSid, isPrivate);
                        }, "service.ServiceCreateTemplate(jobItem, pageIndex, displayName, userSid, isPrivate)");
                }
                catch (CommunicationException e)
                {
                   // sometimes "No RemoteCertificateValidationCallback is Set (Parameter 'InitiateSslHandshake')" is thrown by wcf service
                    LantavoTracer.TraceException(e, "THIS CATCH IS A TEMPORARY FIX ONLY.");
                }
            }
            return templateId;
        }

        /// <summary>
        /// Before storing, this copies the job's current full content into the working template. It
        /// returns Guid.Empty when the catalog has no entry for the key, the entry has no working
        /// template, or the call throws a CommunicationException.
        /// </summary>
        public Guid CreateTemplateFromWorkingTemplate(Guid jobKey, string displayName, string userSid, bool isPrivate)
        {
            LantavoJobItemsControllerJobInfo catalogJobInfo;
            Guid templateId = Guid.Empty;

            if (this._jobInfoCatalog.TryGetValue(jobKey, out catalogJobInfo) && catalogJobInfo.WorkingTemplate != null)
            {

                // copy the dynamic state to the working template
                catalogJobInfo.WorkingTemplate.CopyContentFrom(
                    source: catalogJobInfo.JobItem, copyMode: LantavoCopyContentMode.FullContent, forceUseBackAndForth: true);

                // create new template store on server
                try
                {
                    templateId = this.CommunicationContext.ExecuteNoCatch<Guid>(service =>
                    {
                        // -1 sends no reference page index, matching the null-page case of
                        // CreateTemplateFromJob.
                        return service.ServiceCreateTemplate(catalogJobInfo.WorkingTemplate, -1, displayName, userSid, isPrivate);
                    }, "service.ServiceCreateTemplate(catalogJobInfo.WorkingTemplate, -1, displayName, userSid, isPrivate)");
                }
                catch (CommunicationException e)
                {
                    // sometimes "No RemoteCertificateValidationCallback is Set (Parameter 'InitiateSslHandshake')" is thrown by wcf service
                    LantavoTracer.TraceException(e, "THIS CATCH IS A TEMPORARY FIX ONLY.");
                }
            }

            return templateId;
        }

        /// <summary>
        /// No try/catch here, so whatever ExecuteNoCatch throws reaches the caller; the same holds
        /// for the rename and privacy calls below.
        /// </summary>
        public void DeleteTemplate(Guid templateId)
        {
            CommunicationContext.ExecuteNoCatch(service =>
                {
                    service.ServiceDeleteTemplate(templateId);
                }, "service.ServiceDeleteTemplate(templateId)");
        }

        public void RenameTemplate(Guid templateId, string newName)
        {
            CommunicationContext.ExecuteNoCatch(service =>
                {
                    service.ServiceRenameTemplate(templateId, newName);
                }, "service.ServiceRenameTemplate(templateId, newName)");
        }

        public void SetTemplatePrivacy(Guid templateId, bool isPrivate)
        {
            CommunicationContext.ExecuteNoCatch(service =>
            {
                service.ServiceSetTemplatePrivacy(templateId, isPrivate);
            }, "service.ServiceSetTemplatePrivacy(templateId, isPrivate)");
        }

        /// <summary>
        /// Both overloads reject a null argument, then request extended detection for the whole
        /// file.
        /// </summary>
        public void RequestExtendedFileDetails(LantavoJobFile jobFile)
        {
            if (jobFile == null)
            {
                throw new ArgumentNullException("jobFile");
            }
            this.RequestExtendedFileSizeDetection(jobFile);
        }

        /// <summary>
        /// A page must belong to a file, because extended detection is requested per file and not
        /// per page.
        /// </summary>
        public void RequestExtendedFileDetails(LantavoJobPage jobPage)
        {
            if (jobPage == null)
            {
                throw new ArgumentNullException("jobPage");
            }
            if (jobPage.JobFile == null)
            {
                throw new ArgumentException("JobFile cannot be null.", "jobPage");
            }

            this.RequestExtendedFileSizeDetection(jobPage.JobFile);
        }

        /// <summary>
        /// Only the catalog lookup runs under _jobCatalogLock, and an unknown jobKey does nothing.
        /// With modifyExistingPages false an empty list is passed. No page then gets the template's
        /// unitary content, but the job item still receives the full template content in the
        /// overload.
        /// </summary>
        public void ApplyTemplate(Guid jobKey, Guid templateId, bool modifyExistingPages, bool createWorkingTemplate)
        {
            // create list of pages to modify on main thread
            bool is_ok;
            LantavoJobItemsControllerJobInfo catalogJobInfo;
            lock (this._jobCatalogLock)
            {
                is_ok = this._jobInfoCatalog.TryGetValue(jobKey, out catalogJobInfo);
            }

            if (is_ok)
            {
                var pagesToModify = new List<LantavoJobPage>();
                if (modifyExistingPages)
                {
                    pagesToModify.AddRange(catalogJobInfo.JobItem.AllJobPages());
                }

                this.ApplyTemplate(jobKey, templateId, pagesToModify, createWorkingTemplate: createWorkingTemplate);
            }
        }

        /// <summary>
        /// Loads the template, retires the job's current working template id on the service and
        /// records the new id. It then copies content in three passes: unitary content from the
        /// template's first file into the chosen pages, full content into the job item while
        /// keeping its JobType, and storage-ignoring content into the working template's files.
        /// </summary>
        public void ApplyTemplate(Guid jobKey, Guid templateId, IEnumerable<LantavoJobPage> pagesToModify, bool createWorkingTemplate)
        {
            if (pagesToModify == null)
            {
                throw new ArgumentNullException("pagesToModify");
            }

            bool is_ok;
            LantavoJobItemsControllerJobInfo catalogJobInfo;
            lock (this._jobCatalogLock)
            {
                is_ok = this._jobInfoCatalog.TryGetValue(jobKey, out catalogJobInfo);
            }
            if (is_ok)
            {
                var jobTemplate = this.CommunicationContext.Execute<LantavoJobTemplate>(service =>
                    {
                        var tmpJobTemplate = service.ServiceGetTemplate(templateId, createWorkingTemplate: createWorkingTemplate);

                        // The warning is also traced when the template or its job item is null,
                        // not only when Providers is missing.
                        if (this.Providers != null && tmpJobTemplate?.JobItem != null)
                        {
                            tmpJobTemplate.JobItem.SetProvidersRecursively(this.Providers);
                            tmpJobTemplate.JobItem.InitializeManuallyRecursively();
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Providers are not set!");
                        }

                        return tmpJobTemplate;
                    }, "service.ServiceGetTemplate(templateId, createWorkingTemplate)");

                // Returning here means nothing is retired or copied, so the job keeps its current
                // template id.
                if (jobTemplate?.JobItem == null)
                {
                    LantavoTracer.TraceWarning("Template could not be loaded.");
                    return;
                }

                // retire the working template
                this.CommunicationContext.Execute(service =>
                {
                    service.ServiceRetireWorkingTemplate(catalogJobInfo.TemplateId);
                }, "service.ServiceRetireWorkingTemplate(catalogJobInfo.TemplateId)");

                // copy the new template Id
                catalogJobInfo.TemplateId = jobTemplate.Id;


                // copy content of unitaries from jobtemplate into existing job
                var preferedJobFile = jobTemplate.JobItem.JobFiles.First();
                // The template's job item needs at least one file, or the First() call above
                // throws InvalidOperationException, which this method does not catch. After each
                // page's copy, calculated adaptive values are cleared on every area of that page.
                foreach (var jobPage in pagesToModify)
                {
                    jobPage.CopyUnitaryContentFrom(preferedJobFile);
                    foreach (var jobArea in jobPage.JobAreas)
                    {
                        jobArea.PrintQualitySetting.ClearCalculatedAdaptiveValues();
                    }
                }

                // clear undo history prehistory
                var oldJobType = catalogJobInfo.JobItem.JobType;
                // JobType is saved before this full copy and written back after it, so applying a
                // template never changes the job's type.
                catalogJobInfo.JobItem.CopyContentFrom(jobTemplate.JobItem, LantavoCopyContentMode.FullContent, forceUseBackAndForth: true);
                catalogJobInfo.JobItem.JobType = oldJobType;


                // copy the dynamic state to the working template
                catalogJobInfo.WorkingTemplate.CopyContentFrom(
                    source: jobTemplate.JobItem, copyMode: LantavoCopyContentMode.IgnoreStorage, forceUseBackAndForth: true);
                foreach (var jobFile in catalogJobInfo.WorkingTemplate.JobFiles)
                {
                    // ScanSetting is copied, and its adaptive values cleared, only when both the
                    // working-template file and the preferred file have one.
                    if (jobFile.ScanSetting != null && preferedJobFile.ScanSetting != null)
                    {
                        jobFile.ScanSetting.CopyContentFromForTemplate(preferedJobFile.ScanSetting);
                        jobFile.ScanSetting.ClearCalculatedAdaptiveValues();
                    }
                    foreach (var jobPage in jobFile.JobPages)
                    {
                        jobPage.CopyUnitaryContentFrom(preferedJobFile);
                    }
                    foreach (var jobArea in jobFile.AllJobAreas())
                    {
                        jobArea.PrintQualitySetting.ClearCalculatedAdaptiveValues();
                    }
                }
            }
        }

        /// <summary>
        /// Both accounting caches are cleared together under _jobCatalogLock, the same lock that
        /// guards the catalog lookups in ApplyTemplate.
        /// </summary>
        public void ResetAccountingSetting()
        {
            lock (this._jobCatalogLock)
            {
                this._accountingSettingCatalogByKey.Clear();
                this._accountingSettingCatalogByType.Clear();
            }
        }

        /// <summary>
        /// A null path list returns null rather than an empty list. Each path maps to one file
        /// info, in input order.
        /// </summary>
        public List<ILantavoFileInfo> CreateFileInfosFromFilePaths(IEnumerable<string> filePaths)
        {
            if (filePaths != null)
            {
                return filePaths.Select(x => this._fileSystemFactory.CreateFileInfo(x)).ToList();
            }
            else
            {
                return null;
            }
        }


        // copy FileDetail properties from source to target
        // keeping old properties DownloadingSourceFile and DownloadFilePath of target
        // based on complete exchange of properties of source and target would result
        // in lost of these properties because they are set only once on server side.
        // So they shhould be set only if available.
        // optimized for server-client issues
        private static void CopyFileDetailPropertiesForJobReconstruction(LantavoJobFile target, LantavoJobFile source)
        {
            // Nothing happens if either file is null. A null source OriginalFileName leaves the
            // target's name as it is and turns a null target name into an empty string.
            // DownloadFilePath and DownloadingSourceFile are copied whatever their values. Target
            // pages are matched to source pages by PageIndex, and an unmatched page passes null,
            // which the page helper ignores. The file-level OriginalFileName is copied even when
            // either detail is null.
            if (source != null && target != null)
            {
                LantavoFileDetail sourceFileDetail = source.FileDetail;
                LantavoFileDetail targetFileDetail = target.FileDetail;
                if ((sourceFileDetail != null) && (targetFileDetail != null))
                {
                    string sourceOriginalFileName = sourceFileDetail.OriginalFileName;
                    if (sourceOriginalFileName != null)
                    {
                        targetFileDetail.OriginalFileName = sourceOriginalFileName;
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("'sourceFileDetail.OriginalFileName' is null. Does not get applied to 'targetFileDetail.OriginalFileName'.");
                        if (targetFileDetail.OriginalFileName == null)
                        {
                            targetFileDetail.OriginalFileName = string.Empty;
                            LantavoTracer.TraceWarning("'targetFileDetail.OriginalFileName' is null. Set to String.Empty now.");
                        }
                    }

                    // Copy Properties for Pages
                    targetFileDetail.DownloadFilePath = sourceFileDetail.DownloadFilePath;
                    targetFileDetail.DownloadingSourceFile = sourceFileDetail.DownloadingSourceFile;
                    foreach (var targetPage in targetFileDetail.PageDetails)
                    {
                        var sourcePage = sourceFileDetail.PageDetails.FirstOrDefault(x => x.PageIndex == targetPage.PageIndex);

                        CopyPageDetailPropertiesForJobReconstruction(targetPage, sourcePage);                        
                    }

                }
                target.OriginalFileName = source.OriginalFileName;
            }
        }

        // copy PageDetail properties from source to target
        // keeping old inked area of target, if inked area of source is executed
        // keeping old LegendLocation of target, if LegendLocation of source is -1
        // optimized for server-client issues
        private static void CopyPageDetailPropertiesForJobReconstruction(LantavoPageDetail target, LantavoPageDetail source)
        {
            if (source != null && target != null)
            {
                // inked area
                if(source.InkedArea.Area > 0)
                {
                    target.InkedArea.CopyContent(source.InkedArea);
                }
                // legend location
                if (source.LegendLocation != LantavoCorner.Undefined)
                {
                    target.LegendLocation = source.LegendLocation;
                }
            }
        }
    }
}
