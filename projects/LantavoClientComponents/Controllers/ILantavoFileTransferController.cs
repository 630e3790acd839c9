namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Collections.Generic;
    using De.DorraRo;
    using De.DorraRo.FileSystem;

    /// <summary>
    /// Uploads files to the server and saves the files the server sends to the acceptor of their category.
    /// </summary>
    public interface ILantavoFileTransferController : ILantavoController
    {
        /// <summary>
        /// Is raised when the server replied whether it needs a file announced to it.
        /// </summary>
        event EventHandler<LantavoFileInteractionReplyProcessedEventArgs> FileInteractionReplyProcessed;

        /// <summary>
        /// Gets the events of the uploads.
        /// </summary>
        ILantavoFileTransferEvents FileUploadSenderEvents { get; }

        /// <summary>
        /// Gets the events of the downloads.
        /// </summary>
        ILantavoFileTransferEvents FileDownloadReceiverEvents { get; }

        /// <summary>
        /// Gets a value indicating whether a file announced to the server is not transferred yet.
        /// </summary>
        bool IsTransferInProgress { get; }

        /// <summary>
        /// Announces a file to the server; it is uploaded when the server asks for it.
        /// </summary>
        /// <param name="customId">The context of the file, e.g. the job key.</param>
        /// <param name="interactionCategory">What the server does with the file.</param>
        /// <param name="fileInfo">The file.</param>
        /// <param name="fileDetectionOption">How the server detects the file; null for none.</param>
        /// <param name="handleInteractionId">Receives the context and the interaction id before the server is asked.</param>
        /// <returns>The interaction id.</returns>
        Guid InitiateFileInteraction(Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfo, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId);

        /// <summary>
        /// Asks the server to send the files with the fingerprints; returns the fingerprints it does not have.
        /// </summary>
        IEnumerable<string> RequestFileUpload(Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable);

        /// <summary>
        /// Lets the acceptor save the files of the category the server sends.
        /// </summary>
        void RegisterDownloadAcceptor(LantavoInteractionCategory interactionCategory, ILantavoDownloadAcceptor downloadAcceptor);
    }
}
