using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using De.DorraRo.Exceptions;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Printer;


namespace De.DorraRo
{
    /// <summary>
    /// The LANTAVO service interface.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ILantavoServiceCallback)), ServiceKnownType("GetKnownTypes", typeof(LantavoPrinterSpecificTypesCache))]
    public interface ILantavoService
    {
        /// <summary>
        /// Log on to LANTAVO with the given client id.
        /// </summary>
        /// <param name="clientId">Id of the client.</param>
        /// <param name="clientType">wrapper type of the client.</param>
        /// <returns>IDictionary with service claims.</returns>
        [OperationContract]
        [FaultContract(typeof(LantavoServiceFaultDetail))]
        IEnumerable<LantavoClaim> ServiceLogOn(Guid clientId, LantavoClientTypes clientType);

        /// <summary>
        /// End a communication session with LANTAVO.
        /// </summary>
        [OperationContract]
        void ServiceLogOff();

        /// <summary>
        /// Retrieves LANTAVO service status information.
        /// </summary>
        /// <returns>List of status descriptions.</returns>
        [OperationContract]
        IEnumerable<string> ServiceGetStatus();

        /// <summary>
        /// Retrieve a template and load it to the scan tempoary buffer on the server, then notify the 
        /// client to receive the changed notification with callback LantavoServiceCallback.OnLocalTemplatesChanged.
        /// </summary>
        /// <param name="customId">The custom id of the request corresponding to the iteration and send with callback LantavoServiceCallback.OnTransferFile.</param>
        /// <param name="templateOptions">the option to retrieve a template, all default template, only templates created by user or only priavte templates</param>
        [OperationContract]
        void ServiceConstructNewJobItem(Guid customId, LantavoTemplateRequestOption templateOptions);

        /// <summary>
        /// Construct a job item based on existing.
        /// </summary>
        /// <param name="customId">The custom id for the request to communicate with the client.</param>
        /// <param name="jobItemId">The job item id of the existing object.</param>
        /// <param name="onlyNotPrintedItems">if true only not printed items will be retrieved.</param>
        /// <param name="getWorkingTemplate">Get the working template or a fresh version of the last used template.</param>
        /// <param name="securityToken">The security token for the new job item.</param>
        /// <param name="getLastJobTemplate">Get the last used template for this job.</param>
        [OperationContract]
        void ServiceConstructNewJobItemFromExisting(Guid customId, long jobItemId, bool onlyNotPrintedItems, bool getWorkingTemplate, string securityToken, bool getLastJobTemplate);

        /// <summary>
        /// Retrieve a job item within LANTAVO.
        /// </summary>
        /// <param name="id">The id of the job item to open.</param>
        /// <returns>A new job item subset loaded from the given id.</returns>
        [OperationContract]
        LantavoJobItemSubset ServiceGetJobItemSubset(long id);

        /// <summary>
        /// Open the job item in working directory if requested, open the job item template with job item and job settings.
        /// </summary>
        /// <param name="customId">The custom id of the request corresponding to the iteration and send with callback LantavoServiceCallback.OnTransferFile.</param>
        /// <param name="jobItemId">The job item id of the job item context to be opened.</param>
        /// <param name="getWorkingTemplate">Whether use the working template.</param>
        /// <param name="securityToken">The security token provided by client.</param>
        [OperationContract]
        void ServiceOpenJobItem(Guid customId, long jobItemId, bool getWorkingTemplate, string securityToken);

        /// <summary>
        /// Retrieve the list of job items present in the given job queue that are accessible by the calling client. Also retrieve the list of available filters. for the given queue.
        /// </summary>
        /// <param name="queue">The queue from which the job items should be retrieved.</param>
        /// <returns>IEnumerable with job item subset</returns>
        [OperationContract]
        IEnumerable<LantavoJobItemSubset> ServiceGetJobsInQueue(LantavoJobQueue queue);

        /// <summary>
        /// Move a list of pending jobs.
        /// </summary>
        /// <param name="jobItemIds">A collection of job item ids which indicate the job items to move.</param>
        /// <param name="value">Either the new position or the relative distance by which the job items should be moved.</param>
        /// <param name="moveRelative">Whether to move the items relative to their original position or not.</param>
        [OperationContract]
        void ServiceMovePendingJobs(IEnumerable<long> jobItemIds, int value, bool moveRelative);

        /// <summary>
        /// Modify the job status of the given job items by releasing them for fulfillment, cancelling them or releasing them with a wastage.
        /// </summary>
        /// <param name="jobItemIds">Collection of ids indicating the jobs to be modified.</param>
        /// <param name="modification">The intended job item modification that should be applied.</param>
        /// <param name="authenticationToken">The token generated from server for the authentication, valid to the job.</param>
        [OperationContract]
        void ServiceModifyJobStatus(IEnumerable<long> jobItemIds, LantavoJobItemModification modification, Guid authenticationToken);

        /// <summary>
        /// Retrieve the status of the pending job queue.
        /// </summary>
        /// <returns>the status of the pending job queue.</returns>
        [OperationContract]
        LantavoPendingJobsQueueStatus ServiceGetPendingJobsQueueStatus();

        /// <summary>
        /// Set pending jobs status to paused.
        /// </summary>
        /// <param name="paused">True if processing shall be paused.</param>
        [OperationContract]
        void ServiceSetPendingJobsQueueStatusPaused(bool paused);

        /// <summary>
        /// Set pending jobs status to urgent only.
        /// </summary>
        /// <param name="urgentJobsOnly">True to allow only urgent jobs.</param>
        [OperationContract]
        void ServiceSetPendingJobsQueueStatusUrgentOnly(bool urgentJobsOnly);

        /// <summary>
        /// Release job items which are retained for releasing by entering the security token.
        /// </summary>
        /// <param name="securityToken">The security token defined for the jobs.</param>
        /// <param name="jobItemIds">The job item ids of the job items which are pending to release.</param>
        [OperationContract]
        void ServiceReleasePendingJobsWithSecurityToken(string securityToken, IEnumerable<long> jobItemIds);

        /// <summary>
        /// Release the holded job items after hold, add the wastage as print.
        /// </summary>
        /// <param name="jobItemIds">The job item ids for which a wastage is to be added.</param>
        [OperationContract]
        void ServiceReleaseJobHoldWithWastage(IEnumerable<long> jobItemIds);

        /// <summary>
        /// Submit a job item to the printing process, add to accounting.
        /// </summary>
        /// <param name="jobItem">The job item to be submitted.</param>
        /// <param name="submissionMode">Submission mode, hold, retain or submit directly.</param>
        /// <param name="authenticationToken">The token generated from server for the authentication, valid to the job.</param>
        [OperationContract]
        [FaultContract(typeof(LantavoServiceArgumentNullFaultDetail))]
        [FaultContract(typeof(LantavoServiceStorageFaultDetail))]
        void ServiceSubmitJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, Guid authenticationToken);

        /// <summary>
        /// Remove previously allocated storage reserved for the creation of a new job.
        /// </summary>
        /// <param name="jobItemId">The job item id of the job.</param>
        [OperationContract]
        void ServiceUndoOpenJobItem(long jobItemId);

        /// <summary>
        /// Retrieve the queue status for a given queue id.
        ///  </summary>
        ///  <param name="queue">The specific queue queried for status values.</param>
        /// <returns>The status of a given queue, null if no status is available.</returns>
        [OperationContract]
        LantavoJobQueueStatus ServiceGetJobQueueStatus(LantavoJobQueue queue);

        /// <summary>
        /// File interaction is sent as a response from the client.
        /// </summary>
        /// <param name="interactionId">The interaction id of the file interaction.</param>
         /// <param name="transferNeeded">The boolean value transfer if the file is needed.</param>
        [OperationContract]
        void ServiceProcessFileInteractionReply(Guid interactionId, bool transferNeeded);

        /// <summary>
        /// A new file interaction is initiated by the client.
        /// </summary>
        /// <param name="interactionId">The interaction id of the file interaction.</param>
        /// <param name="customId">The custom id of the request for Callback to client.</param>
        /// <param name="interactionCategory">The interaction category for the data container's source.</param>
        /// <param name="fileInfoBasic">The detail dataset for basic informations of the file.</param>
        /// <param name="fileDetectionOption">The option for the detections.</param>
        [OperationContract]
        void ServiceInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption);

        /// <summary>
        /// Trigger to new file size detection with the specific file fingerprint.
        /// </summary>
        /// <param name="interactionId">The interaction id of the file interaction trigger to detect file sizes.</param>
        [OperationContract]
        void ServiceBeginSaveFile(Guid interactionId);

        /// <summary>
        /// End save file interaction with given id.
        /// </summary>
        /// <param name="interactionId">The intaraction id for end and confirm the save file operation.</param>
        [OperationContract]
        void ServiceEndSaveFile(Guid interactionId);

        /// <summary>
        /// Cancel save file interaction with given id.
        /// </summary>
        /// <param name="interactionId">The interaction id for cancelling the starting save file operation.</param>
        [OperationContract]
        void ServiceCancelSaveFile(Guid interactionId);

        /// <summary>
        /// The client begin the upload save file package.
        /// </summary>
        /// <param name="interactionId">The interaction id of the save file.</param>
        /// <param name="package">The byte content package of the save file.</param>
        [OperationContract]
        void ServiceSaveFilePackage(Guid interactionId, byte[] package);

        /// <summary>
        /// Transfer preview files with the given parameters and choose standard preview size.
        /// </summary>
        /// <param name="customId">The custom id of the request corresponding to the iteration and send with callback LantavoServiceCallback.OnTransferFile.</param>
        /// <param name="fileFingerprint">The fingerprint of the file represented.</param>
        /// <param name="pageIndex">The page number within the file.</param>
        /// <param name="standardPreviewSize">The standard preview size to choose.</param>
        /// <returns>True, if request transfer succeeded.</returns>
        [OperationContract]
        bool ServiceRequestStandardPreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize);

        /// <summary>
        /// Transfer preview files with the given parameters.
        /// </summary>
        /// <param name="customId">The custom id of the request corresponding to the iteration and send with callback LantavoServiceCallback.OnTransferFile.</param>
        /// <param name="fileFingerprint">The fingerprint of the file represented.</param>
        /// <param name="pageIndex">The page number within the file.</param>
        /// <param name="previewSize">The single preview size to be scaled.</param>
        /// <returns>True, if request transfer succeeded.</returns>
        [OperationContract]
        bool ServiceRequestCustomPreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, LantavoPixelSize previewSize);

        /// <summary>
        /// The client request file transfer with file identifier from the inbox directory to the mac.
        /// </summary>
        /// <param name="customId">The custom id of the request corresponding to the iteration and send with callback LantavoServiceCallback.OnTransferFile.</param>
        /// <param name="uploadCategory">The category of the files to be transfered.</param>
        /// <param name="fileFingerprints">The fingerprints of the files wich are requested for upload.</param>
        /// <param name="checkFiles">True to check file when upload.</param>
        /// <param name="transferOnlyIfNoUnavailable">True to transfer files only if no one is unavailable after check. </param>
        /// <returns>Collection of file fingerprints which are not available.</returns>
        [OperationContract]
        IEnumerable<string> ServiceRequestFileUpload(Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable);

        /// <summary>
        /// Cancel preview file transfers with the given request ids.
        /// </summary>
        /// <param name="requestIds">IDs of the transfer requests that shall be cancelled.</param>
        [OperationContract]
        void ServiceCancelPreviewCreation(IEnumerable<Guid> requestIds);

        /// <summary>
        /// Transfer a preview tilefile with the given FilterContainer, the upper right tile and a size.
        /// </summary>
        /// <param name="customId">The custom id of the request corresponding to the iteration and send with callback LantavoServiceCallback.OnTransferFile.</param>
        /// <param name="fileFingerprint">The fingerprint of the file represented.</param>
        /// <param name="pageIndex">The page number within the file.</param>
        /// <param name="tiles">List of image regions in GFF coordinates.</param>
        /// <param name="previewSizeWithScaling">The preview size with scaling to be sopecified.</param>
        /// <param name="filterContainer">The complete image filter related settings.</param>
        /// <returns>True, if request transfer succeeded.</returns>
        [OperationContract]
        bool ServiceRequestTilePreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer);

        /// <summary>
        /// Detect the file details on client side, initialize the dataset before actual process.
        /// </summary>
        /// <param name="interactionId">The interaction id for the file interaction to be initialized.</param>
        /// <param name="customId">The custom id provided if the request is to be called back.</param>
        /// <param name="fileDetail">The file detail to initialize.</param>
        [OperationContract]
        void ServiceClientFileDetailInit(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail);

        /// <summary>
        /// Complete the file detail detections on client side,
        /// </summary>
        /// <param name="interactionId">The interaction id for the file interaction that has been completed is to be processed.</param>
        /// <param name="customId">The custom id provided if the request is to be called back.</param>
        /// <param name="fileDetail">The file detail with detected details to process.</param>
        [OperationContract]
        void ServiceClientFileDetailDone(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail);

        /// <summary>
        /// Client call back for page detail done.
        /// </summary>
        /// <param name="interactionId">Id of the interaction causing this callback to occur.</param>
        /// <param name="customId">Optional id for referencing back this callback.</param>
        /// <param name="pageDetail">A page detail that has been detected and processed.</param>
        /// <param name="indexWithinPageDetails">The current index of the page detail within the file.</param>
        [OperationContract]
        void ServiceClientPageDetailDone(Guid interactionId, Guid? customId, LantavoPageDetail pageDetail, int indexWithinPageDetails);

        /// <summary>
        /// Cancel file size detection with the given file fingerprint.
        /// </summary>
        /// <param name="fileIdentifiers">IDs of files for which detection should be aborted.</param>
        [OperationContract]
        void ServiceCancelFileSizeDetections(IEnumerable<string> fileIdentifiers);

        /// <summary>
        /// Set the progress of a job object.
        /// </summary>
        /// <param name="jobObjectId">Id of the job object.</param>
        /// <param name="progress">Progress of the job object.</param>
        [OperationContract]
        void ServiceUpdateJobObjectProgress(long jobObjectId, double progress);

        /// <summary>
        /// Update a jobobject status. collection of jobobject ids, status and processed time to update.
        /// </summary>
        /// <param name="statusChanges">A collection of job object status changes to be processed.</param>
        [OperationContract]
        void ServiceUpdateJobObjectStatus(IEnumerable<Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>> statusChanges);

        /// <summary>
        /// Update the cost tracking data of a job object.
        /// </summary>
        /// <param name="jobObjectId">The job object id to update.</param>
        /// <param name="costTrackingData">The cost tracking data of the intended job object.</param>
        [OperationContract]
        void ServiceUpdateJobObjectCostTrackingData(long jobObjectId, LantavoCostTrackingData costTrackingData);

        /// <summary>
        /// Update all printer real-time state infos of the given printer ID.
        /// </summary>
        /// <param name="printerStateInfo">The printer state info container.</param>
        /// <param name="printerId">The printer id that the state info belong to.</param>
        [OperationContract]
        void ServiceUpdatePrinterStateInfo(LantavoPrinterStateInfo printerStateInfo, long printerId);

        /// <summary>
        /// Mark the printer associated with this printer id as idle to get available for next job item.
        /// </summary>
        /// <param name="printerId">The printer id to be marked as idle.</param>
        [OperationContract]
        void ServiceNotifyPrinterIdle(long printerId);

        /// <summary>
        /// Retrieves available printer informations.
        /// </summary>
        /// <returns>A list of printer informations of available printers.</returns>
        [OperationContract]
        IEnumerable<LantavoPrinterInfo> ServiceGetAvailablePrinterInfos();

        /// <summary>
        /// Add an installed printer target.
        /// </summary>
        /// <param name="target">The installed printer target to be added.</param>
        /// <returns>The id of the added printer.</returns>
        [OperationContract]
        long ServiceAddInstalledPrinter(LantavoInstalledPrinter target);

        /// <summary>
        /// Delete a target.
        /// </summary>
        /// <param name="targetId">The target id to be deleted.</param>
        [OperationContract]
        void ServiceDeleteTarget(long targetId);

        /// <summary>
        /// Update an installed printer target.
        /// </summary>
        /// <param name="target">The installed printer target to be updated.</param>
        [OperationContract]
        void ServiceUpdateInstalledPrinter(LantavoInstalledPrinter target);

        /// <summary>
        /// Get all installed printers.
        /// </summary>
        /// <returns>The collection of all installed printers.</returns>
        [OperationContract]
        IEnumerable<LantavoInstalledPrinter> ServiceGetInstalledPrinters();

        /// <summary>
        /// Execute a printer action (including the counter and ink job control actions currently).
        /// </summary>
        /// <param name="function">The printer action to execute.</param>
        /// <param name="additionalParameter">Additional parameter for the function execution..</param>
        [OperationContract]
        void ServiceExecuteHostPrinterAction(LantavoOpenApiExecuteFunction function, int additionalParameter);

        /// <summary>
        /// Direct reset host printer counter to the certain counter index.
        /// </summary>
        /// <param name="resetMethod">The counter reset method.</param>
        [OperationContract]
        void ServiceResetHostPrinterCounter(LantavoHostPrinterCounterReset resetMethod);

        /// <summary>
        /// Add or update the medium tags.
        /// </summary>
        /// <param name="entriesToChange">The entries to add or update.</param>
        [OperationContract]
        void ServiceAddUpdateMediaTags(IEnumerable<LantavoTag> entriesToChange);

        /// <summary>
        /// Add or update the print mode tags.
        /// </summary>
        /// <param name="entriesToChange">The entries to add or update.</param>
        [OperationContract]
        void ServiceAddUpdatePrintModeTags(IEnumerable<LantavoPrintModeTag> entriesToChange);

        /// <summary>
        /// Get print mode tags.
        /// </summary>
        /// <returns>the result print mode tags.</returns>
        [OperationContract]
        IEnumerable<LantavoPrintModeTag> ServiceGetPrintModeTags();

        /// <summary>
        /// Get media tags.
        /// </summary>
        /// <returns>the result media tags.</returns>
        [OperationContract]
        IEnumerable<LantavoTag> ServiceGetMediaTags();

        /// <summary>
        /// Get media info with a LantavoMediaIdentifier.
        /// </summary>
        /// <param name="identifier">The identifier of the media.</param>
        /// <returns>Retrieved media info.</returns>
        [OperationContract]
        LantavoMediaInfo ServiceGetMediaInfo(LantavoMediaIdentifier identifier);

        /// <summary>
        /// Retrieve the media print mode path with a LantavoMediaPrintModeIdentifier.
        /// </summary>
        /// <param name="mediaPrintModeIdentifier">The identifier of the media print mode.</param>
        /// <returns>the media print mode path of the media print mode, if not found, return null.</returns>
        [OperationContract]
        LantavoMediaPrintModeVersionPath ServiceGetMediaPrintModeVersionPath(LantavoMediaPrintModeIdentifier mediaPrintModeIdentifier);

        /// <summary>
        /// Retrieve media infos.
        /// </summary>
        /// <returns>A list of all media infos contained by media database.</returns>
        [OperationContract]
        IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaInfoSubsetsByTargetId(long targetId);

        /// <summary>
        /// Retrieve media infos for a given group (including media with the given id).
        /// </summary>
        /// <param name="mediaGroupId">The group for which all medias should be retrieved, or null to retrieve all media infos.</param>
        /// <returns>A list of all media infos contianed by media database for the requested group.</returns>
        [OperationContract]
        IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaInfoSubsetsByMediaGroupId(long mediaGroupId);

        /// <summary>
        /// Modify user tags of the given media.
        /// </summary>
        /// <param name="mediaId">The id of the medium to modify.</param>
        /// <param name="mediaGroupId">The medium group id of the medium to modify.</param>
        /// <param name="tags">The tags to be set for the medium.</param>
        [OperationContract]
        void ServiceSetUserMediaTags(long mediaId, long mediaGroupId, IEnumerable<int> tags);

        /// <summary>
        /// Modify user print modes of the given print mode.
        /// </summary>
        /// <param name="mediaIdentifier">The id of the media to modify.</param>
        /// <param name="printModeForTag">The print modes to be set dependent on tags.</param>
        [OperationContract]
        void ServiceSetUserPrintModeTags(LantavoMediaIdentifier mediaIdentifier, IDictionary<int, int> printModeForTag);

        /// <summary>
        /// Retrieves media infos.
        /// </summary>
        /// <param name="targetId">The target id for which media template should be retrieved.</param>
        /// <returns>A list of all media template infos contianed by media database.</returns>
        [OperationContract]
        IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaTemplateSubsetsByTargetId(long targetId);

        /// <summary>
        /// Retrieve a unique media id for the target.
        /// </summary>
        /// <param name="targetId">The target id.</param>
        /// <returns>The unique media id.</returns>
        [OperationContract]
        long ServiceGetUniqueMediaIdForTarget(long targetId);

        /// <summary>
        /// Changes settings of an existing media or inserts a new one, given the media structure as subet.
        /// </summary>
        /// <param name="mediaId">The media id of the medium to be changed.</param>
        /// <param name="mediaGroupId">The medium group id of the medium to be changed.</param>
        /// <param name="newName">The new medium name.</param>
        /// <param name="isFavorite">Favorite state of the medium.</param>
        /// <param name="order">Order position of the medium.</param>
        [OperationContract]
        void ServiceChangeMedia(long mediaId, long mediaGroupId, string newName, bool isFavorite, int order);

        /// <summary>
        /// Renames the media.
        /// </summary>
        /// <param name="mediaId">Id of the media to rename.</param>
        /// <param name="mediaGroupId">Id of the media group the media is a member of.</param>
        /// <param name="newName">The new name of the media.</param>
        [OperationContract]
        void ServiceRenameMedia(long mediaId, long mediaGroupId, string newName);

        /// <summary>
        /// Delete a media.
        /// </summary>
        /// <param name="mediaId">Id of the media to delete.</param>
        /// <param name="mediaGroupId">Id of the media group the media is member of.</param>
        [OperationContract]
        void ServiceDeleteMedium(long mediaId, long mediaGroupId);

        /// <summary>
        /// Create a media by cloning a given media.
        /// </summary>
        /// <param name="mediaId">Id of the media to clone.</param>
        /// <param name="mediaGroupId">Group id of the media to clone.</param>
        /// <param name="newMediaName">The new media name.</param>
        /// <param name="newMediaTypeBidi">The new media type and subtype identifier.</param>
        /// <param name="isFavorite">True if the new media shall be a favorite.</param>
        /// <param name="order">Order of the new media.</param>
        /// <returns>The new media id if succeeds, otherwhise 0.</returns>
        [OperationContract]
        long ServiceCreateMediaByCloningMedia(long mediaId, long mediaGroupId, string newMediaName, string newMediaTypeBidi, bool isFavorite, int order);

        /// <summary>
        /// Create a media by cloning a template.
        /// </summary>
        /// <param name="printerId">Id of the printer which template to clone.</param>
        /// <param name="mediaTypeParameter">Media type parameter of the template to clone.</param>
        /// <param name="mediaSubTypeParameter">Media subtype parameter of the template to clone.</param>
        /// <param name="newMediaName">Name of the media to create.</param>
        /// <param name="isFavorite">True if the new media shall be a favorite.</param>
        /// <returns>The new media id if succeeds, otherwhise 0.</returns>
        [OperationContract]
        long ServiceCreateMediaByCloningTemplate(long printerId, string mediaTypeParameter, string mediaSubTypeParameter, string newMediaName, bool isFavorite);

        /// <summary>
        /// Trigger a downlaod for the iccProfile with the given profile name at the lantavo client.
        /// </summary>
        /// <param name="customId">The id with the request should be sent.</param>
        /// <param name="targetId">The target id for paperType.</param>
        /// <param name="mediaIdentifier">The id of the paper type.</param>
        /// <param name="printModeIdentifier">The identifier of the print mode which icc profile to download.</param>
        /// <returns>True, if request transfer succeeded.</returns>
        [OperationContract]
        bool ServiceRequestIccDownload(Guid? customId, long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier);

        /// <summary>
        /// Add or update  a pagesizehelper entry.
        /// </summary>
        /// <param name="entries">Helper entries to add or update.</param>
        [OperationContract]
        void ServiceAddUpdatePageSizeHelper(IEnumerable<LantavoPageSizeHelper> entries);

        /// <summary>
        /// Add or update  a pagesizegrouphelper entry.
        /// </summary>
        /// <param name="entries">Group helper entries to add or update.</param>
        [OperationContract]
        void ServiceAddUpdatePageSizeGroupHelper(IEnumerable<LantavoPageSizeGroupHelper> entries);

        /// <summary>
        /// Add or update a pagesizemaingroup entry.
        /// </summary>
        /// <param name="entries">Main group entries to add or update.</param>
        [OperationContract]
        void ServiceAddUpdatePageSizeMainGroup(IEnumerable<LantavoPageSizeMainGroup> entries);

        /// <summary>
        /// Retrieve list of page size helpers, based on the page size helpers in the local database or empty list if none contained in the local database.
        /// </summary>
        /// <returns>The page size helpers list.</returns>
        [OperationContract]
        IEnumerable<LantavoPageSizeHelper> ServiceGetPageSizeHelpers();

        /// <summary>
        /// Retrieve list of page size group helpers, based on the page size group helpers in the local database or empty list if none contained in the local database.
        /// </summary>
        /// <returns>The page size group helpers list.</returns>
        [OperationContract]
        IEnumerable<LantavoPageSizeGroupHelper> ServiceGetPageSizeGroupHelpers();

        /// <summary>
        /// Retrieve list of page size main groups, based on the page size main groups in the local database or empty list if none contained in the local database.
        /// </summary>
        /// <returns>List of page size main groups.</returns>
        [OperationContract]
        IEnumerable<LantavoPageSizeMainGroup> ServiceGetPageSizeMainGroups();

        /// <summary>
        /// Retrieve list of print service infos.
        /// </summary>
        /// <returns>The list of print service infos.</returns>
        [OperationContract]
        IEnumerable<LantavoPrintServiceInfo> ServiceGetPrintServiceInfos();

        /// <summary>
        /// Transfer preview stream (byte[]) to client.
        /// </summary>
        /// <param name="customId">The custom id of the request corresponding to the iteration and send.</param>
        /// <param name="fileFingerprint">The fingerprint of the file represented.</param>
        /// <param name="pageIndex">The page number within the file.</param>
        /// <param name="standardPreviewSize">The standard preview size to choose.</param>
        /// <returns>True, if request transfer succeeded.</returns>
        [OperationContract]
        bool ServiceRequestStandardPreviewStream(Guid? customId, string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize);

        /// <summary>
        /// Direct front tranfer for preview stream.
        /// </summary>
        /// <param name="fileFingerprint">The fingerprint of the file represented.</param>
        /// <param name="pageIndex">The page number within the file.</param>
        /// <param name="standardPreviewSize">The standard preview size to choose.</param>
        /// <returns>bye[] stream.</returns>
        [OperationContract]
        byte[] ServiceGetPreviewStream(string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize);

        /// <summary>
        /// Add or update the scan quality presets.
        /// </summary>
        /// <param name="entries">The collection of new entries or entries to update.</param>
        [OperationContract]
        void ServiceAddUpdateScanQualityPresets(IEnumerable<LantavoScanQualityPreset> entries);

        /// <summary>
        /// Add or update the print quality presets.
        /// </summary>
        /// <param name="entries">The collection of new entries or entries to update the global print quality presets, owner should be 0.</param>
        [OperationContract]
        void ServiceAddUpdatePrintQualityPresets(IEnumerable<LantavoPrintQualityPreset> entries);

        /// <summary>
        /// Add or update  stamp presets.
        /// </summary>
        /// <param name="entries">The collection of new entries or entries to update.</param>
        [OperationContract]
        void ServiceAddUpdateStampPresets(IEnumerable<LantavoStampPreset> entries);

        /// <summary>
        /// Add or update the folding presets.
        /// </summary>
        /// <param name="entries">The collection of new entries or entries to update.</param>
        [OperationContract]
        void ServiceAddUpdateFoldingPresets(IEnumerable<LantavoFoldingPreset> entries);

        /// <summary>
        /// Add or update the Hpgl presets.
        /// </summary>
        /// <param name="entries">The collection of new entries or entries to update.</param>
        [OperationContract]
        void ServiceAddUpdateHpglPresets(IEnumerable<LantavoHpglPreset> entries);

        /// <summary>
        /// Add or update the Ps presets.
        /// </summary>
        /// <param name="entries">The collection of new entries or entries to update.</param>
        [OperationContract]
        void ServiceAddUpdatePsPresets(IEnumerable<LantavoPsPreset> entries);

        /// <summary>
        /// Add or update the scaling placement presets.
        /// </summary>
        /// <param name="entries">The collection of new entries or entries to update.</param>
        [OperationContract]
        void ServiceAddUpdateScalingPlacementPresets(IEnumerable<LantavoScalingPlacementPreset> entries);
        
        /// <summary>
        /// Add or update the notifications.
        /// </summary>
        /// <param name="entries">The collection of new entries or entries to update.</param>
        [OperationContract]
        void ServiceAddUpdateNotifications(IEnumerable<LantavoNotificationEntry> entries);
        
        /// <summary>
        /// Add or update the hotfolders.
        /// </summary>
        /// <param name="entries">The collection of new entries or entries to update.</param>
        [OperationContract]
        void ServiceAddUpdateHotFolderPresets(IEnumerable<LantavoHotFolderPreset> entries);

        /// <summary>
        /// Add or update the Email Print.
        /// </summary>
        /// <param name="entries">The collection of new entries or entries to update.</param>
        [OperationContract]
        void ServiceAddUpdateEmailPrintPresets(IEnumerable<LantavoEmailPrintPreset> entries);

        /// <summary>
        /// Add or update the images.
        /// </summary>
        /// <param name="entries">The collection of new entries or entries to update.</param>
        [OperationContract]
        void ServiceAddUpdateImagePresets(IEnumerable<LantavoImageEntry> entries);

        /// <summary>
        /// Add or update the fileFormatOutputs.
        /// </summary>
        /// <param name="entries">The collection of new entries or entries to update.</param>
        [OperationContract]
        void ServiceAddUpdateFileFormatOutputPresets(IEnumerable<LantavoFileFormatOutputPreset> entries);

        /// <summary>
        /// Add or update the technicalLabels.
        /// </summary>
        /// <param name="entries">The collection of new entries or entries to update.</param>
        [OperationContract]
        void ServiceAddUpdateTechnicalLabelPresets(IEnumerable<LantavoTechnicalLabelPreset> entries);
        
        /// <summary>
        /// Get printqualitypresets.
        /// </summary>
        /// <returns>The result printqualitypresets.</returns>
        [OperationContract]
        IEnumerable<LantavoPrintQualityPreset> ServiceGetPrintQualityPresets();

        /// <summary>
        /// Get scanqualitypresets.
        /// </summary>
        /// <returns>The result scanqualitypresets.</returns>
        [OperationContract]
        IEnumerable<LantavoScanQualityPreset> ServiceGetScanQualityPresets();
        
        /// <summary>
        /// Get scalingplacementpresets.
        /// </summary>
        /// <returns>The result scalingplacementpresets.</returns>
        [OperationContract]
        IEnumerable<LantavoScalingPlacementPreset> ServiceGetScalingPlacementPresets();

        /// <summary>
        /// Get stamppresets.
        /// </summary>
        /// <returns>The result stamppresets.</returns>
        [OperationContract]
        IEnumerable<LantavoStampPreset> ServiceGetStampPresets();

        /// <summary>
        /// Get colorprofiles.
        /// </summary>
        /// <returns>The result colorprofiles.</returns>
        [OperationContract]
        IEnumerable<LantavoColorProfile> ServiceGetColorProfiles();

        /// <summary>
        /// Get foldingpresets.
        /// </summary>
        /// <returns>The result foldingpresets.</returns>
        [OperationContract]
        IEnumerable<LantavoFoldingPreset> ServiceGetFoldingPresets();

        /// <summary>
        /// Get hpglpresets.
        /// </summary>
        /// <returns>The result hpglpresets.</returns>
        [OperationContract]
        IEnumerable<LantavoHpglPreset> ServiceGetHpglPresets();

        /// <summary>
        /// Get pspresets.
        /// </summary>
        /// <returns>The result pspresets.</returns>
        [OperationContract]
        IEnumerable<LantavoPsPreset> ServiceGetPsPresets();

        /// <summary>
        /// Get fontpresets.
        /// </summary>
        /// <returns>The result fontpresets.</returns>
        [OperationContract]
        IEnumerable<LantavoFontEntry> ServiceGetFontPresets();

        /// <summary>
        /// Get imagepresets.
        /// </summary>
        /// <returns>The result imagepresets.</returns>
        [OperationContract]
        IEnumerable<LantavoImageEntry> ServiceGetImagePresets();

        /// <summary>
        /// Get notifications.
        /// </summary>
        /// <returns>The result notifications.</returns>
        [OperationContract]
        IEnumerable<LantavoNotificationEntry> ServiceGetNotifications();

        /// <summary>
        /// Get hotfolderpresets.
        /// </summary>
        /// <returns>The result hotfolderpresets.</returns>
        [OperationContract]
        IEnumerable<LantavoHotFolderPreset> ServiceGetHotFolderPresets();

        /// <summary>
        /// Get EmailPrintpresets.
        /// </summary>
        /// <returns>The result EmailPrintpresets.</returns>
        [OperationContract]
        IEnumerable<LantavoEmailPrintPreset> ServiceGetEmailPrintPresets();

        /// <summary>
        /// Get FileFormatOutputs.
        /// </summary>
        /// <returns>The result FileFormatOutputs.</returns>
        [OperationContract]
        IEnumerable<LantavoFileFormatOutputPreset> ServiceGetFileFormatOutputPresets();

        /// <summary>
        /// Get TechnicalLabels.
        /// </summary>
        /// <returns>The result TechnicalLabels.</returns>
        [OperationContract]
        IEnumerable<LantavoTechnicalLabelPreset> ServiceGetTechnicalLabelPresets();


        /// <summary>
        /// Request to trigger a downlaod for the stamip with the given parameter Id at the lantavo client.
        /// </summary>
        /// <param name="customId">The id with the request should be sent.</param>
        /// <param name="imageEntry">The imageEntry to download</param>
        /// <returns>True, if trigger  succeeded.</returns>
        [OperationContract]
        bool ServiceRequestStampImageDownload(Guid? customId, LantavoImageEntry imageEntry);

        /// <summary>
        /// Authenticate a user against outside user database.
        /// </summary>
        /// <param name="credentials">The credential of the user aginst which the authentication is performed.</param>
        /// <returns>Authentication container based on the result status.</returns>
        [OperationContract]
        LantavoAuthenticationContainer ServiceAuthenticateUser(LantavoCredential credentials);

        /// <summary>
        /// Disconnect a given token.
        /// </summary>
        /// <param name="token">The token to disconnect.</param>
        [OperationContract]
        void ServiceDisconnectUser(Guid token);

        /// <summary>
        /// Authenticate a user against DC.
        /// </summary>
        /// <param name="domainSetting">The specified domainSetting for connection test.</param>
        /// <returns>Whether the authentication from DC will succeed or not.</returns>
        [OperationContract]
        bool ServiceUserAccountingCheckDomainConnection(LantavoDomainSetting domainSetting);

        /// <summary>
        /// Retrieve the state of the connection to the DC.
        /// </summary>
        /// <returns>The domain connection state.</returns>
        [OperationContract]
        LantavoConnectionState ServiceUserAccountingDomainConnectionState();

        /// <summary>
        /// Authenticate from a accounting item for the scanner login.
        /// </summary>
        /// <param name="credentials">The credential include account and password of the user to authenciate.</param>
        /// <returns>The scaning accounting item container to contain the authentication state and found scanning accounting item from db.</returns>
        [OperationContract]
        LantavoAccountingItem ServiceAuthenticateAccountingItem(LantavoCredential credentials);

        /// <summary>
        /// Retrieve all users rolers and features. 
        /// </summary>
        /// <returns>All existing user and roles and features.</returns>
        [OperationContract]
        Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> ServiceGetAllUsersRolesAndFeatures();

        /// <summary>
        /// Save user collections to db.
        /// </summary>
        /// <param name="items">The user collection to be saved.</param>
        /// <param name="asynchronously">Save userdata asynchronously.</param>
        [OperationContract]
        void ServiceSaveUsers(IEnumerable<LantavoUser> items, bool asynchronously);


        /// <summary>
        /// Save role collections to db.
        /// </summary>
        /// <param name="items">The role collection to be saved.</param>
        /// <param name="asynchronously">Save roledata asynchronously.</param>
        [OperationContract]
        void ServiceSaveRoles(IEnumerable<LantavoRole> items, bool asynchronously);

        /// <summary>
        /// Save a single role.
        /// </summary>
        /// <param name="role">The role to be saved.</param>
        [OperationContract]
        void ServiceSaveRole(LantavoRole role);

        /// <summary>
        /// Delete a single role.
        /// </summary>
        /// <param name="role">The role wich should be deleted.</param>
        [OperationContract]
        void ServiceDeleteRole(LantavoRole role);

        /// <summary>
        /// Get all accounting fields.
        /// </summary>
        /// <returns>The collection of all accounting fields.</returns>
        [OperationContract]
        IEnumerable<LantavoAccountingFieldContainer> ServiceGetAllAccountingFields();

        /// <summary>
        /// Get all the session salts including the one not yet used.
        /// </summary>
        /// <returns>enumeration of byte arrays in which are the session salts.</returns>
        [OperationContract]
        IEnumerable<byte[]> ServiceGetSessionSalts();

        /// <summary>
        /// Get the public server master key for the client.
        /// </summary>
        /// <returns>The public server master key.</returns>
        [OperationContract]
        String ServiceGetPublicServerMasterKey();

        /// <summary>
        /// Save scanApp accounting collections to db.
        /// </summary>
        /// <param name="items">The scanapp accounting item collection to be saved.</param>
        /// <param name="tagId">The tag for conflicts.</param>
        /// <param name="asynchronously">Save data asynchronously.</param>
        [OperationContract]
        void ServiceSaveAccountingItems(IEnumerable<LantavoAccountingItem> items, int tagId, bool asynchronously);

        /// <summary>
        /// Retrieve all Domain groups.
        /// </summary>
        /// <returns>All existing Domain groups.</returns>
        [OperationContract]
        IEnumerable<string> ServiceGetDomainGroups();

        /// <summary>
        /// Get the scan accounting setting from db.
        /// </summary>
        /// <returns>The container include the scan accounting setting.</returns>
        [OperationContract]
        LantavoUserAccountingSetting ServiceGetUserAccountingSetting();

        /// <summary>
        /// Update the scan setting. fire the setting changed event.
        /// </summary>
        /// <param name="setting">The new scan setting to be updated.</param>
        [OperationContract]
        void ServiceUpdateAccountingSetting(LantavoUserAccountingSetting setting);

        /// <summary>
        /// Retrieve a default template for the specified job type. 
        /// </summary>
        /// <param name="jobType">The type of the job for which the default template is desired.</param>
        /// <returns>The job item template complete with all fields.</returns>
        [OperationContract]
        LantavoJobTemplate ServiceGetDefaultTemplate(LantavoJobTypes jobType);

        /// <summary>
        /// Retrieve template by its unique (non language dependent) identifier.
        /// </summary>
        /// <param name="templateId">The unique template identifier.</param>
        /// <param name="createWorkingTemplate">Must be set to true if a working copy of the template is desired.</param>
        /// <returns>The job item template complete with all fields.</returns>
        [OperationContract]
        LantavoJobTemplate ServiceGetTemplate(Guid templateId, bool createWorkingTemplate);

        /// <summary>
        /// Update the template with a given list of changed jobs items (and job item props).
        /// templateJob contains all changes which have been done to the template.
        /// </summary>
        /// <param name="templateId">The id of the template to be updated.</param>
        /// <param name="templateJob">The changed job item.</param>
        /// <returns>True if the template has been updated.</returns>
        [OperationContract]
        bool ServiceUpdateTemplate(Guid templateId, LantavoJobItem templateJob);

        /// <summary>
        /// Create a new template or update an already existing one with the provided data.
        /// </summary>
        /// <param name="jobItem">Job Item which should become a template.</param>
        /// <param name="referencePageIndex">The specific page of the file which shall be the displayname of the template.</param>
        /// <param name="displayName">The display name of the new template. If set to null the original templates name is chosen for saving.</param>
        /// <param name="userSid">The user Sid to identify the template, leave empty to avoid logged in user as sid. Recommended to be set.</param>
        /// <param name="isPrivate">Whether the template is private or usable for everyone.</param>
        /// <returns>The template id.</returns>
        [OperationContract]
        Guid ServiceCreateTemplate(LantavoJobItem jobItem, int referencePageIndex, string displayName, string userSid, bool isPrivate);

        /// <summary>
        /// Retire a working template after its usage and make it immutable.
        /// </summary>
        /// <param name="templateId">The unique template identifier.</param>
        [OperationContract]
        void ServiceRetireWorkingTemplate(Guid templateId);

        /// <summary>
        /// Delete a template completely.
        /// </summary>
        /// <param name="templateId">The id of the template to delete.</param>
        [OperationContract]
        void ServiceDeleteTemplate(Guid templateId);

        /// <summary>
        /// Rename a template with a new name.
        /// </summary>
        /// <param name="templateId">The unique template identifier.</param>
        /// <param name="newName">The new template name.</param>
        [OperationContract]
        void ServiceRenameTemplate(Guid templateId, string newName);

        /// <summary>
        /// Change the privace property of a template.
        /// </summary>
        /// <param name="templateId">The unique template identifier.</param>
        /// <param name="isPrivate">Whether the template is private or usable for everyone.</param>
        [OperationContract]
        void ServiceSetTemplatePrivacy(Guid templateId, bool isPrivate);

        /// <summary>
        /// Get all user templates in subset format (no msowner relation).
        /// </summary>
        /// <returns>Subset of all available templates for the local user.</returns>
        [OperationContract]
        IEnumerable<LantavoJobTemplateSubset> ServiceGetUserTemplateSubsets();

        /// <summary>
        /// Sending a test email to the given recipient with the given setting
        /// </summary>
        /// <param name="setting">LantavoSmtpSetting with the settings wich should be used for sending the email</param>
        /// <param name="id">Id that specifies the unique client / source.</param>
        /// <param name="recipient">Id of the recipient</param>
        /// <param name="subject">Subject of the test email</param>
        /// <param name="emailBody">The email body</param>
        [OperationContract]
        void ServiceSendTestEmail(LantavoSmtpSetting setting, Guid id, string recipient, string subject, string emailBody);

        /// <summary>
        /// Start the sending of the notification email.
        /// </summary>
        /// <param name="id">Client id that triggered the test email.</param>
        /// <param name="notificationEntry">The notification to be tested.</param>
        [OperationContract]
        void ServiceSendTestNotificationEmail(Guid id, LantavoNotificationEntry notificationEntry);
        
        /// <summary>
        /// gets the placeholder collection for the notification recipient select
        /// </summary>
        /// <returns>Returns the notification recipient placeholders</returns>
        [OperationContract]
        IEnumerable<LantavoNotificationPlaceholder> ServiceGetNotificationPlaceholders();

        /// <summary>
        /// gets the placeholder collection for the stamp text
        /// </summary>
        /// <returns>Returns the stamp placeholders</returns>
        [OperationContract]
        IEnumerable<LantavoPlaceholder> ServiceGetStampPlaceholders();

        /// <summary>
        /// Request a mailbox.
        /// </summary>
        /// <param name="mailboxRequest">Mailbox request.</param>
        [OperationContract]
        void ServiceMailboxRequest(MidaNorRequest mailboxRequest);

        /// <summary>
        /// Get information about the mailboxes.
        /// </summary>
        /// <returns>IEnumerable with informations about the mailboxes.</returns>
        [OperationContract]
        IEnumerable<MidaNorInfo> ServiceGetMailboxes();

        /// <summary>
        /// Get information about the available mailbox modules.
        /// </summary>
        /// <returns>Collection of mailbox types.</returns>
        [OperationContract]
        IEnumerable<MidaNorType> ServiceGetAvailableMailboxModules();

        /// <summary>
        /// Send authentication data to mailbox.
        /// </summary>
        /// <param name="request">The request from the mailbox request.</param>
        /// <param name="canceled">True if the authorization process was canceled.</param>
        [OperationContract]
        void ServiceMailboxAuthentication(MidaNorRequest request, bool canceled);

        /// <summary>
        /// Dispatch an authorization code.
        /// </summary>
        /// <param name="requestID">The mailbox request id.</param>
        /// <param name="authorizationCode">The authorization code.</param>
        [OperationContract]
        void ServiceDispatchAuthorizationCode(Guid requestID, string authorizationCode);

        /// <summary>
        /// Add or update a list of mailboxes.
        /// </summary>
        /// <param name="mailboxes">List of mailboxes.</param>
        [OperationContract]
        void ServiceAddUpdateMailboxes(IEnumerable<MidaNorInfo> mailboxes);

        /// <summary>
        /// Create mailbox including authentication process.
        /// </summary>
        /// <param name="mailboxType">The type of mailbox.</param>
        /// <returns>The mailbox.</returns>
        [OperationContract]
        MidaNorInfo ServiceCreateMailbox(MidaNorType mailboxType);

        /// <summary>
        /// Empty whole mailbox.
        /// </summary>
        /// <param name="mailboxId">Mailbox identifier.</param>
        [OperationContract]
        void ServiceEmptyMailbox(int mailboxId);

        /// <summary>
        /// Transfer whole mailbox.
        /// </summary>
        /// <param name="mailboxId">Mailbox identifier.</param>
        /// <param name="transferId">Transfer identifier.</param>
        [OperationContract]
        void ServiceTransferMailbox(int mailboxId, Guid transferId);
 
        /// <summary>
        /// Informs the server whether the update package download verified or failed.
        /// </summary>
        /// <param name="updateId">The id of the update which download was verified.</param>
        /// <param name="verifyStatus">The verification status stating whether the update ran through successfully.</param>
        [OperationContract]
        void ServiceUpdateVerified(Guid updateId, LantavoUpdatePackageStatus verifyStatus);

        /// <summary>
        /// Sends the confirm update install command to the server.
        /// </summary>
        /// <param name="updateId">The id of the update that shall be installed.</param>
        /// <param name="doInstall">Whether to install this update or no.</param>
        [OperationContract]
        void ServiceConfirmUpdateInstall(Guid updateId, bool doInstall);
        
        /// <summary>
        /// Update the current printer power save state.
        /// </summary>
        /// <param name="printerPowerState">The new printer power state to update.</param>
        [OperationContract]
        void ServiceChangePrinterPowerStateRequest(LantavoPrinterPowerState printerPowerState);
        /// <summary>
        /// Retrieve the current printer power save status.
        /// </summary>
        /// <returns>The current printer power save state.</returns>
        [OperationContract]
        LantavoPrinterPowerState ServiceGetPrinterPowerState();

        /// <summary>
        /// Set the last activity date time for the device watchdog.
        /// </summary>
        /// <param name="lastActivityDateTime">The activity date time to set.</param>
        [OperationContract]
        void ServiceSetLastActivityDateTime(DateTime lastActivityDateTime);

        /// <summary>
        /// Get the available scanners info.
        /// </summary>
        /// <returns>The list of available scanners info.</returns>
        [OperationContract]
        IEnumerable<LantavoScannerInfo> ServiceGetAvailableScanners();

        /// <summary>
        /// Retrieve the server setting.
        /// </summary>
        /// <returns>The server setting.</returns>
        [OperationContract]
        LantavoSystemSetting ServiceGetServerSetting();

        /// <summary>
        /// Retrieve the server setting for static settings.
        /// </summary>
        /// <returns>The server setting for static settings.</returns>
        [OperationContract]
        LantavoSystemSettingStatic ServiceGetServerSettingStatic();

        /// <summary>
        /// Update the server setting all its subsets.
        /// </summary>
        /// <param name="setting">The setting to update.</param>
        [OperationContract]
        void ServiceUpdateServerSetting(LantavoSystemSetting setting);

        /// <summary>
        /// Retrieve the scan counter.
        /// </summary>
        /// <returns>The scan counter.</returns>
        [OperationContract]
        LantavoScanCounter ServiceGetScanCounter();

        /// <summary>
        /// Update the scan counter setting.
        /// </summary>
        /// <param name="counter">The counter to update.</param>
        [OperationContract]
        void ServiceUpdateScanCounter(LantavoScanCounter counter);

        /// <summary>
        /// Retrieve the scanner firmware version.
        /// </summary>
        /// <returns>The scanner firmware version.</returns>
        [OperationContract]
        string ServiceGetScannerFirmware();

        /// <summary>
        /// Update the scanner firmware.
        /// </summary>
        /// <param name="scannerFirmware">The version to update.</param>
        [OperationContract]
        void ServiceUpdateScannerFirmware(string scannerFirmware);

        /// <summary>
        /// Retrieve the scanner serial number.
        /// </summary>
        /// <returns>The scanner serial number.</returns>
        [OperationContract]
        string ServiceGetScannerSerialNumber();

        /// <summary>
        /// Update the scanner serial number.
        /// </summary>
        /// <param name="serialNumber">The serial number to update.</param>
        [OperationContract]
        void ServiceUpdateScannerSerialNumber(string serialNumber);
        
        /// <summary>
        /// Retrieve the current time setting.
        /// </summary>
        /// <returns>The current time setting.</returns>
        [OperationContract]
        LantavoTimeSetting ServiceGetCurrentTimeSetting();

        /// <summary>
        /// Set the server time and time zone.
        /// </summary>
        /// <param name="time">The new time to set.</param>
        /// <param name="timeZoneId">The time zone to set.</param>
        [OperationContract]
        void ServiceSetServerTime(DateTime time, string timeZoneId);

        /// <summary>
        /// Retrieve the current network setting.
        /// </summary>
        /// <returns>The current network setting.</returns>
        [OperationContract]
        LantavoNetworkSetting ServiceGetCurrentNetworkSetting();

        /// <summary>
        /// Update the network setting.
        /// </summary>
        /// <param name="setting">The setting to update.</param>
        [OperationContract]
        LantavoSystemSettingResult ServiceSetNetworkSetting(LantavoNetworkSetting setting);

        /// <summary>
        /// Trigger a reboot operation immediately. If required, the system will switch to a restart once the currently running print jobs are done.
        /// </summary>
        /// <param name="doCleanQueue">True if the job queue shall be cleaned before the reboot.</param>
        [OperationContract]
        void ServiceDoReboot(bool doCleanQueue);

        /// <summary>
        /// Request the graphics engine from the lantavo server.
        /// </summary>
        /// <param name="customId">The id with the request should be sent.</param>
        [OperationContract]
        void ServiceRequestGraphicsEngineDownload(Guid? customId);

        /// <summary>
        /// Retrieve the Graphics Engine version.
        /// </summary>
        /// <returns>The graphics engine version.</returns>
        [OperationContract]
        string ServiceGetGraphicsEngineVersion();

        /// <summary>
        /// Retrieve the current license data.
        /// </summary>
        /// <returns>The license data.</returns>
        [OperationContract]
        LantavoKeyCodeData ServiceGetLicenseData();

        /// <summary>
        /// Change the currently used key code.
        /// </summary>
        /// <param name="keyCode">The new key code to use.</param>
        [OperationContract]
        void ServiceSetKeyCode(string keyCode);

        /// <summary>
        /// Push custom file to a mailbox.
        /// </summary>
        /// <param name="requestId">The request id.</param>
        /// <param name="requestedFileType">The requested file type.</param>
        /// <param name="mailboxId">The target mailbox for the file.</param>
        /// <param name="path">The optional folder path with the given mailbox.</param>
        [OperationContract]
        void ServiceCustomFilesToMailbox(Guid requestId, LantavoCustomUploadCategory requestedFileType, int mailboxId, string path);

        /// <summary>
        /// Triggers a scan accounting by using the given jobitem.
        /// Used for HotFolder,Email and RemotePrinting.
        /// </summary>
        /// <param name="jobItem">The jobitem.</param>
        [OperationContract]
        void ServiceScanAccounting(LantavoJobItem jobItem);
    }
}
