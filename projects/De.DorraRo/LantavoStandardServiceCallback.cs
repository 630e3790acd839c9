/*
 * Hands the service's incoming callbacks on the client to eleven handler interfaces, one per area,
 * and returns a value to the service only for the two print-set submissions and the last-activity
 * request. InitializeServiceCallbackHandlers fills the handler fields and the provider set. After
 * that, each callback method picks one field and passes it to ForwardCallback from the base class,
 * together with a lambda that captures the arguments and calls the matching handler method.
 * Callbacks that carry job items, job files or job pages first give those objects the stored
 * providers and initialize them recursively. All other payloads pass through untouched.
 */
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using System;
using System.Collections.Generic;

namespace De.DorraRo
{
  /// <summary>
  /// Receives the service's callbacks on the client and forwards each one to the handler registered
  /// for its area through ForwardCallback from the base class; the handler fields stay null until
  /// InitializeServiceCallbackHandlers is called.
  /// </summary>
  public class LantavoStandardServiceCallback : LantavoCallbackHandlerBase, ILantavoServiceCallback
  {
    /// <summary>
    /// Receives six callbacks, all forwarded with true. Four of them carry a job file or page that
    /// is prepared before forwarding.
    /// </summary>
    private ILantavoServiceCallbackFileDetail _handlerFileDetail;
    /// <summary>
    /// Receives the file-interaction and save-file callbacks and also the update-package and
    /// package-installation status notifications. It is the busiest handler, with eight forwards.
    /// </summary>
    private ILantavoServiceCallbackFileTransfer _handlerFileTransfer;
    /// <summary>
    /// Receives both print-set submissions, whose bool? answers go back to the service, and the
    /// void interrupt notification.
    /// </summary>
    private ILantavoServiceCallbackPrintServiceJob _handlerPrintServiceJob;
    /// <summary>
    /// Receives the five printer add, delete, update and host-function callbacks, each forwarded
    /// with true.
    /// </summary>
    private ILantavoServiceCallbackPrintServicePrinter _handlerPrintServicePrinter;
    private ILantavoServiceCallbackChanges _handlerChanges;
    private ILantavoServiceCallbackConnection _handlerConnection;
    /// <summary>
    /// Used by exactly one callback, the job item result.
    /// </summary>
    private ILantavoServiceCallbackJobManagement _handlerJobManagement;
    private ILantavoServiceCallbackSetting _handlerSetting;
    private ILantavoServiceCallbackMailbox _handlerMailbox;
    private ILantavoServiceCallbackSoftwareUpdate _handlerSoftwareUpdate;
    /// <summary>
    /// Receives one value-returning request, the last-activity time, and one void power-state
    /// notification.
    /// </summary>
    private ILantavoServiceCallbackPowerManagement _handlerPowerManagement;
    /// <summary>
    /// Never forwarded to a handler. It is only handed to SetProvidersRecursively on incoming job
    /// items, template jobs, job files and job pages. Until initialization it is null, and that
    /// null is what those calls receive.
    /// </summary>
    private ILantavoProviders _providers;


    /// <summary>
    /// Leaves all twelve fields null. InitializeServiceCallbackHandlers is the only member of this
    /// class that assigns them.
    /// </summary>
    public LantavoStandardServiceCallback()
      : base()
    {
    }

    /// <summary>
    /// Replaces every handler and the providers in one call; any argument may be null, and what a
    /// forward to a null handler does is decided by ForwardCallback.
    /// </summary>
    public void InitializeServiceCallbackHandlers(ILantavoServiceCallbackFileDetail handlerFileDetail, ILantavoServiceCallbackFileTransfer handlerFileTransfer,
      ILantavoServiceCallbackPrintServiceJob handlerPrintServiceJob, ILantavoServiceCallbackPrintServicePrinter handlerPrintServicePrinter, ILantavoServiceCallbackChanges handlerChanges,
      ILantavoServiceCallbackConnection handlerConnection, ILantavoServiceCallbackJobManagement handlerJobManagement, ILantavoServiceCallbackSetting handlerSetting,
      ILantavoServiceCallbackMailbox handlerMailbox, ILantavoServiceCallbackSoftwareUpdate handlerSoftwareUpdate, ILantavoServiceCallbackPowerManagement handlerPowerManagement,
      ILantavoProviders providers)
    {
      // Every call overwrites all twelve fields. To change one handler, a caller must pass the
      // others again, or they become null.
      _handlerFileDetail = handlerFileDetail;
      _handlerFileTransfer = handlerFileTransfer;
      _handlerPrintServiceJob = handlerPrintServiceJob;
      _handlerPrintServicePrinter = handlerPrintServicePrinter;
      _handlerChanges = handlerChanges;
      _handlerConnection = handlerConnection;
      _handlerJobManagement = handlerJobManagement;
      _handlerSetting = handlerSetting;
      _handlerMailbox = handlerMailbox;
      _handlerSoftwareUpdate = handlerSoftwareUpdate;
      _handlerPowerManagement = handlerPowerManagement;
      // Stored without checks. Its only effect shows later, when an incoming model object is
      // prepared.
      _providers = providers;
    }

    /// <summary>
    /// Model objects that arrive from the service are given the client providers and initialized
    /// before the handler sees them, so the handler gets ready-to-use objects; a null job or
    /// template is forwarded as null.
    /// </summary>
    public void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem jobItem, Guid templateId, LantavoJobItem templateJob)
    {
      // The two null checks are independent. For example, a non-null jobItem with a null
      // templateJob prepares only jobItem, and both are still forwarded.
      if (jobItem != null)
      {
        // Providers are set before InitializeManuallyRecursively runs, so the initialization can
        // already use them; keep this order.
        jobItem.SetProvidersRecursively(_providers);
        jobItem.InitializeManuallyRecursively();
      }
      
      // The template gets the same providers instance as the job item.
      if (templateJob != null)
      {
        templateJob.SetProvidersRecursively(_providers);
        templateJob.InitializeManuallyRecursively();
      }

      // The trailing true is passed on every void forward except the save-file, package-status and
      // installation-status ones; changing it changes how ForwardCallback runs that call.
      ForwardCallback(_handlerJobManagement
        , t => t.ServiceCallbackHandleJobItemResult(result, customId, jobItem, templateId, templateJob)
        , true
      );
    }

    public void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded)
    {
      // The lambda captures the three arguments, so the handler call happens only when
      // ForwardCallback invokes it.
      ForwardCallback(_handlerFileTransfer,
        t => t.ServiceCallbackProcessFileInteractionReply(interactionId, customId, transferNeeded)
        , true);
    }

    /// <summary>
    /// fileInfoBasic is forwarded without provider preparation, unlike the job files and pages in
    /// the file-detail callbacks.
    /// </summary>
    public void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
    {
      ForwardCallback(_handlerFileTransfer,
        t => t.ServiceCallbackInitiateFileInteraction(interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption)
        , true);
    }

    /// <summary>
    /// The save-file callbacks and the two status notifications below pass no trailing flag, so
    /// they use the default behaviour of ForwardCallback.
    /// </summary>
    public void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId)
    {
      // This and the next two save-file calls forward only the interaction and custom ids.
      ForwardCallback(_handlerFileTransfer,
        t => t.ServiceCallbackBeginSaveFile(interactionId, customId));
    }

    public void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId)
    {
      ForwardCallback(_handlerFileTransfer,
        t => t.ServiceCallbackEndSaveFile(interactionId, customId));
    }

    public void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId)
    {
      ForwardCallback(_handlerFileTransfer,
        t => t.ServiceCallbackCancelSaveFile(interactionId, customId));
    }

    /// <summary>
    /// The package bytes are handed on as the same array reference.
    /// </summary>
    public void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package)
    {
      // No length or null check on package happens here; that is left to the handler.
      ForwardCallback(_handlerFileTransfer,
        t => t.ServiceCallbackSaveFilePackage(interactionId, customId, package));
    }

    public void ServiceCallbackNotifyUpdatePackageStatus(Guid updateId, LantavoUpdatePackageStatus status)
    {
      // Forwarded to the file-transfer handler rather than the software-update one. The
      // file-transfer interface must therefore declare this method for the lambda to compile.
      ForwardCallback(_handlerFileTransfer,
        t => t.ServiceCallbackNotifyUpdatePackageStatus(updateId, status));
    }

    public void ServiceCallbackNotifyPackageInstallationStatus(Guid packageId, LantavoPackageInstallationStatus status)
    {
      // Same routing as the update-package status: the file-transfer handler, with no trailing
      // flag.
      ForwardCallback(_handlerFileTransfer,
        t => t.ServiceCallbackNotifyPackageInstallationStatus(packageId, status));
    }

    /// <summary>
    /// Each file-detail callback prepares the received job file with the client providers before
    /// forwarding; null is forwarded unchanged.
    /// </summary>
    public void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
    {
      // Preparation changes the instance the service delivered before the handler runs, so the
      // handler and this class share one prepared object.
      if (jobFile != null)
      {
        jobFile.SetProvidersRecursively(_providers);
        jobFile.InitializeManuallyRecursively();
      }
      
      ForwardCallback(_handlerFileDetail
        , t => t.ServiceCallbackHandleJobFileConstructed(interactionId, customId, jobFile)
        , true);
    }

    /// <summary>
    /// Same prepare-then-forward sequence as for a constructed job file, routed to the
    /// initialization handler method.
    /// </summary>
    public void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
    {
      if (jobFile != null)
      {
        jobFile.SetProvidersRecursively(_providers);
        jobFile.InitializeManuallyRecursively();
      }

      ForwardCallback(_handlerFileDetail
        , t => t.ServiceCallbackHandleFileDetailInitialized(interactionId, customId, jobFile)
        , true);
    }

    /// <summary>
    /// Identical preparation again. Removing it would give the handler a job file without
    /// providers.
    /// </summary>
    public void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
    {
      if (jobFile != null)
      {
        jobFile.SetProvidersRecursively(_providers);
        jobFile.InitializeManuallyRecursively();
      }

      ForwardCallback(_handlerFileDetail
        , t => t.ServiceCallbackHandleFileDetailFinished(interactionId, customId, jobFile)
        , true);
    }

    /// <summary>
    /// Only the page is prepared here; pageDetail is forwarded exactly as received.
    /// </summary>
    public void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, LantavoJobPage jobPage, LantavoPageDetail pageDetail, int indexWithinPageDetails)
    {
      // indexWithinPageDetails is passed on without any range check against pageDetail.
      if (jobPage != null)
      {
        jobPage.SetProvidersRecursively(_providers);
        jobPage.InitializeManuallyRecursively();
      }

      ForwardCallback(_handlerFileDetail
        , t => t.ServiceCallbackHandlePageDetailFinished(interactionId, customId, jobPage, pageDetail, indexWithinPageDetails)
        , true);
    }

    /// <summary>
    /// Nothing is prepared here. The request and its two flags go to the handler as received.
    /// </summary>
    public void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, LantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor)
    {
      ForwardCallback(_handlerFileDetail
        , t => t.ServiceCallbackRequestFileDetailDetection(interactionId, customId, fileInfoBasic, isExtended, detectColor)
        , true);
    }

    /// <summary>
    /// The sequence is never enumerated in this method. The handler receives the same reference, so
    /// any enumeration, and its cost, happens there.
    /// </summary>
    public void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> interactionIds)
    {
      ForwardCallback(_handlerFileDetail
        , t => t.ServiceCallbackCancelFileDetailDetection(interactionIds)
        , true);
    }

    public void OnServiceAddPrinter(LantavoPrinterChangedEventArgs e)
    {
      // Each printer callback carries a single event-args object and forwards it without
      // inspection.
      ForwardCallback(_handlerPrintServicePrinter
        , t => t.OnServiceAddPrinter(e)
        , true);
    }

    public void OnServiceDeletePrinter(LantavoPrinterDeletedEventArgs e)
    {
      ForwardCallback(_handlerPrintServicePrinter
        , t => t.OnServiceDeletePrinter(e)
        , true);
    }

    public void OnServiceUpdatePrinter(LantavoPrinterChangedEventArgs e)
    {
      ForwardCallback(_handlerPrintServicePrinter
        , t => t.OnServiceUpdatePrinter(e)
        , true);
    }

    public void OnServiceExecuteHostPrinterFunction(LantavoHostPrinterFunctionEventArgs e)
    {
      ForwardCallback(_handlerPrintServicePrinter
        , t => t.OnServiceExecuteHostPrinterFunction(e)
        , true);
    }

    public void OnServiceExecuteHostPrinterResetCounter(LantavoHostPrinterResetCounterEventArgs e)
    {
      ForwardCallback(_handlerPrintServicePrinter
        , t => t.OnServiceExecuteHostPrinterResetCounter(e)
        , true);
    }

    /// <summary>
    /// The handler's answer is returned to the service as is, so a null result stays null.
    /// </summary>
    public bool? OnServiceSubmitPrintSet(LantavoPrintSetReceivedEventArgs e)
    {
      return ForwardCallback(_handlerPrintServiceJob
        , t => t.OnServiceSubmitPrintSet(e));
    }

    public bool? OnServiceTestSubmitPrintSet(LantavoPrintSetTestEventArgs e)
    {
      // Like the real submission, the test passes no trailing flag and returns the handler's bool?
      // unchanged.
      return ForwardCallback(_handlerPrintServiceJob
        , t => t.OnServiceTestSubmitPrintSet(e));
    }

    public void OnServiceInterruptPrintJobProcessing(LantavoPrintJobInterruptedEventArgs e)
    {
      // Unlike the two submissions in this group, this is void and passes true.
      ForwardCallback(_handlerPrintServiceJob
        , t => t.OnServiceInterruptPrintJobProcessing(e)
        , true);
    }

    public void ServiceInformChanges(LantavoChanges changes)
    {
      // The changes object is not prepared with providers, unlike the job models above.
      ForwardCallback(_handlerChanges
        , t => t.ServiceInformChanges(changes)
        , true);
    }

    // CONNECTION CALLBACKS

    public void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason)
    {
      // The reason value is forwarded without being examined. This class takes no action of its
      // own on shutdown.
      ForwardCallback(_handlerConnection
        , t => t.ServiceCallbackInformAboutServerShutdown(reason)
        , true);
    }

    // SETTING CALLBACKS

    public void ServiceCallbackReportTestEmailResult(Guid interactionId, int smtpResult)
    {
      // smtpResult is an int that this class does not interpret.
      ForwardCallback(_handlerSetting
        , t => t.ServiceCallbackReportTestEmailResult(interactionId, smtpResult)
        , true);
    }

    //MAILBOX CALLBACKS

    public void ServiceCallbackHandleMailboxResponseMailboxObjects(Guid requestId, MidaNorResponse mailboxResponse)
    {
      // The mailbox response object is passed on without provider preparation.
      ForwardCallback(_handlerMailbox
        , t => t.ServiceCallbackHandleMailboxResponseMailboxObjects(requestId, mailboxResponse)
        , true);
    }

    public void ServiceCallbackHandleMailboxResponseError(Guid requestId, MidaNorException mailboxError)
    {
      // The error object arrives as a parameter and is forwarded, not thrown, so the handler
      // decides how to treat it.
      ForwardCallback(_handlerMailbox
        , t => t.ServiceCallbackHandleMailboxResponseError(requestId, mailboxError)
        , true);
    }

    public void ServiceCallbackHandleMailboxAuthenticationNeeded(MidaNorRequest request, Uri url)
    {
      // The request and url are forwarded as received. Any authentication step belongs to the
      // handler.
      ForwardCallback(_handlerMailbox
        , t => t.ServiceCallbackHandleMailboxAuthenticationNeeded(request, url)
        , true);
    }

    public void ServiceCallbackHandleServerFileUpload(Guid requestId, bool successful)
    {
      // Only the request id and a success flag reach the handler; no details of the upload are
      // available here.
      ForwardCallback(_handlerMailbox
        , t => t.ServiceCallbackHandleServerFileUpload(requestId, successful)
        , true);
    }

    // SOFTWARE UPDATE CALLBACKS

    public void ServiceCallbackVerifyUpdate(Guid updateId, string pathToUpdatePackage)
    {
      // The package path is neither checked nor opened here.
      ForwardCallback(_handlerSoftwareUpdate
        , t => t.ServiceCallbackVerifyUpdate(updateId, pathToUpdatePackage)
        , true);
    }

    public void ServiceCallbackTriggerUpdate(Guid updateId)
    {
      // Only the update id is forwarded. Any triggering is done by the handler.
      ForwardCallback(_handlerSoftwareUpdate
        , t => t.ServiceCallbackTriggerUpdate(updateId)
        , true);
    }

    public void ServiceCallbackTriggerShutdown()
    {
      // Takes no arguments from the service, so the handler must rely on its own state.
      ForwardCallback(_handlerSoftwareUpdate
        , t => t.ServiceCallbackTriggerShutdown()
        , true);
    }

    // POWER MANAGEMENT CALLBACKS

    public DateTime ServiceCallbackRequestLastActivityDateTime()
    {
      // The service waits for this value, so the handler's date is returned unchanged.
      return ForwardCallback(_handlerPowerManagement,
        t => t.ServiceCallbackRequestLastActivityDateTime());
    }

    public void ServiceCallbackPrinterPowerStateChanged(LantavoPrinterPowerState printerPowerState)
    {
      // A void notification, so unlike the last-activity request it passes true and returns
      // nothing.
      ForwardCallback(_handlerPowerManagement
        , t => t.ServiceCallbackPrinterPowerStateChanged(printerPowerState)
        , true);
    }
  }
}
