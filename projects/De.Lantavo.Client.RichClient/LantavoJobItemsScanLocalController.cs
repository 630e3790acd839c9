/*
 * Adapts job item handling to a client that scans locally. Scan jobs and send/store jobs get the
 * current user stamped on them and are also handed to the client scan job manager, in addition to
 * the base submission. For Print, Scan or Queue jobs whose file the graphics engine can examine on
 * the client, file details are worked out locally instead of through the base upload path. The
 * three graphics engine event handlers take each event whose CustomId names such a job and build
 * job files or pages from the first file or page of the working template. All other events go to
 * the base handlers. Each handler traces and swallows exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    public class LantavoJobItemsScanLocalController : LantavoJobItemsController
    {
        /// <summary>
        /// Owner written when no user is authenticated and the job has no owner yet.
        /// </summary>
        private const string JobOwnerAnonymous = "-";


        private readonly ILantavoClientScanJobManager _clientScanJobManager;
        private readonly ILantavoAuthenticationProvider _authenticationProvider;
        /// <summary>
        /// Job types whose files are examined on the client; HasAny is used, so any one of these
        /// flags is enough.
        /// </summary>
        private readonly LantavoJobTypes _jobTypesWithoutUpload = LantavoJobTypes.Print | LantavoJobTypes.Scan | LantavoJobTypes.Queue;

        [Inject]
        public LantavoJobItemsScanLocalController(
            ILantavoCommunicationContext communicationContext, 
            ILantavoChangesManager changesManager, 
            ILantavoConnectionController connectionController, 
            ILantavoSettingController settingController, 
            ILantavoTargetController targetController, 
            ILantavoFileTransferController fileTransferController, 
            ILantavoUserAccountingController userAccountingController, 
            ILantavoMediaInfoController mediaInfoController, 
            ILantavoFileSystemFactory fileSystemFactory, 
            ILantavoGraphicsEngineController graphicsEngineController, 
            ILantavoJobTransferManager jobTransferManager, 
            ILantavoClientScanJobManager clientScanJobManager, 
            ILantavoScanAccountingController scanAccountingController, 
            ILantavoAuthenticationProvider authenticationProvider, 
            bool addPagesSuccessively, 
            LantavoAccountingStorageKey accountingStorageKey, 
            ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController, settingController, targetController, fileTransferController, userAccountingController, mediaInfoController, fileSystemFactory, graphicsEngineController, jobTransferManager, scanAccountingController, addPagesSuccessively, accountingStorageKey, providers)
        {
            if (clientScanJobManager == null)
            {
                throw new ArgumentNullException("clientScanJobManager");
            }
            if (authenticationProvider == null)
            {
                throw new ArgumentNullException("authenticationProvider");
            }

            _clientScanJobManager = clientScanJobManager;
            _authenticationProvider = authenticationProvider;
        }

        protected override void CancelFileSizeDetections(IEnumerable<string> fileIdentifiers)
        {
            if (fileIdentifiers == null)
            {
                throw new ArgumentNullException("fileIdentifiers");
            }

            // Each identifier must be Guid text. Select is lazy, so a bad string throws only once
            // the callback enumerates the keys.
            IEnumerable<Guid> jobKeys2Cancel = fileIdentifiers.Select(x => new Guid(x));
            ServiceCallbackCancelFileDetailDetection(jobKeys2Cancel);
        }

        protected override bool DoSubmitJob(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, Guid authenticationToken)
        {
            // Print and scan jobs with a scan part are queued locally and also submitted to the base
            // in Update mode, whatever mode the caller asked for; a print job without one goes to the server's queue.
            if (jobItem != null && jobItem.JobType.HasAny(LantavoJobTypes.Print | LantavoJobTypes.Scan) && jobItem.JobType.HasAny(LantavoJobTypes.AnyScan))
            {
                bool result = true;
                SetUserToScanJob(jobItem);

                // The non-short-circuiting & runs both the enqueue and the base submission even
                // when one of them fails; the base always gets Update mode here.
                result &= _clientScanJobManager.EnqueueScanJob(jobItem) & base.DoSubmitJob(jobItem, LantavoSubmissionMode.Update, authenticationToken);

                return result;
            }         
            // Only reached when the first branch did not apply. The job gets the Archiving flag,
            // and the original is submitted with the caller's mode.
            if (jobItem != null && jobItem.JobType.HasAny(LantavoJobTypes.Send | LantavoJobTypes.Store))
            {
                bool result = true;

                jobItem.JobType |= LantavoJobTypes.Archiving;

                // Scanning is queued only while at least one file is not yet Scanned; the manager
                // gets a deep clone with Providers and user info set, so the original submitted
                // below is a separate object.
                if (jobItem.JobFiles.Any(x => x.ScanSetting.ScanStatus != LantavoProcessingStatuses.Scanned))
                {
                    var cloneJobItem = LantavoNewTools.DeepClone(jobItem);
                    cloneJobItem.SetProvidersRecursively(Providers);
                    SetUserToScanJob(cloneJobItem);
                    result &= _clientScanJobManager.EnqueueScanJob(cloneJobItem);
                }
                result &= base.DoSubmitJob(jobItem, submissionMode, authenticationToken);

                return result;
            }
            // Any other job type, or a null job, passes to the base unchanged.
            return base.DoSubmitJob(jobItem, submissionMode, authenticationToken);
        }

        /// <summary>
        /// With no authenticated user, an existing owner is kept (otherwise "-" is used) and
        /// UserSid becomes "-1". With a user, owner and SID are overwritten from it. The final
        /// check keeps JobOwner non-null, for example when the user's DisplayName is null.
        /// </summary>
        private void SetUserToScanJob(LantavoJobItem jobItem)
        {
            var user = _authenticationProvider.Authentication?.User;
            if (user == null)
            {
                if (string.IsNullOrEmpty(jobItem.JobOwner))
                {
                    jobItem.JobOwner = JobOwnerAnonymous;
                }
                jobItem.AccountingSetting.UserSid = "-1";
            }
            else
            {
                jobItem.JobOwner = user.DisplayName;
                jobItem.AccountingSetting.UserSid = user.Sid;
            }

            if (jobItem.JobOwner == null)
            {
                jobItem.JobOwner = string.Empty;
            }
        }

        protected override void InitiateFileAdding(Guid jobKey, ILantavoFileInfoBasic fileInfo, Guid templateId, LantavoJobPage placeholderJobPage, bool doColorDetection)
        {
            // An empty template id is only traced; processing continues.
            if (templateId == Guid.Empty)
            {
                LantavoTracer.TraceError("The templateId for the FileInteraction with the jobKey {0} shouldn't be Guid.Empty.", jobKey);
            }

            bool doClientSideDetection = false;
            if ((GraphicsEngineProvider != null) && GraphicsEngineProvider.CanDoDetectionInClient(fileInfo))
            {
                var jobInfo = GetJobInfoOrNullByKey(jobKey);
                if ((jobInfo?.JobItem != null) && (jobInfo.JobItem.JobType.HasAny(_jobTypesWithoutUpload)))
                {
                    doClientSideDetection = true;

                    // The new interaction id doubles as the file fingerprint and the job file's
                    // HashCode.
                    var interactionId = Guid.NewGuid();
                    fileInfo.Fingerprint = interactionId.ToString();

                    // The job key becomes the custom id of the interaction and of the detection
                    // call, and the event handlers below use e.CustomId to find the job again.
                    Guid? jobKeyInner = jobKey;
                    CreateInteractionCardWithFileForAdd(jobKeyInner, interactionId, placeholderJobPage);

                    // The job file is cloned from the structure of the working template's first
                    // file, so a template without files throws here.
                    var jobFile = LantavoJobItemHelperStatic.CreateJobFileStructure(jobInfo.WorkingTemplate.JobFiles.First());
                    jobFile.HashCode = fileInfo.Fingerprint;
                    jobFile.OriginalFileName = fileInfo.FullPath;
                    foreach (var jobArea in jobFile.AllJobAreas())
                    {
                        jobArea.Providers = Providers;
                    }
                    jobFile.InitializeManuallyRecursively();
                    ServiceCallbackHandleJobFileConstructed(interactionId, jobKeyInner, jobFile);

                    // The card's action sets the constructed job file on the file interaction when
                    // it runs.
                    CreateInteractionCard(jobKeyInner, 
                                interactionId, 
                                LantavoInteractionCategory.JobFileForAdding, 
                                jobFile.FileIndex, 
                                null, 
                                (processSynchronizer) =>
                                    {
                                        SetJobFileForFileInteraction(interactionId, jobFile);
                                        return processSynchronizer.CreateCompletedTask();
                                    });

                    // The sub-process callback marks the job file's preparation as Success.
                    AddSubProcessForFileInteraction(interactionId, false, 2, (jf, fi) => jf.PreparationStatus = LantavoPreparationStatuses.Success);

                    // Starts the detection on the client; results come back through the three
                    // event handlers below.
                    GraphicsEngineProvider.CalculateFileDetails(interactionId, jobKeyInner, fileInfo, false, doColorDetection);
                }
            }

            if (!doClientSideDetection)
            {
                // Used when the engine is missing, cannot examine this file, or the job has none
                // of the client-side types.
                base.InitiateFileAdding(jobKey, fileInfo, templateId, placeholderJobPage, doColorDetection);
            }
        }

        /// <summary>
        /// Builds the job page from the template's first page and reports it with the event's
        /// index. Events not tied to a client-side job, or without CustomId, go to the base
        /// handler.
        /// </summary>
        protected override void GraphicsEngineProvider_PageDetailAvailable(object sender, LantavoGraphicsEngineProviderPageDetailEventArgs e)
        {
            try
            {
                bool hasDone = false;
                if (e.CustomId != null)
                {
                    var jobInfo = GetJobInfoOrNullByKey(e.CustomId.Value);
                    if ((jobInfo?.JobItem != null) && (jobInfo.JobItem.JobType.HasAny(_jobTypesWithoutUpload)))
                    {
                        var jobPage = LantavoJobItemHelperStatic.CreateJobPageStructure(e.PageDetail, jobInfo.WorkingTemplate.JobPages.First());
                        jobPage.InitializeManuallyRecursively();
                        ServiceCallbackHandlePageDetailFinished(e.InteractionId, e.CustomId, jobPage, e.PageDetail, e.IndexWithinPageDetails);
                        hasDone = true;
                    }
                }
                if(!hasDone)
                {
                    base.GraphicsEngineProvider_PageDetailAvailable(sender, e);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Builds the job file from the file detail and its original file name, attaches Providers,
        /// then reports the initialized file; other events go to the base handler.
        /// </summary>
        protected override void GraphicsEngineProvider_FileDetailsInitialized(object sender, LantavoGraphicsEngineProviderFileDetailEventArgs e)
        {
            try
            {
                bool hasDone = false;
                if (e.CustomId != null)
                {
                    var jobInfo = GetJobInfoOrNullByKey(e.CustomId.Value);
                    if ((jobInfo?.JobItem != null) && (jobInfo.JobItem.JobType.HasAny(_jobTypesWithoutUpload)))
                    {
                        var jobFile = LantavoJobItemHelperStatic.CreateJobFileStructure(e.FileDetail, e.FileDetail.OriginalFileName, jobInfo.WorkingTemplate.JobFiles.First());
                        jobFile.SetProvidersRecursively(Providers);
                        jobFile.InitializeManuallyRecursively();
                        ServiceCallbackHandleFileDetailInitialized(e.InteractionId, e.CustomId, jobFile);
                        hasDone = true;
                    }
                }
                if(!hasDone)
                {
                    base.GraphicsEngineProvider_FileDetailsInitialized(sender, e);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Reports the finished job file. A matching job with a null FileDetail still counts as
        /// handled, so the base handler is skipped and nothing is reported.
        /// </summary>
        protected override void GraphicsEngineProvider_FileDetailsDone(object sender, LantavoGraphicsEngineProviderFileDetailEventArgs e)
        {
            try
            {
                bool hasDone = false;
                if (e.CustomId != null)
                {
                    var jobInfo = GetJobInfoOrNullByKey(e.CustomId.Value);
                    if ((jobInfo?.JobItem != null) && (jobInfo.JobItem.JobType.HasAny(_jobTypesWithoutUpload)))
                    {
                        var fileDetail = e.FileDetail;
                        if (fileDetail != null)
                        {
                            var jobFile = LantavoJobItemHelperStatic.CreateJobFileStructure(fileDetail, fileDetail.OriginalFileName, jobInfo.WorkingTemplate.JobFiles.First());
                            jobFile.InitializeManuallyRecursively();
                            ServiceCallbackHandleFileDetailFinished(e.InteractionId, e.CustomId, jobFile);
                        }
                        hasDone = true;
                    }
                }
                if(!hasDone)
                {
                    base.GraphicsEngineProvider_FileDetailsDone(sender, e);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
