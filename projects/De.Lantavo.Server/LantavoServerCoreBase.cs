using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Printer;
using De.Lantavo.Server.Logic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Implements every operation of <see cref="ILantavoService"/> by handing it to the manager in charge.
    /// Operations whose manager needs the caller take the client from the current session.
    /// </summary>
    public abstract class LantavoServerCoreBase : ILantavoService
    {
        #region ***** PrivateMembers  ****************************************************
        private readonly ILantavoProviders _providers;
        private readonly ILantavoSessionManager _sessionManager;
        private readonly ILantavoSettingManager _settingManager;
        private readonly ILantavoPresetManager<LantavoScanQualityPreset> _scanQualityPresetManager;
        private readonly ILantavoStampPresetManager _stampPresetManager;
        private readonly ILantavoStampImageManager _stampImageManager;
        private readonly ILantavoImagePresetManager _imagePresetManager;
        private readonly ILantavoPresetManager<LantavoFontEntry> _fontPresetManager;
        private readonly ILantavoPageSizeManager _pageSizeManager;
        private readonly ILantavoTemplateManager _templateManager;
        private readonly IMidaNorManager _mailboxManager;
        private readonly ILantavoJobManager _jobManager;
        private readonly ILantavoFileRoutingManager _fileRoutingManager;
        private readonly ILantavoFileTransferManager _fileTransferManager;
        private readonly ILantavoFileDetailManagerOffline _fileDetailManagerOffline;
        private readonly ILantavoFileDetailManager _fileDetailManager;
        private readonly ILantavoPrintServiceManager _printServiceManager;
        private readonly ILantavoTargetManager _targetManager;
        private readonly ILantavoMediaManager _mediaManager;
        private readonly ILantavoLicenseManager _licenseManager;
        private readonly ILantavoTagManager _tagManager;
        private readonly ILantavoEngineJobManager _engineJobManager;
        private readonly ILantavoPreviewManager _previewManager;
        private readonly ILantavoPresetManager<LantavoPrintQualityPreset> _printQualityPresetManager;
        private readonly ILantavoPresetManager<LantavoFoldingPreset> _foldingPresetManager;
        private readonly ILantavoPresetManager<LantavoColorProfile> _colorProfileManager;
        private readonly ILantavoPresetManager<LantavoScalingPlacementPreset> _scalingPlacementPresetManager;
        private readonly ILantavoPresetManager<LantavoHpglPreset> _hpglPresetManager;
        private readonly ILantavoPresetManager<LantavoPsPreset> _postscriptPresetManager;
        private readonly ILantavoNotificationManager _notificationManager;
        private readonly ILantavoSoftwareUpdateManager _softwareUpdateManager;
        private readonly ILantavoScannerManager _scannerManager;
        private readonly ILantavoUserAccountingManager _userAccountingManager;
        private readonly ILantavoPresetManager<LantavoHotFolderPreset> _hotFolderPresetManager;
        private readonly ILantavoPowerSaveManager _powerSaveManager;
        private readonly ILantavoPresetManager<LantavoEmailPrintPreset> _emailPrintPresetManager;
        private readonly ILantavoGraphicsEngineManager _graphicsEngineManager;
        private readonly ILantavoLogFileManager _logFileManager;
        private readonly ILantavoAccountingLogManager _accountingLogManager;
        private readonly ILantavoPresetManager<LantavoFileFormatOutputPreset> _fileFormatOutputPresetManager;
        private readonly ILantavoPresetManager<LantavoTechnicalLabelPreset> _technicalLabelPresetManager;
        #endregion ***** PrivateMembers  ************************************************

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoServerCoreBase" /> class with the managers of the server.
        /// </summary>
        protected LantavoServerCoreBase(ILantavoProviders providers, ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager,
            ILantavoPresetManager<LantavoScanQualityPreset> scanQualityPresetManager, ILantavoStampPresetManager stampPresetManager,
            ILantavoStampImageManager stampImageManager, ILantavoImagePresetManager imagePresetManager,
            ILantavoPresetManager<LantavoFontEntry> fontPresetManager, ILantavoPageSizeManager pageSizeManager,
            ILantavoTemplateManager templateManager, IMidaNorManager mailboxManager, ILantavoJobManager jobManager, ILantavoFileRoutingManager fileRoutingManager,
            ILantavoFileTransferManager fileTransferManager, ILantavoFileDetailManagerOffline fileDetailManagerOffline, ILantavoFileDetailManager fileDetailManager, ILantavoPrintServiceManager printServiceManager,
            ILantavoTargetManager targetManager, ILantavoMediaManager mediaManager, ILantavoLicenseManager licenseManager,
            ILantavoTagManager tagManager, ILantavoEngineJobManager engineJobManager,
            ILantavoPreviewManager previewManager, ILantavoPresetManager<LantavoPrintQualityPreset> printQualityPresetManager, ILantavoPresetManager<LantavoFoldingPreset> foldingPresetManager,
            ILantavoPresetManager<LantavoColorProfile> colorProfileManager, ILantavoPresetManager<LantavoScalingPlacementPreset> scalingPlacementPresetManager,
            ILantavoPresetManager<LantavoHpglPreset> hpglPresetManager, ILantavoPresetManager<LantavoPsPreset> postscriptPresetManager,
            ILantavoNotificationManager notificationManager, ILantavoSoftwareUpdateManager softwareUpdateManager, ILantavoScannerManager scannerManager, ILantavoUserAccountingManager userAccountingManager,
            ILantavoPresetManager<LantavoHotFolderPreset> hotFolderPresetManager, ILantavoPowerSaveManager powerSaveManager, ILantavoPresetManager<LantavoEmailPrintPreset> emailPrintPresetManager,
            ILantavoGraphicsEngineManager graphicsEngineManager, ILantavoLogFileManager logFileManager, ILantavoAccountingLogManager accountingLogManager, ILantavoPresetManager<LantavoFileFormatOutputPreset> fileFormatOutputPresetManager, ILantavoPresetManager<LantavoTechnicalLabelPreset> technicalLabelPresetManager)
        {
            _providers = providers;
            _sessionManager = sessionManager;
            _settingManager = settingManager;
            _scanQualityPresetManager = scanQualityPresetManager;
            _stampPresetManager = stampPresetManager;
            _stampImageManager = stampImageManager;
            _imagePresetManager = imagePresetManager;
            _fontPresetManager = fontPresetManager;
            _pageSizeManager = pageSizeManager;
            _templateManager = templateManager;
            _mailboxManager = mailboxManager;
            _jobManager = jobManager;
            _fileRoutingManager = fileRoutingManager;
            _fileTransferManager = fileTransferManager;
            _fileDetailManagerOffline = fileDetailManagerOffline;
            _fileDetailManager = fileDetailManager;
            _printServiceManager = printServiceManager;
            _targetManager = targetManager;
            _mediaManager = mediaManager;
            _licenseManager = licenseManager;
            _tagManager = tagManager;
            _engineJobManager = engineJobManager;
            _previewManager = previewManager;
            _printQualityPresetManager = printQualityPresetManager;
            _foldingPresetManager = foldingPresetManager;
            _colorProfileManager = colorProfileManager;
            _scalingPlacementPresetManager = scalingPlacementPresetManager;
            _hpglPresetManager = hpglPresetManager;
            _postscriptPresetManager = postscriptPresetManager;
            _notificationManager = notificationManager;
            _softwareUpdateManager = softwareUpdateManager;
            _scannerManager = scannerManager;
            _userAccountingManager = userAccountingManager;
            _hotFolderPresetManager = hotFolderPresetManager;
            _powerSaveManager = powerSaveManager;
            _emailPrintPresetManager = emailPrintPresetManager;
            _graphicsEngineManager = graphicsEngineManager;
            _logFileManager = logFileManager;
            _accountingLogManager = accountingLogManager;
            _fileFormatOutputPresetManager = fileFormatOutputPresetManager;
            _technicalLabelPresetManager = technicalLabelPresetManager;
        }

        #region ***** Properties  ****************************************************

        /// <summary>
        /// Gets the user accounting manager.
        /// </summary>
        protected ILantavoUserAccountingManager UserAccountingManager
        {
            get { return _userAccountingManager; }
        }

        #endregion ***** Properties  ************************************************

        #region ***** Helpers  ****************************************************

        /// <summary>
        /// Gets the session of the calling client; false (and a trace) when there is none.
        /// </summary>
        protected bool TryGetCurrentSessionInfo(out LantavoSessionInfo session, string methodName)
        {
            session = _sessionManager.GetCurrentSessionInfo();
            if (session == null)
            {
                LantavoTracer.TraceWarning("{0}: no session for the calling client.", methodName);
            }
            return session != null;
        }

        /// <summary>
        /// Gets the authentication of the token in the caller's session; a token no user was authenticated with (a client
        /// without a logged-on user sends Guid.Empty) is the anonymous user, whose jobs get the anonymous owner.
        /// </summary>
        private LantavoSessionAuthenticationInfo GetAuthentication(Guid authenticationToken, string methodName)
        {
            LantavoSessionInfo session;
            return TryGetCurrentSessionInfo(out session, methodName) ? session.GetAuthentications(authenticationToken).FirstOrDefault() ?? new LantavoSessionAuthenticationInfo(null) : null;
        }

        private static void RunMaybeAsynchronously(bool asynchronously, Action action)
        {
            if (asynchronously)
            {
                Task.Run(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }
                });
            }
            else
            {
                action();
            }
        }

        #endregion ***** Helpers  ************************************************

        #region ***** Session  ****************************************************

        public IEnumerable<LantavoClaim> ServiceLogOn(Guid clientId, LantavoClientTypes clientType)
        {
            _sessionManager.LogOn(clientId, clientType);
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            return new List<LantavoClaim> { new LantavoClaim(LantavoClaim.VersionClaimType, version, "Possess") };
        }

        public void ServiceLogOff()
        {
            _sessionManager.LogOff();
        }

        public IEnumerable<string> ServiceGetStatus()
        {
            return new List<string>
            {
                "ServerType: " + _settingManager.ServerType,
                "Version: " + Assembly.GetExecutingAssembly().GetName().Version,
                "PendingJobs: " + (_jobManager.Initialized ? _jobManager.ClonedPendingJobs.Count : 0),
                "PendingJobsQueueStatus: " + _jobManager.PendingJobsQueueStatus,
            };
        }

        #endregion ***** Session  ************************************************

        #region ***** Job items and queues  ****************************************************

        public void ServiceConstructNewJobItem(Guid customId, LantavoTemplateRequestOption templateOptions)
        {
            _jobManager.ConstructNewJobItem(customId, templateOptions);
        }

        public void ServiceConstructNewJobItemFromExisting(Guid customId, long jobItemId, bool onlyNotPrintedItems, bool getWorkingTemplate, string securityToken, bool getLastJobTemplate)
        {
            _jobManager.ConstructNewJobItemFromExisting(customId, jobItemId, onlyNotPrintedItems, getWorkingTemplate, securityToken, getLastJobTemplate);
        }

        public LantavoJobItemSubset ServiceGetJobItemSubset(long id)
        {
            return _jobManager.GetJobItemSubset(id);
        }

        public void ServiceOpenJobItem(Guid customId, long jobItemId, bool getWorkingTemplate, string securityToken)
        {
            LantavoSessionInfo session;
            if (TryGetCurrentSessionInfo(out session, nameof(ServiceOpenJobItem)))
            {
                _jobManager.OpenJobItem(session.ClientId, customId, jobItemId, getWorkingTemplate, securityToken);
            }
        }

        public IEnumerable<LantavoJobItemSubset> ServiceGetJobsInQueue(LantavoJobQueue queue)
        {
            switch (queue)
            {
                case LantavoJobQueue.Queue:
                    return _jobManager.ClonedPendingJobs;
                case LantavoJobQueue.HistoryQueue:
                    return _jobManager.ClonedAllFinishedJobs;
                case LantavoJobQueue.StoredJobsQueue:
                    return _jobManager.ClonedStoredJobs;
                default:
                    return new List<LantavoJobItemSubset>();
            }
        }

        public void ServiceMovePendingJobs(IEnumerable<long> jobItemIds, int value, bool moveRelative)
        {
            _jobManager.MovePendingJobs(jobItemIds, value, moveRelative);
        }

        public void ServiceModifyJobStatus(IEnumerable<long> jobItemIds, LantavoJobItemModification modification, Guid authenticationToken)
        {
            _jobManager.ModifyJobStatus(jobItemIds, modification, GetAuthentication(authenticationToken, nameof(ServiceModifyJobStatus)));
        }

        public LantavoPendingJobsQueueStatus ServiceGetPendingJobsQueueStatus()
        {
            return _jobManager.PendingJobsQueueStatus;
        }

        public void ServiceSetPendingJobsQueueStatusPaused(bool paused)
        {
            var status = _jobManager.PendingJobsQueueStatus;
            _jobManager.PendingJobsQueueStatus = paused ? status | LantavoPendingJobsQueueStatus.Pause : status & ~LantavoPendingJobsQueueStatus.Pause;
        }

        public void ServiceSetPendingJobsQueueStatusUrgentOnly(bool urgentJobsOnly)
        {
            var status = _jobManager.PendingJobsQueueStatus;
            _jobManager.PendingJobsQueueStatus = urgentJobsOnly ? status | LantavoPendingJobsQueueStatus.StopPrintUrgent : status & ~LantavoPendingJobsQueueStatus.StopPrintUrgent;
        }

        public void ServiceReleasePendingJobsWithSecurityToken(string securityToken, IEnumerable<long> jobItemIds)
        {
            _jobManager.ReleasePendingJobsWithSecurityToken(securityToken, jobItemIds);
        }

        public void ServiceReleaseJobHoldWithWastage(IEnumerable<long> jobItemIds)
        {
            _jobManager.ReleaseJobHoldWithWastage(jobItemIds);
        }

        public void ServiceSubmitJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, Guid authenticationToken)
        {
            _jobManager.StoreSubmittedJobItem(jobItem, submissionMode, GetAuthentication(authenticationToken, nameof(ServiceSubmitJobItem)));
        }

        public void ServiceUndoOpenJobItem(long jobItemId)
        {
            LantavoSessionInfo session;
            if (TryGetCurrentSessionInfo(out session, nameof(ServiceUndoOpenJobItem)))
            {
                _jobManager.UndoOpenJobItem(jobItemId, session.ClientType);
            }
        }

        public LantavoJobQueueStatus ServiceGetJobQueueStatus(LantavoJobQueue queue)
        {
            return _jobManager.GetJobQueueStatus(queue);
        }

        #endregion ***** Job items and queues  ************************************************

        #region ***** File interaction and transfer  ****************************************************

        public void ServiceProcessFileInteractionReply(Guid interactionId, bool transferNeeded)
        {
            LantavoSessionInfo session;
            if (TryGetCurrentSessionInfo(out session, nameof(ServiceProcessFileInteractionReply)))
            {
                _fileTransferManager.HandleProcessFileInteractionReply(session.ClientId, interactionId, transferNeeded);
            }
        }

        public void ServiceInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
        {
            LantavoSessionInfo session;
            if (TryGetCurrentSessionInfo(out session, nameof(ServiceInitiateFileInteraction)))
            {
                _fileRoutingManager.HandleInitiateFileInteraction(new LantavoFileInteractionCard(session.ClientId, interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption?.DetectColor ?? false, fileDetectionOption?.TemplateId));
            }
        }

        public void ServiceBeginSaveFile(Guid interactionId)
        {
            _fileTransferManager.HandleBeginSaveFile(interactionId);
        }

        public void ServiceEndSaveFile(Guid interactionId)
        {
            _fileTransferManager.HandleEndSaveFile(interactionId);
        }

        public void ServiceCancelSaveFile(Guid interactionId)
        {
            _fileTransferManager.HandleCancelSaveFile(interactionId);
        }

        public void ServiceSaveFilePackage(Guid interactionId, byte[] package)
        {
            _fileTransferManager.HandleSaveFilePackage(interactionId, package);
        }

        public IEnumerable<string> ServiceRequestFileUpload(Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable)
        {
            LantavoSessionInfo session;
            return TryGetCurrentSessionInfo(out session, nameof(ServiceRequestFileUpload))
                ? _fileTransferManager.RequestFileUpload(session.ClientId, customId, uploadCategory, fileFingerprints, checkFiles, transferOnlyIfNoUnavailable)
                : fileFingerprints;
        }

        #endregion ***** File interaction and transfer  ************************************************

        #region ***** Previews  ****************************************************

        public bool ServiceRequestStandardPreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize)
        {
            LantavoSessionInfo session;
            return TryGetCurrentSessionInfo(out session, nameof(ServiceRequestStandardPreviewTransfer))
                && _previewManager.RequestStandardPreviewTransfer(session.ClientId, customId, fileFingerprint, pageIndex, standardPreviewSize);
        }

        public bool ServiceRequestCustomPreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, LantavoPixelSize previewSize)
        {
            LantavoSessionInfo session;
            return TryGetCurrentSessionInfo(out session, nameof(ServiceRequestCustomPreviewTransfer))
                && _previewManager.RequestCustomPreviewTransfer(session.ClientId, customId, fileFingerprint, pageIndex, previewSize);
        }

        public void ServiceCancelPreviewCreation(IEnumerable<Guid> requestIds)
        {
            _previewManager.CancelPreviewCreation(requestIds);
        }

        public bool ServiceRequestTilePreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer)
        {
            LantavoSessionInfo session;
            return TryGetCurrentSessionInfo(out session, nameof(ServiceRequestTilePreviewTransfer))
                && _previewManager.RequestTilePreviewTransfer(session.ClientId, customId, fileFingerprint, pageIndex, tiles, previewSizeWithScaling, filterContainer);
        }

        public bool ServiceRequestStandardPreviewStream(Guid? customId, string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize)
        {
            return ServiceRequestStandardPreviewTransfer(customId, fileFingerprint, pageIndex, standardPreviewSize);
        }

        public byte[] ServiceGetPreviewStream(string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize)
        {
            LantavoPixelSize previewSize;
            if (!_settingManager.StandardPreviewSizeDictionary.TryGetValue(standardPreviewSize, out previewSize))
            {
                return null;
            }
            // The preview manager names its preview files "<fingerprint>_<page>_<width>x<height>.png".
            var previewFilePath = Path.Combine(_settingManager.ServerSetting.PreviewDirectory, fileFingerprint + "_" + pageIndex + "_" + previewSize.Width + "x" + previewSize.Height + ".png");
            return File.Exists(previewFilePath) ? File.ReadAllBytes(previewFilePath) : null;
        }

        #endregion ***** Previews  ************************************************

        #region ***** File and page detail  ****************************************************

        public void ServiceClientFileDetailInit(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail)
        {
            _fileDetailManagerOffline.ClientFileDetailInit(interactionId, customId, fileDetail);
        }

        public void ServiceClientFileDetailDone(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail)
        {
            _fileDetailManagerOffline.ClientFileDetailDone(interactionId, customId, fileDetail);
        }

        public void ServiceClientPageDetailDone(Guid interactionId, Guid? customId, LantavoPageDetail pageDetail, int indexWithinPageDetails)
        {
            _fileDetailManagerOffline.ClientPageDetailDone(interactionId, customId, pageDetail, indexWithinPageDetails);
        }

        public void ServiceCancelFileSizeDetections(IEnumerable<string> fileIdentifiers)
        {
            _fileDetailManager.CancelFileSizeDetections(fileIdentifiers);
        }

        #endregion ***** File and page detail  ************************************************

        #region ***** Print service  ****************************************************

        public void ServiceUpdateJobObjectProgress(long jobObjectId, double progress)
        {
            _jobManager.UpdateJobObjectProgress(jobObjectId, progress);
        }

        public void ServiceUpdateJobObjectStatus(IEnumerable<Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>> statusChanges)
        {
            _jobManager.UpdateJobObjectStatus(statusChanges);
        }

        public void ServiceUpdateJobObjectCostTrackingData(long jobObjectId, LantavoCostTrackingData costTrackingData)
        {
            _jobManager.UpdateJobObjectCostTrackingData(jobObjectId, costTrackingData);
        }

        public void ServiceUpdatePrinterStateInfo(LantavoPrinterStateInfo printerStateInfo, long printerId)
        {
            LantavoSessionInfo session;
            if (TryGetCurrentSessionInfo(out session, nameof(ServiceUpdatePrinterStateInfo)))
            {
                _targetManager.UpdatePrinterStateInfo(printerStateInfo, printerId, session.ClientType);
            }
        }

        public void ServiceNotifyPrinterIdle(long printerId)
        {
            _engineJobManager.RequestJobForPrinter(printerId);
        }

        public IEnumerable<LantavoPrintServiceInfo> ServiceGetPrintServiceInfos()
        {
            return _sessionManager.GetActivePrintServiceInfos();
        }

        #endregion ***** Print service  ************************************************

        #region ***** Printers and targets  ****************************************************

        public IEnumerable<LantavoPrinterInfo> ServiceGetAvailablePrinterInfos()
        {
            return _targetManager.AvailablePrinterInfos;
        }

        public long ServiceAddInstalledPrinter(LantavoInstalledPrinter target)
        {
            return _targetManager.AddTarget(target);
        }

        public void ServiceDeleteTarget(long targetId)
        {
            _targetManager.DeleteTarget(targetId);
        }

        public void ServiceUpdateInstalledPrinter(LantavoInstalledPrinter target)
        {
            _targetManager.UpdateTarget(target);
        }

        public IEnumerable<LantavoInstalledPrinter> ServiceGetInstalledPrinters()
        {
            return _targetManager.ClonedInstalledPrinters;
        }

        public void ServiceExecuteHostPrinterAction(LantavoOpenApiExecuteFunction function, int additionalParameter)
        {
            _targetManager.ExecuteHostPrinterAction(function, additionalParameter);
        }

        public void ServiceResetHostPrinterCounter(LantavoHostPrinterCounterReset resetMethod)
        {
            _targetManager.ResetHostPrinterCounter(resetMethod);
        }

        #endregion ***** Printers and targets  ************************************************

        #region ***** Tags and media  ****************************************************

        public void ServiceAddUpdateMediaTags(IEnumerable<LantavoTag> entriesToChange)
        {
            _tagManager.AddUpdateMediaTags(entriesToChange);
        }

        public void ServiceAddUpdatePrintModeTags(IEnumerable<LantavoPrintModeTag> entriesToChange)
        {
            _tagManager.AddUpdatePrintModeTags(entriesToChange);
        }

        public IEnumerable<LantavoPrintModeTag> ServiceGetPrintModeTags()
        {
            return _tagManager.PrintModeTags;
        }

        public IEnumerable<LantavoTag> ServiceGetMediaTags()
        {
            return _tagManager.MediaTags;
        }

        public LantavoMediaInfo ServiceGetMediaInfo(LantavoMediaIdentifier identifier)
        {
            return _mediaManager.GetMediaInfo(identifier);
        }

        public LantavoMediaPrintModeVersionPath ServiceGetMediaPrintModeVersionPath(LantavoMediaPrintModeIdentifier mediaPrintModeIdentifier)
        {
            return _mediaManager.GetMediaPrintModeVersionPath(mediaPrintModeIdentifier);
        }

        public IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaInfoSubsetsByTargetId(long targetId)
        {
            return _mediaManager.GetMediaInfoSubsetsByTargetId(targetId);
        }

        public IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaInfoSubsetsByMediaGroupId(long mediaGroupId)
        {
            return _mediaManager.GetMediaInfoSubsetsByMediaGroupId(mediaGroupId);
        }

        public void ServiceSetUserMediaTags(long mediaId, long mediaGroupId, IEnumerable<int> tags)
        {
            _mediaManager.SetUserMediaTags(mediaId, mediaGroupId, tags);
        }

        public void ServiceSetUserPrintModeTags(LantavoMediaIdentifier mediaIdentifier, IDictionary<int, int> printModeForTag)
        {
            _mediaManager.SetUserPrintModeTags(mediaIdentifier, printModeForTag);
        }

        public IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaTemplateSubsetsByTargetId(long targetId)
        {
            return _mediaManager.GetMediaTemplateSubsetsByTargetId(targetId);
        }

        public long ServiceGetUniqueMediaIdForTarget(long targetId)
        {
            return _mediaManager.GetUniqueMediaIdForTarget(targetId);
        }

        public void ServiceChangeMedia(long mediaId, long mediaGroupId, string newName, bool isFavorite, int order)
        {
            _mediaManager.ChangeMedia(mediaId, mediaGroupId, newName, isFavorite, order);
        }

        public void ServiceRenameMedia(long mediaId, long mediaGroupId, string newName)
        {
            _mediaManager.RenameMedia(mediaId, mediaGroupId, newName);
        }

        public void ServiceDeleteMedium(long mediaId, long mediaGroupId)
        {
            _mediaManager.DeleteMedia(mediaId, mediaGroupId);
        }

        public long ServiceCreateMediaByCloningMedia(long mediaId, long mediaGroupId, string newMediaName, string newMediaTypeBidi, bool isFavorite, int order)
        {
            return _mediaManager.CloneMedia(mediaId, mediaGroupId, newMediaName, newMediaTypeBidi, isFavorite, order);
        }

        public long ServiceCreateMediaByCloningTemplate(long printerId, string mediaTypeParameter, string mediaSubTypeParameter, string newMediaName, bool isFavorite)
        {
            return _mediaManager.CloneMediaByTemplate(printerId, mediaTypeParameter, mediaSubTypeParameter, newMediaName, isFavorite);
        }

        public bool ServiceRequestIccDownload(Guid? customId, long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier)
        {
            LantavoSessionInfo session;
            return TryGetCurrentSessionInfo(out session, nameof(ServiceRequestIccDownload))
                && _mediaManager.RequestIccDownload(session.ClientId, customId, targetId, mediaIdentifier, printModeIdentifier);
        }

        #endregion ***** Tags and media  ************************************************

        #region ***** Page sizes  ****************************************************

        public void ServiceAddUpdatePageSizeHelper(IEnumerable<LantavoPageSizeHelper> entries)
        {
            _pageSizeManager.AddUpdatePageSizeHelper(entries);
        }

        public void ServiceAddUpdatePageSizeGroupHelper(IEnumerable<LantavoPageSizeGroupHelper> entries)
        {
            _pageSizeManager.AddUpdatePageSizeGroupHelper(entries);
        }

        public void ServiceAddUpdatePageSizeMainGroup(IEnumerable<LantavoPageSizeMainGroup> entries)
        {
            _pageSizeManager.AddUpdatePageSizeMainGroup(entries);
        }

        public IEnumerable<LantavoPageSizeHelper> ServiceGetPageSizeHelpers()
        {
            return _pageSizeManager.PageSizeHelperList;
        }

        public IEnumerable<LantavoPageSizeGroupHelper> ServiceGetPageSizeGroupHelpers()
        {
            return _pageSizeManager.PageSizeGroupHelperList;
        }

        public IEnumerable<LantavoPageSizeMainGroup> ServiceGetPageSizeMainGroups()
        {
            return _pageSizeManager.PageSizeMainGroupList;
        }

        #endregion ***** Page sizes  ************************************************

        #region ***** Presets  ****************************************************

        public void ServiceAddUpdateScanQualityPresets(IEnumerable<LantavoScanQualityPreset> entries) { _scanQualityPresetManager.AddUpdatePresets(entries); }

        public void ServiceAddUpdatePrintQualityPresets(IEnumerable<LantavoPrintQualityPreset> entries) { _printQualityPresetManager.AddUpdatePresets(entries); }

        public void ServiceAddUpdateStampPresets(IEnumerable<LantavoStampPreset> entries) { _stampPresetManager.AddUpdatePresets(entries); }

        public void ServiceAddUpdateFoldingPresets(IEnumerable<LantavoFoldingPreset> entries) { _foldingPresetManager.AddUpdatePresets(entries); }

        public void ServiceAddUpdateHpglPresets(IEnumerable<LantavoHpglPreset> entries) { _hpglPresetManager.AddUpdatePresets(entries); }

        public void ServiceAddUpdatePsPresets(IEnumerable<LantavoPsPreset> entries) { _postscriptPresetManager.AddUpdatePresets(entries); }

        public void ServiceAddUpdateScalingPlacementPresets(IEnumerable<LantavoScalingPlacementPreset> entries) { _scalingPlacementPresetManager.AddUpdatePresets(entries); }

        public void ServiceAddUpdateNotifications(IEnumerable<LantavoNotificationEntry> entries) { _notificationManager.AddUpdatePresets(entries); }

        public void ServiceAddUpdateHotFolderPresets(IEnumerable<LantavoHotFolderPreset> entries) { _hotFolderPresetManager.AddUpdatePresets(entries); }

        public void ServiceAddUpdateEmailPrintPresets(IEnumerable<LantavoEmailPrintPreset> entries) { _emailPrintPresetManager.AddUpdatePresets(entries); }

        public void ServiceAddUpdateImagePresets(IEnumerable<LantavoImageEntry> entries) { _imagePresetManager.AddUpdatePresets(entries); }

        public void ServiceAddUpdateFileFormatOutputPresets(IEnumerable<LantavoFileFormatOutputPreset> entries) { _fileFormatOutputPresetManager.AddUpdatePresets(entries); }

        public void ServiceAddUpdateTechnicalLabelPresets(IEnumerable<LantavoTechnicalLabelPreset> entries) { _technicalLabelPresetManager.AddUpdatePresets(entries); }

        public IEnumerable<LantavoPrintQualityPreset> ServiceGetPrintQualityPresets() { return _printQualityPresetManager.Presets; }

        public IEnumerable<LantavoScanQualityPreset> ServiceGetScanQualityPresets() { return _scanQualityPresetManager.Presets; }

        public IEnumerable<LantavoScalingPlacementPreset> ServiceGetScalingPlacementPresets() { return _scalingPlacementPresetManager.Presets; }

        public IEnumerable<LantavoStampPreset> ServiceGetStampPresets() { return _stampPresetManager.Presets; }

        public IEnumerable<LantavoColorProfile> ServiceGetColorProfiles() { return _colorProfileManager.Presets; }

        public IEnumerable<LantavoFoldingPreset> ServiceGetFoldingPresets() { return _foldingPresetManager.Presets; }

        public IEnumerable<LantavoHpglPreset> ServiceGetHpglPresets() { return _hpglPresetManager.Presets; }

        public IEnumerable<LantavoPsPreset> ServiceGetPsPresets() { return _postscriptPresetManager.Presets; }

        public IEnumerable<LantavoFontEntry> ServiceGetFontPresets() { return _fontPresetManager.Presets; }

        public IEnumerable<LantavoImageEntry> ServiceGetImagePresets() { return _imagePresetManager.Presets; }

        public IEnumerable<LantavoNotificationEntry> ServiceGetNotifications() { return _notificationManager.Presets; }

        public IEnumerable<LantavoHotFolderPreset> ServiceGetHotFolderPresets() { return _hotFolderPresetManager.Presets; }

        public IEnumerable<LantavoEmailPrintPreset> ServiceGetEmailPrintPresets() { return _emailPrintPresetManager.Presets; }

        public IEnumerable<LantavoFileFormatOutputPreset> ServiceGetFileFormatOutputPresets() { return _fileFormatOutputPresetManager.Presets; }

        public IEnumerable<LantavoTechnicalLabelPreset> ServiceGetTechnicalLabelPresets() { return _technicalLabelPresetManager.Presets; }

        public bool ServiceRequestStampImageDownload(Guid? customId, LantavoImageEntry imageEntry)
        {
            LantavoSessionInfo session;
            return TryGetCurrentSessionInfo(out session, nameof(ServiceRequestStampImageDownload))
                && _stampImageManager.RequestImageDownload(session.ClientId, customId, imageEntry);
        }

        public IEnumerable<LantavoPlaceholder> ServiceGetStampPlaceholders()
        {
            return _stampPresetManager.Placeholders;
        }

        #endregion ***** Presets  ************************************************

        #region ***** User accounting  ****************************************************

        /// <summary>
        /// Authenticates a user for the calling session; the contract's synchronous form of <see cref="ServiceAuthenticateUserAsync"/>.
        /// </summary>
        public LantavoAuthenticationContainer ServiceAuthenticateUser(LantavoCredential credentials)
        {
            return ServiceAuthenticateUserAsync(credentials).Result;
        }

        /// <summary>
        /// Authenticates a user for the calling session: the container holds the user, its feature claims and the session token.
        /// </summary>
        public virtual Task<LantavoAuthenticationContainer> ServiceAuthenticateUserAsync(LantavoCredential credentials)
        {
            LantavoSessionInfo session;
            if (!TryGetCurrentSessionInfo(out session, nameof(ServiceAuthenticateUser)))
            {
                return Task.FromResult<LantavoAuthenticationContainer>(null);
            }
            return Task.FromResult(_userAccountingManager.AuthenticateUser(credentials, session));
        }

        /// <summary>
        /// Runs one round of a Windows sign-in handshake; Windows sign-in is done by the derived class.
        /// </summary>
        public virtual Task<LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer>> ServiceRequestUserAuthenticationAsync(LantavoAuthenticationHandshakeContainer<LantavoCredential> authenticationRequest)
        {
            return Task.FromResult<LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer>>(null);
        }

        public void ServiceDisconnectUser(Guid token)
        {
            LantavoSessionInfo session;
            if (TryGetCurrentSessionInfo(out session, nameof(ServiceDisconnectUser)))
            {
                session.RemoveAuthentication(token);
            }
        }

        public bool ServiceUserAccountingCheckDomainConnection(LantavoDomainSetting domainSetting)
        {
            return LantavoUserAccountingManager2.CheckDomainConnection(domainSetting, _userAccountingManager.MasterSecretServerProvider);
        }

        public LantavoConnectionState ServiceUserAccountingDomainConnectionState()
        {
            return _userAccountingManager.ConnectionState;
        }

        public LantavoAccountingItem ServiceAuthenticateAccountingItem(LantavoCredential credentials)
        {
            return _userAccountingManager.AccountingItemAuthenticationService.Authenticate(credentials);
        }

        public Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> ServiceGetAllUsersRolesAndFeatures()
        {
            return _userAccountingManager.GetAllUsersRolesAndFeatures();
        }

        public void ServiceSaveUsers(IEnumerable<LantavoUser> items, bool asynchronously)
        {
            RunMaybeAsynchronously(asynchronously, () => _userAccountingManager.SaveUsers(items));
        }

        public void ServiceSaveRoles(IEnumerable<LantavoRole> items, bool asynchronously)
        {
            RunMaybeAsynchronously(asynchronously, () => _userAccountingManager.SaveRoles(items));
        }

        public void ServiceSaveRole(LantavoRole role)
        {
            _userAccountingManager.SaveRole(role);
        }

        public void ServiceDeleteRole(LantavoRole role)
        {
            _userAccountingManager.DeleteRole(role);
        }

        public IEnumerable<LantavoAccountingFieldContainer> ServiceGetAllAccountingFields()
        {
            return _userAccountingManager.RetrieveAllAccountingFields();
        }

        public IEnumerable<byte[]> ServiceGetSessionSalts()
        {
            return _userAccountingManager.GetSessionSalts();
        }

        public string ServiceGetPublicServerMasterKey()
        {
            return _userAccountingManager.PublicServerMasterKey;
        }

        public void ServiceSaveAccountingItems(IEnumerable<LantavoAccountingItem> items, int tagId, bool asynchronously)
        {
            RunMaybeAsynchronously(asynchronously, () => _userAccountingManager.SaveAccountingItems(items, tagId));
        }

        public IEnumerable<string> ServiceGetDomainGroups()
        {
            return _userAccountingManager.GetDomainGroups();
        }

        public LantavoUserAccountingSetting ServiceGetUserAccountingSetting()
        {
            return _userAccountingManager.GetSetting();
        }

        public void ServiceUpdateAccountingSetting(LantavoUserAccountingSetting setting)
        {
            _userAccountingManager.SaveSetting(setting);
        }

        #endregion ***** User accounting  ************************************************

        #region ***** Templates  ****************************************************

        public LantavoJobTemplate ServiceGetDefaultTemplate(LantavoJobTypes jobType)
        {
            return _templateManager.GetDefaultTemplate(jobType);
        }

        public LantavoJobTemplate ServiceGetTemplate(Guid templateId, bool createWorkingTemplate)
        {
            return createWorkingTemplate ? _templateManager.ConstructWorkingTemplate(templateId) : _templateManager.GetTemplate(templateId);
        }

        public bool ServiceUpdateTemplate(Guid templateId, LantavoJobItem templateJob)
        {
            return _templateManager.UpdateTemplate(templateId, templateJob);
        }

        public Guid ServiceCreateTemplate(LantavoJobItem jobItem, int referencePageIndex, string displayName, string userSid, bool isPrivate)
        {
            return _templateManager.CreateTemplate(jobItem, referencePageIndex, displayName, userSid, isPrivate);
        }

        public void ServiceRetireWorkingTemplate(Guid templateId)
        {
            _templateManager.RetireWorkingTemplate(templateId);
        }

        public void ServiceDeleteTemplate(Guid templateId)
        {
            _templateManager.DeleteTemplate(templateId);
        }

        public void ServiceRenameTemplate(Guid templateId, string newName)
        {
            _templateManager.RenameTemplate(templateId, newName);
        }

        public void ServiceSetTemplatePrivacy(Guid templateId, bool isPrivate)
        {
            _templateManager.SetTemplatePrivacy(templateId, isPrivate);
        }

        public IEnumerable<LantavoJobTemplateSubset> ServiceGetUserTemplateSubsets()
        {
            return _templateManager.CalculateUserTemplateSubsetList();
        }

        #endregion ***** Templates  ************************************************

        #region ***** Notifications  ****************************************************

        public void ServiceSendTestEmail(LantavoSmtpSetting setting, Guid id, string recipient, string subject, string emailBody)
        {
            _notificationManager.SendTestEmail(setting, id, recipient, subject, emailBody);
        }

        public void ServiceSendTestNotificationEmail(Guid id, LantavoNotificationEntry notificationEntry)
        {
            _notificationManager.SendTestNotificationEmail(id, notificationEntry);
        }

        public IEnumerable<LantavoNotificationPlaceholder> ServiceGetNotificationPlaceholders()
        {
            return _notificationManager.Placeholders;
        }

        #endregion ***** Notifications  ************************************************

        #region ***** Mailboxes  ****************************************************

        public void ServiceMailboxRequest(MidaNorRequest mailboxRequest)
        {
            LantavoSessionInfo session;
            if (TryGetCurrentSessionInfo(out session, nameof(ServiceMailboxRequest)))
            {
                _mailboxManager.MailboxRequest(mailboxRequest, session.ClientId);
            }
        }

        public IEnumerable<MidaNorInfo> ServiceGetMailboxes()
        {
            return _mailboxManager.Presets;
        }

        public IEnumerable<MidaNorType> ServiceGetAvailableMailboxModules()
        {
            return _mailboxManager.AvailableMailboxModules;
        }

        public void ServiceMailboxAuthentication(MidaNorRequest request, bool canceled)
        {
            LantavoSessionInfo session;
            if (TryGetCurrentSessionInfo(out session, nameof(ServiceMailboxAuthentication)))
            {
                _mailboxManager.MailboxAuthentication(request, canceled, session.ClientId);
            }
        }

        public void ServiceDispatchAuthorizationCode(Guid requestID, string authorizationCode)
        {
            _mailboxManager.StoreAuthorizationCode(requestID, authorizationCode);
        }

        public void ServiceAddUpdateMailboxes(IEnumerable<MidaNorInfo> mailboxes)
        {
            _mailboxManager.AddUpdatePresets(mailboxes);
        }

        public MidaNorInfo ServiceCreateMailbox(MidaNorType mailboxType)
        {
            return _mailboxManager.CreateMailbox(mailboxType);
        }

        public void ServiceEmptyMailbox(int mailboxId)
        {
            _mailboxManager.EmptyMailbox(mailboxId);
        }

        public void ServiceTransferMailbox(int mailboxId, Guid transferId)
        {
            LantavoSessionInfo session;
            if (TryGetCurrentSessionInfo(out session, nameof(ServiceTransferMailbox)))
            {
                _mailboxManager.TransferMailbox(mailboxId, transferId, session.ClientId);
            }
        }

        public void ServiceCustomFilesToMailbox(Guid requestId, LantavoCustomUploadCategory requestedFileType, int mailboxId, string path)
        {
            LantavoSessionInfo session;
            if (!TryGetCurrentSessionInfo(out session, nameof(ServiceCustomFilesToMailbox)))
            {
                return;
            }
            if (requestedFileType == LantavoCustomUploadCategory.AccountingLogFiles)
            {
                _logFileManager.UploadAccountingLogFilesToMailbox(requestId, session.ClientId, mailboxId, path);
            }
            else
            {
                _logFileManager.UploadSystemLogFilesToMailbox(requestId, session.ClientId, mailboxId, path);
            }
        }

        #endregion ***** Mailboxes  ************************************************

        #region ***** Software update and power  ****************************************************

        public void ServiceUpdateVerified(Guid updateId, LantavoUpdatePackageStatus verifyStatus)
        {
            _softwareUpdateManager.UpdateVerified(updateId, verifyStatus);
        }

        public void ServiceConfirmUpdateInstall(Guid updateId, bool doInstall)
        {
            _softwareUpdateManager.ConfirmUpdateInstall(updateId, doInstall);
        }

        public void ServiceChangePrinterPowerStateRequest(LantavoPrinterPowerState printerPowerState)
        {
            _powerSaveManager.ChangePrinterPowerStateRequest(printerPowerState);
        }

        public LantavoPrinterPowerState ServiceGetPrinterPowerState()
        {
            return _powerSaveManager.PrinterPowerState;
        }

        public void ServiceSetLastActivityDateTime(DateTime lastActivityDateTime)
        {
            _powerSaveManager.SetLastActivityDateTime(lastActivityDateTime);
        }

        #endregion ***** Software update and power  ************************************************

        #region ***** Scanner and settings  ****************************************************

        public IEnumerable<LantavoScannerInfo> ServiceGetAvailableScanners()
        {
            return _scannerManager.AvailableScanners;
        }

        public LantavoSystemSetting ServiceGetServerSetting()
        {
            return _settingManager.ServerSetting.SystemSetting;
        }

        public LantavoSystemSettingStatic ServiceGetServerSettingStatic()
        {
            return _settingManager.ServerSetting.SystemSettingStatic;
        }

        public void ServiceUpdateServerSetting(LantavoSystemSetting setting)
        {
            _settingManager.UpdateSystemSetting(setting);
        }

        public LantavoScanCounter ServiceGetScanCounter()
        {
            return _settingManager.ScanCounter;
        }

        public void ServiceUpdateScanCounter(LantavoScanCounter counter)
        {
            _settingManager.UpdateScanCounter(counter);
        }

        public string ServiceGetScannerFirmware()
        {
            return _settingManager.ScannerFirmware;
        }

        public void ServiceUpdateScannerFirmware(string scannerFirmware)
        {
            _settingManager.UpdateScannerFirmware(scannerFirmware);
        }

        public string ServiceGetScannerSerialNumber()
        {
            return _settingManager.ScannerSerialNumber;
        }

        public void ServiceUpdateScannerSerialNumber(string serialNumber)
        {
            _settingManager.UpdateScannerSerialNumber(serialNumber);
        }

        public LantavoTimeSetting ServiceGetCurrentTimeSetting()
        {
            return _settingManager.RetrieveCurrentTimeSetting();
        }

        public void ServiceSetServerTime(DateTime time, string timeZoneId)
        {
            _settingManager.SetServerTime(time, timeZoneId);
        }

        public LantavoNetworkSetting ServiceGetCurrentNetworkSetting()
        {
            return _settingManager.NetworkSetting;
        }

        public LantavoSystemSettingResult ServiceSetNetworkSetting(LantavoNetworkSetting setting)
        {
            return _settingManager.SetNetworkSetting(setting);
        }

        public void ServiceDoReboot(bool doCleanQueue)
        {
            _settingManager.ServerSetting.ServerSettingDynamic.CleanPendingQueueAtStartup = doCleanQueue;
            _settingManager.DoReboot();
        }

        public void ServiceScanAccounting(LantavoJobItem jobItem)
        {
            _accountingLogManager.DoScanAccounting(jobItem);
        }

        #endregion ***** Scanner and settings  ************************************************

        #region ***** Graphics engine and licence  ****************************************************

        public void ServiceRequestGraphicsEngineDownload(Guid? customId)
        {
            LantavoSessionInfo session;
            if (TryGetCurrentSessionInfo(out session, nameof(ServiceRequestGraphicsEngineDownload)))
            {
                _graphicsEngineManager.InitiateGraphicsEngineUpload(session.ClientId, customId);
            }
        }

        public string ServiceGetGraphicsEngineVersion()
        {
            return _graphicsEngineManager.RetrieveGraphicsEngineVersion();
        }

        public LantavoKeyCodeData ServiceGetLicenseData()
        {
            return _licenseManager.GetLicenseData();
        }

        public void ServiceSetKeyCode(string keyCode)
        {
            _licenseManager.UpdateLicense(keyCode);
        }

        #endregion ***** Graphics engine and licence  ************************************************
    }
}
