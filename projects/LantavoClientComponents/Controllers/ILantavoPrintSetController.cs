namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Receives the print sets the server sends to the printer this client drives and reports their progress.
    /// </summary>
    public interface ILantavoPrintSetController : ILantavoController, ILantavoServiceCallbackPrintServiceJob, ILantavoDownloadAcceptor
    {
        /// <summary>
        /// Occurs when a print set is received.
        /// </summary>
        event EventHandler<LantavoPrintSetReceiveRequestEventArgs> PrintSetReceived;

        /// <summary>
        /// Occurs when a test print set is received.
        /// </summary>
        event EventHandler<LantavoPrintSetReceiveTestEventArgs> PrintSetReceiveTest;

        /// <summary>
        /// Occurs when the server interrupts a print job.
        /// </summary>
        event EventHandler<LantavoPrintSetInterruptRequestEventArgs> PrintSetInterrupted;

        /// <summary>
        /// Reports the progress of a print object.
        /// </summary>
        void UpdateJobObjectProgress(long printObjectId, double progress);

        /// <summary>
        /// Reports the status of a print object.
        /// </summary>
        void UpdateJobObjectStatus(long printObjectId, LantavoProcessingStatuses status, DateTime? finishedAt);

        /// <summary>
        /// Collects the status reports until <see cref="FinishCollectUpdateJobObjectStatus"/>.
        /// </summary>
        void StartCollectUpdateJobObjectStatus();

        /// <summary>
        /// Sends the collected status reports.
        /// </summary>
        void FinishCollectUpdateJobObjectStatus();

        /// <summary>
        /// Reports the cost tracking data of a print object.
        /// </summary>
        void UpdateJobObjectCostTrackingData(long printObjectId, LantavoCostTrackingData costTrackingData);

        /// <summary>
        /// Lets the download manager save the print sets.
        /// </summary>
        void RegisterDownloadManager(ILantavoDownloadAcceptor downloadManager);

        /// <summary>
        /// Tells the server that the printer is idle.
        /// </summary>
        void NotifyPrinterIdle(long printerId);
    }
}
