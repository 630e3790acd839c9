/*
 * Implements the service's duplex callback contract by forwarding every incoming callback, with
 * its arguments unchanged, to one handler object supplied at construction. The listener keeps no
 * state besides that handler and adds no logic of its own. Values returned by the handler go
 * straight back to the service, and because no member catches anything, an exception thrown by the
 * handler leaves the callback unchanged. The handler implements the same interface, so each member
 * here maps one-to-one onto a handler member of the same name.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.Printer;

namespace De.DorraRo
{
  /// <summary>
  /// Callbacks run on WCF threads instead of the captured synchronization context, so the handler
  /// must marshal to a UI thread itself.
  /// </summary>
  [CallbackBehavior(UseSynchronizationContext = false)]
  public class LantavoServiceCallbackListener
    : ILantavoServiceCallback
  {
    /// <summary>
    /// Never null after construction. Every callback member dereferences it without a check.
    /// </summary>
    private ILantavoServiceCallback _handler;

    /// <summary>
    /// The constructor is the only place _handler is assigned, so rejecting null here is what lets
    /// every callback member skip its own check.
    /// </summary>
    public LantavoServiceCallbackListener(ILantavoServiceCallback handler)
    {
      if (handler == null)
        throw new ArgumentNullException("handler");
      // The field is not readonly, but nothing in this class reassigns it after this line.
      _handler = handler;
    }

    #region ILantavoServiceCallback members

    /// <summary>
    /// This method is invoked by the service to invoke upload it if necessary.
    /// </summary>
    /// <param name="interactionId">The interaction id.</param>
    /// <param name="customId">The custom id.</param>
    /// <param name="transferNeeded">Determines whether the transfer is needed.</param>
    public void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded)
    {
      // The reply tells the handler whether the file still has to be uploaded (transferNeeded).
      _handler.ServiceCallbackProcessFileInteractionReply(interactionId, customId, transferNeeded);
    }

    /// <summary>
    /// The category, basic file info and detection option are passed through without inspection, so
    /// the handler must cope with whatever the service sends, including null references.
    /// </summary>
    public void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
    {
      _handler.ServiceCallbackInitiateFileInteraction(interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption);
    }

    /// <summary>
    /// Begin, package, end and cancel calls for a save are not ordered or matched here; they reach
    /// the handler in whatever sequence the service sends them.
    /// </summary>
    public void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId)
    {
      _handler.ServiceCallbackBeginSaveFile(interactionId, customId);
    }

    public void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId)
    {
      _handler.ServiceCallbackEndSaveFile(interactionId, customId);
    }

    public void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId)
    {
      _handler.ServiceCallbackCancelSaveFile(interactionId, customId);
    }

    /// <summary>
    /// The package array reference is passed on as received, without copying or length checks, so a
    /// null or empty array reaches the handler as is.
    /// </summary>
    public void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package)
    {
      _handler.ServiceCallbackSaveFilePackage(interactionId, customId, package);
    }

    public void ServiceCallbackNotifyUpdatePackageStatus(Guid updateId, LantavoUpdatePackageStatus status)
    {
      _handler.ServiceCallbackNotifyUpdatePackageStatus(updateId, status);
    }

    public void ServiceCallbackNotifyPackageInstallationStatus(Guid packageId, LantavoPackageInstallationStatus status)
    {
      _handler.ServiceCallbackNotifyPackageInstallationStatus(packageId, status);
    }

    /// <summary>
    /// Constructed, detail-initialized and detail-finished notifications all carry the same job
    /// file type and are told apart only by which handler member is called.
    /// </summary>
    public void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
    {
      _handler.ServiceCallbackHandleJobFileConstructed(interactionId, customId, jobFile);
    }

    public void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
    {
      _handler.ServiceCallbackHandleFileDetailInitialized(interactionId, customId, jobFile);
    }

    public void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
    {
      _handler.ServiceCallbackHandleFileDetailFinished(interactionId, customId, jobFile);
    }

    /// <summary>
    /// indexWithinPageDetails is forwarded without a range check against pageDetail or jobPage, so
    /// validating it is left to the handler.
    /// </summary>
    public void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, LantavoJobPage jobPage, LantavoPageDetail pageDetail, int indexWithinPageDetails)
    {
      _handler.ServiceCallbackHandlePageDetailFinished(interactionId, customId, jobPage, pageDetail, indexWithinPageDetails);
    }

    public void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, LantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor)
    {
      _handler.ServiceCallbackRequestFileDetailDetection(interactionId, customId, fileInfoBasic, isExtended, detectColor);
    }

    /// <summary>
    /// The sequence is handed over without being enumerated, so a lazily built sequence is first
    /// evaluated by the handler, if at all.
    /// </summary>
    public void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> interactionIds)
    {
      _handler.ServiceCallbackCancelFileDetailDetection(interactionIds);
    }

    public void OnServiceAddPrinter(LantavoPrinterChangedEventArgs e)
    {
      _handler.OnServiceAddPrinter(e);
    }

    /// <summary>
    /// Deletion uses its own event-args type, while add and update share
    /// LantavoPrinterChangedEventArgs.
    /// </summary>
    public void OnServiceDeletePrinter(LantavoPrinterDeletedEventArgs e)
    {
      _handler.OnServiceDeletePrinter(e);
    }

    public void OnServiceUpdatePrinter(LantavoPrinterChangedEventArgs e)
    {
      _handler.OnServiceUpdatePrinter(e);
    }

    public void OnServiceExecuteHostPrinterFunction(LantavoHostPrinterFunctionEventArgs e)
    {
      _handler.OnServiceExecuteHostPrinterFunction(e);
    }

    public void OnServiceExecuteHostPrinterResetCounter(LantavoHostPrinterResetCounterEventArgs e)
    {
      _handler.OnServiceExecuteHostPrinterResetCounter(e);
    }

    public Boolean? OnServiceSubmitPrintSet(LantavoPrintSetReceivedEventArgs e)
    {
      // Nullable results are passed back to the service unchanged, so the handler decides what a
      // null means.
      return _handler.OnServiceSubmitPrintSet(e);
    }

    /// <summary>
    /// The test submission mirrors the real one: the handler's nullable result is returned to the
    /// service without change.
    /// </summary>
    public Boolean? OnServiceTestSubmitPrintSet(LantavoPrintSetTestEventArgs e)
    {
      return _handler.OnServiceTestSubmitPrintSet(e);
    }

    public void OnServiceInterruptPrintJobProcessing(LantavoPrintJobInterruptedEventArgs e)
    {
      _handler.OnServiceInterruptPrintJobProcessing(e);
    }

    public void ServiceInformChanges(LantavoChanges changes)
    {
      _handler.ServiceInformChanges(changes);
    }

    public void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason)
    {
      _handler.ServiceCallbackInformAboutServerShutdown(reason);
    }

    /// <summary>
    /// Unlike the interaction callbacks, customId here is a non-nullable Guid, and the template id
    /// and template job are forwarded alongside the job item.
    /// </summary>
    public void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem jobItem, Guid templateId,
      LantavoJobItem templateJob)
    {
      _handler.ServiceCallbackHandleJobItemResult(result, customId, jobItem, templateId, templateJob);
    }

    /// <summary>
    /// smtpResult is passed as a raw integer; no mapping or interpretation of the code happens in
    /// this class.
    /// </summary>
    public void ServiceCallbackReportTestEmailResult(Guid interactionId, int smtpResult)
    {
      _handler.ServiceCallbackReportTestEmailResult(interactionId, smtpResult);
    }

    public void ServiceCallbackHandleMailboxResponseMailboxObjects(Guid requestId, MidaNorResponse mailboxResponse)
    {
      _handler.ServiceCallbackHandleMailboxResponseMailboxObjects(requestId, mailboxResponse);
    }

    public void ServiceCallbackHandleMailboxResponseError(Guid requestId, MidaNorException mailboxError)
    {
      _handler.ServiceCallbackHandleMailboxResponseError(requestId, mailboxError);
    }

    /// <summary>
    /// The url is forwarded as given, without being checked or opened here.
    /// </summary>
    public void ServiceCallbackHandleMailboxAuthenticationNeeded(MidaNorRequest request, Uri url)
    {
      _handler.ServiceCallbackHandleMailboxAuthenticationNeeded(request, url);
    }

    public void ServiceCallbackHandleServerFileUpload(Guid requestId, Boolean successful)
    {
      _handler.ServiceCallbackHandleServerFileUpload(requestId, successful);
    }

    /// <summary>
    /// The path is passed as a plain string; this class does not check that the file exists before
    /// the handler verifies it.
    /// </summary>
    public void ServiceCallbackVerifyUpdate(Guid updateId, String pathToUpdatePackage)
    {
      _handler.ServiceCallbackVerifyUpdate(updateId, pathToUpdatePackage);
    }

    public void ServiceCallbackTriggerUpdate(Guid updateId)
    {
      _handler.ServiceCallbackTriggerUpdate(updateId);
    }

    /// <summary>
    /// Forwarding is the only action taken; the listener itself does not close or dispose anything
    /// on shutdown.
    /// </summary>
    public void ServiceCallbackTriggerShutdown()
    {
      _handler.ServiceCallbackTriggerShutdown();
    }

    public DateTime ServiceCallbackRequestLastActivityDateTime()
    {
      // This is a two-way callback, so the service waits for the handler's value, and a slow
      // handler delays the service.
      return _handler.ServiceCallbackRequestLastActivityDateTime();
    }

    /// <summary>
    /// Like every other member, this relies on the non-null handler set in the constructor and runs
    /// on whichever thread the service callback arrives on.
    /// </summary>
    public void ServiceCallbackPrinterPowerStateChanged(LantavoPrinterPowerState printerPowerState)
    {
      _handler.ServiceCallbackPrinterPowerStateChanged(printerPowerState);
    }

    #endregion


  }
}
