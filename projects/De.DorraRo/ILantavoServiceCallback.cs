using System;
using System.Collections.Generic;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.Printer;

namespace De.DorraRo
{
    /// <summary>
    /// The WCF callback contract that aggregates all the callback groups; members must keep
    /// matching names and signatures of the split interfaces.
    /// </summary>
    [System.ServiceModel.ServiceContract]
    [System.ServiceModel.ServiceKnownType("GetKnownTypes", typeof(LantavoPrinterSpecificTypesCache))]
    public interface ILantavoServiceCallback
    {
        #region JobManagement
        /// <summary>
        /// Two-way call, so the service blocks until the client has handled the job result.
        /// </summary>
        [System.ServiceModel.OperationContract]
        void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem jobItem, Guid templateId, LantavoJobItem templateJob);

        #endregion JobManagement

        #region FileTransfer

        /// <summary>
        /// Two-way; the transferNeeded flag tells the client whether file data will follow for this
        /// interaction.
        /// </summary>
        [System.ServiceModel.OperationContract]
        void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded);

        /// <summary>
        /// Starts a file interaction; interactionId ties together every later save and detail
        /// callback.
        /// </summary>
        [System.ServiceModel.OperationContract]
        void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption);

        /// <summary>
        /// Two-way so that the client is ready before any package is sent; expected order is begin,
        /// packages, then end or cancel.
        /// </summary>
        [System.ServiceModel.OperationContract]
        void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId);

        /// <summary>
        /// One-way, so the service does not learn whether the client finished writing the file.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId);

        /// <summary>
        /// One-way; the client should discard any packages already received for this interaction.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId);

        /// <summary>
        /// Two-way, so packages arrive in order and the next one waits until the client has taken
        /// the current one.
        /// </summary>
        [System.ServiceModel.OperationContract]
        void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package);

        /// <summary>
        /// Two-way, unlike the one-way detail notifications that follow.
        /// </summary>
        [System.ServiceModel.OperationContract]
        void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, LantavoJobFile jobFile);

        /// <summary>
        /// One-way; the service does not wait for these detail notifications, so the client must
        /// not depend on a reply.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, LantavoJobFile jobFile);

        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, LantavoJobFile jobFile);

        /// <summary>
        /// indexWithinPageDetails gives this page detail's position inside its page's details.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, LantavoJobPage jobPage, LantavoPageDetail pageDetail, int indexWithinPageDetails);

        /// <summary>
        /// Carries the concrete LantavoFileInfoBasic, as ServiceCallbackInitiateFileInteraction does.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, LantavoFileInfoBasic fileInfoBasic,
            bool isExtended, bool detectColor);

        /// <summary>
        /// The parameter name contains a non-ASCII character and must stay unchanged wherever the
        /// contract is matched.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> înteractionIds);

        #endregion FileTransfer

        #region PrintService

        /// <summary>
        /// Forwards calls to callbacks - For Printer changed event of PrintService
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        [System.ServiceModel.DataContractFormat()]
        void OnServiceAddPrinter(LantavoPrinterChangedEventArgs e);

        /// <summary>
        /// Forwards calls to callbacks - For Printer changed event of PrintService
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        [System.ServiceModel.DataContractFormat()]
        void OnServiceDeletePrinter(LantavoPrinterDeletedEventArgs e);

        /// <summary>
        /// Forwards calls to callbacks - For Printer changed event of PrintService
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        [System.ServiceModel.DataContractFormat()]
        void OnServiceUpdatePrinter(LantavoPrinterChangedEventArgs e);

        /// <summary>
        /// Forwards calls to callbacks - for PrintSetReceived event of PrintService
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = false)]
        [System.ServiceModel.DataContractFormat()]
        bool? OnServiceSubmitPrintSet(LantavoPrintSetReceivedEventArgs e);

        /// <summary>
        /// Forwards calls to callbacks - for PrintSetReceived event of PrintService
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = false)]
        [System.ServiceModel.DataContractFormat()]
        bool? OnServiceTestSubmitPrintSet(LantavoPrintSetTestEventArgs e);

        /// <summary>
        /// Forwards calls to callbacks - when receiving a print set fails on job preparation.
        /// This happens the next time a connected server sends source data for the job to the
        /// Child Service.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        [System.ServiceModel.DataContractFormat()]
        void OnServiceInterruptPrintJobProcessing(LantavoPrintJobInterruptedEventArgs e);

        /// <summary>
        /// Forwards the function call to the host printer
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        [System.ServiceModel.DataContractFormat()]
        void OnServiceExecuteHostPrinterFunction(LantavoHostPrinterFunctionEventArgs e);

        /// <summary>
        /// Forwards the function call to the host processor
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        [System.ServiceModel.DataContractFormat()]
        void OnServiceExecuteHostPrinterResetCounter(LantavoHostPrinterResetCounterEventArgs e);

        #endregion PrintService

        #region Changes

        /// <summary>
        /// One-way; the service does not wait for the client to process the changes.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void ServiceInformChanges(LantavoChanges changes);
        #endregion Changes

        #region Connection
        /// <summary>
        /// One-way, so the call does not fail if the client is busy or the shutdown closes the
        /// channel before a reply.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason);

        #endregion Connection

        #region Management

        /// <summary>
        /// Testmail of settings
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void ServiceCallbackReportTestEmailResult(Guid interactionId, int smtpResult);
        #endregion Management

        #region Mailbox
        /// <summary>
        /// Called with the response for a request..
        /// </summary>
        /// <param name="requestId">Original requestId</param>
        /// <param name="mailboxResponse">The requested data if successfull.</param>
        [System.ServiceModel.OperationContract(IsOneWay = false)]
        void ServiceCallbackHandleMailboxResponseMailboxObjects(Guid requestId, MidaNorResponse mailboxResponse);

        /// <summary>
        /// Called with the error when processing a requested failed.
        /// </summary>
        /// <param name="requestId">Original requestId</param>
        /// <param name="mailboxError">The error details, if any.</param>
        [System.ServiceModel.OperationContract(IsOneWay = false)]
        void ServiceCallbackHandleMailboxResponseError(Guid requestId, MidaNorException mailboxError);

        /// <summary>
        /// Called when processing a request needs authentication.
        /// </summary>
        /// <param name="request">Original request</param>
        /// <param name="url">URL to be intercepted for authentication.</param>
        [System.ServiceModel.OperationContract(IsOneWay = false)]
        void ServiceCallbackHandleMailboxAuthenticationNeeded(MidaNorRequest request, Uri url);

        /// <summary>
        /// Result of a server file upload
        /// </summary>
        /// <param name="requestId">The previously passed request id</param>
        /// <param name="successful">True, if the file was successfully uploaded</param>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        [System.ServiceModel.DataContractFormat()]
        void ServiceCallbackHandleServerFileUpload(Guid requestId, bool successful);

        #endregion Mailbox

        #region SoftwareUpdate
        /// <summary>
        /// Two-way; the service waits until the client has checked the package at this path.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = false)]
        void ServiceCallbackVerifyUpdate(Guid updateId, string pathToUpdatePackage);

        /// <summary>
        /// Two-way, so the service knows the client received the trigger before continuing.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = false)]
        void ServiceCallbackTriggerUpdate(Guid updateId);

        /// <summary>
        /// Two-way with no parameters; applies to the whole client.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = false)]
        void ServiceCallbackTriggerShutdown();

        /// <summary>
        /// Two-way; each status for an update id reaches the client before the next.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = false)]
        void ServiceCallbackNotifyUpdatePackageStatus(Guid updateId, LantavoUpdatePackageStatus status);

        /// <summary>
        /// Keyed by packageId, not updateId; one update can hold several packages.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = false)]
        void ServiceCallbackNotifyPackageInstallationStatus(Guid packageId, LantavoPackageInstallationStatus status);

        #endregion SoftwareUpdate

        #region PowerManagement
        /// <summary>
        /// Requests the time, when the last activitty occured
        /// </summary>
        /// <returns>Timestamp of most recent activity related to the service</returns>
        [System.ServiceModel.OperationContract(IsOneWay = false)]
        [System.ServiceModel.DataContractFormat()]
        DateTime ServiceCallbackRequestLastActivityDateTime();

        /// <summary>
        /// Guides the service to change power saving mode of printer.
        /// </summary>
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        [System.ServiceModel.DataContractFormat()]
        void ServiceCallbackPrinterPowerStateChanged(LantavoPrinterPowerState powerSaveType);

        #endregion PowerManagement
    }
}
