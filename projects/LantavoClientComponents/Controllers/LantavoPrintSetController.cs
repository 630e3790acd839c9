using System;
using System.Collections.Generic;
using System.Linq;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    #region Declarations
    /// <summary>
    /// A controller for print sets.
    /// </summary>
    public class LantavoPrintSetController : LantavoController, ILantavoPrintSetController
    {
        #region Private Fields declarations

        // a reference to the download manager
        private ILantavoDownloadAcceptor _downloadManager;

        // a buffer to collect updates to print object status messages in one go (value equals null, if the collecting is inactive)
        private Dictionary<long, Tuple<LantavoProcessingStatuses, DateTime?>> _collectedUpdateJobObjectStatuses;

        // a sync object used for lockin the access to _collectedUpdateJobObjectStatuses
        private readonly object _collectedUpdateJobObjectStatusesLock = new object();

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes an instance of the LantavoPrintSetController class.
        /// </summary>
        public LantavoPrintSetController(ILantavoCommunicationContext communicationContext, ILantavoFileTransferController fileTransferController)
            : base(communicationContext)
        {
            if (fileTransferController == null)
            {
                throw new ArgumentNullException("fileTransferController");
            }

            // Registration happens before FinalizeConstructor, so download callbacks can already
            // reach this instance. Until RegisterDownloadManager is called, they are answered as
            // unhandled.
            fileTransferController.RegisterDownloadAcceptor(LantavoInteractionCategory.PrintSet, this);

            FinalizeConstructor();
        }

        #endregion

        #region Public events
        /// <summary>
        /// Occurs when a print set is received.
        /// </summary>
        public event EventHandler<LantavoPrintSetReceiveRequestEventArgs> PrintSetReceived;

        /// <summary>
        /// Occurs when a test print set is received.
        /// </summary>
        public event EventHandler<LantavoPrintSetReceiveTestEventArgs> PrintSetReceiveTest;

        #endregion

        #region Public methods

        /// <summary>
        /// Called whenever a print set is submitted.
        /// </summary>
        /// <param name="e">The parameter is not null and contains the event args.</param>
        /// <returns>The method can return true to accept or false to reject.</returns>
        [LantavoTraceEntryExit]
        public bool? OnServiceSubmitPrintSet(LantavoPrintSetReceivedEventArgs e)
        {
            // Service callbacks never throw back to the service. A null argument or a listener
            // exception is traced and reported as null, meaning neither accepted nor rejected.
            if (e == null)
            {
                LantavoTracer.TraceError("{0} is null", "e");
                return null;
            }

            try
            {
                var payload = e.PrintSet;
                // The listener sets Accepted on the args object. If nobody subscribes or no
                // listener sets it, the result stays whatever the args hold initially.
                var callbackParameters = new LantavoPrintSetReceiveRequestEventArgs(payload, null);
                LantavoNewToolsPortable.Raise(PrintSetReceived, this, callbackParameters);
                return callbackParameters.Accepted;
            }
            catch (Exception exp)
            {
                LantavoTracer.TraceException(exp);

                return null;
            }
        }

        /// <summary>
        /// Called whenever a test print set is submitted.
        /// </summary>
        /// <param name="e">The parameter is not null and contains the event args.</param>
        /// <returns>The method can return true to accept or false to reject.</returns>
        [LantavoTraceEntryExit]
        public bool? OnServiceTestSubmitPrintSet(LantavoPrintSetTestEventArgs e)
        {
            if (e == null)
            {
                LantavoTracer.TraceError("{0} is null", "e");
                return null;
            }

            try
            {
                var payload = e.PrinterId;
                // A test submission carries only the printer id, and listeners decide acceptance
                // the same way as for a full print set.
                var callbackParameters = new LantavoPrintSetReceiveTestEventArgs(payload, null);
                LantavoNewToolsPortable.Raise(PrintSetReceiveTest, this, callbackParameters);
                return callbackParameters.Accepted;
            }
            catch (Exception exp)
            {
                LantavoTracer.TraceException(exp);

                return null;
            }
        }

        /// <summary>
        /// Occurs upon a interrupt request for a specific printjob.
        /// </summary>
        public event EventHandler<LantavoPrintSetInterruptRequestEventArgs> PrintSetInterrupted;

        /// <summary>
        /// Called whenever a print job needs to be interrupted.
        /// </summary>
        /// <param name="e">
        /// The parameter is not null and contains the event args with printJobId and reason
        /// containing a result data.
        /// </param>
        [LantavoTraceEntryExit]
        public void OnServiceInterruptPrintJobProcessing(LantavoPrintJobInterruptedEventArgs e)
        {
            if (e == null)
            {
                LantavoTracer.TraceError("{0} is null", "e");
                return;
            }

            try
            {
                // Interruptions have no result to report, so listener failures are only traced.
                var callbackParameters = new LantavoPrintSetInterruptRequestEventArgs(e.PrintJobId, e.CancelType);
                LantavoNewToolsPortable.Raise(PrintSetInterrupted, this, callbackParameters);
            }
            catch (Exception exp)
            {
                LantavoTracer.TraceException(exp);
            }
        }

        /// <summary>
        /// Updates do the progress of a print set object.
        /// </summary>
        public void UpdateJobObjectProgress(long printObjectId, double progress)
        {
            try
            {
                CommunicationContext.Execute(
                        service => service.ServiceUpdateJobObjectProgress(printObjectId, progress),
                        "service.ServiceUpdateJobObjectProgress(printObjectId, progress)",
                        "UpdateJobObjectProgress");
            }
            catch (TimeoutException exp)
            {
                LantavoTracer.TraceException(exp);
            }
        }

        /// <summary>
        /// Updates do the status of a print set object.
        /// </summary>
        [LantavoTraceEntryExit]
        public void UpdateJobObjectStatus(long printObjectId, LantavoProcessingStatuses status, DateTime? finishedAt)
        {
            // The whole method runs under the lock, including the service call. Start and Finish
            // cannot switch the collecting mode halfway through an update, and direct sends are
            // serialized with batched flushes.
            lock (_collectedUpdateJobObjectStatusesLock)
            {
                // A non-null buffer means collecting is on. Only the most recent status and finish
                // time per id are kept, so with updates A, B and A only A's last value and B are
                // sent.
                if (_collectedUpdateJobObjectStatuses != null)
                {
                    // updates are collected, so we can forget about all previous values of the id as only the most recent one has to be transmitted
                    _collectedUpdateJobObjectStatuses[printObjectId] = new Tuple<LantavoProcessingStatuses, DateTime?>(status, finishedAt);

                    // done, we are waiting until collecting is finished
                    return;
                }

                try
                {
                    // The service only takes a list of changes, so one update is sent as a list
                    // holding one entry.
                    var changes = new List<Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>>();
                    changes.Add(new Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>(printObjectId, new Tuple<LantavoProcessingStatuses, DateTime?>(status, finishedAt)));

                    CommunicationContext.Execute(
                            service => service.ServiceUpdateJobObjectStatus(changes),
                            "service.ServiceUpdateJobObjectStatus(printObjectId, status)",
                            "UpdateJobObjectStatus");
                }
                catch (TimeoutException exp)
                {
                    LantavoTracer.TraceException(exp);
                }
            }
        }

        /// <summary>
        /// Starts collecting of print set object updates in order to lower communication frequency.
        /// </summary>
        [LantavoTraceEntryExit]
        public void StartCollectUpdateJobObjectStatus()
        {
            lock (_collectedUpdateJobObjectStatusesLock)
            {
                // A repeated start keeps the already collected entries instead of discarding them.
                // Calls do not nest: the first Finish flushes and ends collecting.
                if (_collectedUpdateJobObjectStatuses == null)
                {
                    _collectedUpdateJobObjectStatuses = new Dictionary<long, Tuple<LantavoProcessingStatuses, DateTime?>>();
                }
            }
        }

        /// <summary>
        /// Stops collecting of print set object updates in order to lower communication frequency and does the actual communication.
        /// </summary>
        [LantavoTraceEntryExit]
        public void FinishCollectUpdateJobObjectStatus()
        {
            lock (_collectedUpdateJobObjectStatusesLock)
            {
                // Finish without a prior Start does nothing.
                if (_collectedUpdateJobObjectStatuses != null)
                {
                    try
                    {
                        // do the actual communication only if there is something to send
                        if (_collectedUpdateJobObjectStatuses.Any())
                        {
                            // it's necessary to do a conversion here, because we want to transmit a list of tuples - this call could be simplified
                            // if _collectedUpdateJobObjectStatuses would directly be a Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>[]
                            var jobStatusToTransmit = _collectedUpdateJobObjectStatuses.Select(x => new Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>(x.Key, x.Value));

                            // The lambda passes a lazy Select over the dictionary. This is fine
                            // only while Execute runs the delegate before the buffer is reset or
                            // changed, and the held lock keeps other writers out of the dictionary
                            // until then.
                            CommunicationContext.Execute(
                                    service => service.ServiceUpdateJobObjectStatus(jobStatusToTransmit),
                                    "service.ServiceUpdateJobObjectStatus(printObjectId, status)",
                                    "FinishCollectUpdateJobObjectStatus");
                        }

                        // this needs to be inside the connection context since the end of the context acts like a while(true) and it may not be dependent on the successful transmition of the data
                        _collectedUpdateJobObjectStatuses = null;
                    }
                    catch (TimeoutException exp)
                    {
                        _collectedUpdateJobObjectStatuses = null;
                        LantavoTracer.TraceException(exp);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the cost tracking data of a print set object.
        /// </summary>
        [LantavoTraceEntryExit]
        public void UpdateJobObjectCostTrackingData(long printObjectId, LantavoCostTrackingData costTrackingData)
        {
            try
            {
                CommunicationContext.Execute(
                        service => service.ServiceUpdateJobObjectCostTrackingData(printObjectId, costTrackingData),
                        "service.ServiceUpdateJobObjectCostTrackingData(printObjectId, costTrackingData)",
                        "UpdateJobObjectCostTrackingData");
            }
            catch (TimeoutException exp)
            {
                LantavoTracer.TraceException(exp);
            }
        }

        /// <summary>
        /// Register a download manager.
        /// </summary>
        [LantavoTraceEntryExit]
        public void RegisterDownloadManager(ILantavoDownloadAcceptor downloadManager)
        {
            // The last registration wins, and passing null disables forwarding of print set
            // downloads.
            _downloadManager = downloadManager;
        }

        /// <summary>
        /// Notifies the service about an idle status of a printer.
        /// </summary>
        /// <param name="printerId">The identifier of the printer.</param>
        [LantavoTraceEntryExit]
        public void NotifyPrinterIdle(long printerId)
        {
            // Unlike the other update calls, this one has no timeout handling, so every exception
            // from Execute reaches the caller.
            CommunicationContext.Execute(
                    service => service.ServiceNotifyPrinterIdle(printerId),
                    "service.ServiceNotifyPrinterIdle(printerId)",
                    "NotifyPrinterIdle");
        }

        #endregion

        #region Implementation of ILantavoDownloadAcceptor

        /// <summary>
        /// Gets the download path for the downloaded transaction parts.
        /// </summary>
        /// <param name="interactionId">The identifier of the interaction.</param>
        /// <param name="customId">The custom identifier.</param>
        /// <param name="interactionCategory">The category of the transaction.</param>
        /// <param name="fileInfoBasic">The file information.</param>
        /// <returns>The acceptance flag, the path or if not accepted, the reason.</returns>
        [LantavoTraceEntryExit]
        public override Tuple<string, bool> GetDownloadPath(
            Guid interactionId,
            Guid? customId,
            LantavoInteractionCategory interactionCategory,
            ILantavoFileInfoBasic fileInfoBasic)
        {
            // This acceptor is registered for print sets only. Any other category is answered as
            // unhandled before the download manager is consulted.
            if (interactionCategory != LantavoInteractionCategory.PrintSet)
            {
                return this.GetDownloadPathUnhandled(interactionCategory);
            }

            // The manager can be registered late or set to null again, so each call reads the
            // field again and falls back to an unhandled answer with a reason.
            if (_downloadManager == null)
            {
                return this.GetDownloadPathUnhandled(interactionCategory, "No download manager.");
            }

            return _downloadManager.GetDownloadPath(interactionId, customId, interactionCategory, fileInfoBasic);
        }

        /// <summary>
        /// Informs an attached consumer about a finished download.
        /// </summary>
        /// <param name="interactionId">The interaction identifier.</param>
        /// <param name="customId">The custom identifier.</param>
        /// <param name="interactionCategory">The interaction category.</param>
        /// <param name="canceled">The flag for canceled download.</param>
        /// <param name="finalFilePath">The file path of the dowloaded data.</param>
        /// <returns>The flag for file handling accepted.</returns>
        [LantavoTraceEntryExit]
        public override bool InformDownloadFinished(
            Guid interactionId,
            Guid? customId,
            LantavoInteractionCategory interactionCategory,
            bool canceled,
            string finalFilePath)
        {
            if (interactionCategory != LantavoInteractionCategory.PrintSet)
            {
                return this.InformDownloadFinishedUnhandled(interactionCategory);
            }

            // This uses the same fallback as GetDownloadPath: without a manager, a finished
            // download is reported as not handled.
            if (_downloadManager == null)
            {
                return this.InformDownloadFinishedUnhandled(interactionCategory, "No download manager.");
            }

            return _downloadManager.InformDownloadFinished(
                interactionId,
                customId,
                interactionCategory,
                canceled,
                finalFilePath);
        }
        #endregion
    }
    #endregion
}
