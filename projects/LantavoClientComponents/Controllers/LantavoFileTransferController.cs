namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using De.DorraRo;
    using De.DorraRo.FileSystem;

    /// <summary>
    /// Uploads files to the server and saves the files the server sends, both through a
    /// <see cref="LantavoFileTransferAssistant"/> whose receiver is the server.
    /// </summary>
    public class LantavoFileTransferController : LantavoController, ILantavoFileTransferController, ILantavoServiceCallbackFileTransfer
    {
        #region Fields

        /// <summary>
        /// The size of the packages a file is sent in.
        /// </summary>
        public const int PackageSize = 64 * 1024;

        private readonly LantavoFileTransferAssistant _fileTransferAssistant;
        private readonly ConcurrentDictionary<LantavoInteractionCategory, ILantavoDownloadAcceptor> _downloadAcceptors = new ConcurrentDictionary<LantavoInteractionCategory, ILantavoDownloadAcceptor>();
        private readonly ConcurrentDictionary<Guid, bool> _pendingUploads = new ConcurrentDictionary<Guid, bool>();

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoFileTransferController"/> class.
        /// </summary>
        public LantavoFileTransferController(ILantavoCommunicationContext communicationContext, ILantavoFileSystemFactory fileSystemFactory)
            : base(communicationContext)
        {
            var serverProxy = new LantavoFileReceiverProxy(
                (receiverId, interactionId, customId, category, fileInfo, option) => this.CommunicationContext.ExecuteNoCatch(
                    service => service.ServiceInitiateFileInteraction(interactionId, customId, category, LantavoFileInfoBasic.CreateFrom(fileInfo), option), "service.ServiceInitiateFileInteraction()"),
                (receiverId, interactionId, customId) => this.CommunicationContext.ExecuteNoCatch(service => service.ServiceBeginSaveFile(interactionId), "service.ServiceBeginSaveFile()"),
                (receiverId, interactionId, customId) => this.CommunicationContext.ExecuteNoCatch(service => service.ServiceEndSaveFile(interactionId), "service.ServiceEndSaveFile()"),
                (receiverId, interactionId, customId) => this.CommunicationContext.ExecuteNoCatch(service => service.ServiceCancelSaveFile(interactionId), "service.ServiceCancelSaveFile()"),
                (receiverId, interactionId, customId, package) => this.CommunicationContext.ExecuteNoCatch(service => service.ServiceSaveFilePackage(interactionId, package), "service.ServiceSaveFilePackage()"));
            this._fileTransferAssistant = new LantavoFileTransferAssistant(serverProxy, fileSystemFactory, PackageSize);
            this._fileTransferAssistant.FileUploadSenderEvents.FileTransferEnded += (sender, e) => this._pendingUploads.TryRemove(e.UploadId, out _);
            this.FinalizeConstructor();
        }

        #endregion

        #region ILantavoFileTransferController

        /// <inheritdoc />
        public event EventHandler<LantavoFileInteractionReplyProcessedEventArgs> FileInteractionReplyProcessed;

        /// <inheritdoc />
        public ILantavoFileTransferEvents FileUploadSenderEvents => this._fileTransferAssistant.FileUploadSenderEvents;

        /// <inheritdoc />
        public ILantavoFileTransferEvents FileDownloadReceiverEvents => this._fileTransferAssistant.FileDownloadReceiverEvents;

        /// <inheritdoc />
        public bool IsTransferInProgress => !this._pendingUploads.IsEmpty;

        /// <inheritdoc />
        public Guid InitiateFileInteraction(Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfo, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId)
        {
            return this._fileTransferAssistant.InitiateFileInteraction(Guid.Empty, customId, interactionCategory, fileInfo, fileDetectionOption, (cId, iId) =>
            {
                this._pendingUploads[iId] = true;
                handleInteractionId?.Invoke(cId, iId);
            });
        }

        /// <inheritdoc />
        public IEnumerable<string> RequestFileUpload(Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable)
        {
            return this.CommunicationContext.Execute(service => service.ServiceRequestFileUpload(customId, uploadCategory, fileFingerprints, checkFiles, transferOnlyIfNoUnavailable),
                                                     "service.ServiceRequestFileUpload()", nameof(this.RequestFileUpload));
        }

        /// <inheritdoc />
        public void RegisterDownloadAcceptor(LantavoInteractionCategory interactionCategory, ILantavoDownloadAcceptor downloadAcceptor)
        {
            this._downloadAcceptors[interactionCategory] = downloadAcceptor;
        }

        #endregion

        #region ILantavoServiceCallbackFileTransfer

        /// <inheritdoc />
        public void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded)
        {
            if (!transferNeeded)
            {
                this._pendingUploads.TryRemove(interactionId, out _);
            }

            this._fileTransferAssistant.HandleProcessFileInteractionReply(interactionId, transferNeeded);
            LantavoNewToolsPortable.Raise(this.FileInteractionReplyProcessed, this, new LantavoFileInteractionReplyProcessedEventArgs(interactionId, customId, transferNeeded));
        }

        /// <inheritdoc />
        public void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
        {
            ILantavoDownloadAcceptor acceptor;
            var downloadPath = this._downloadAcceptors.TryGetValue(interactionCategory, out acceptor) ? acceptor.GetDownloadPath(interactionId, customId, interactionCategory, fileInfoBasic) : null;
            if (downloadPath == null || string.IsNullOrEmpty(downloadPath.Item1))
            {
                LantavoTracer.TraceWarning("No acceptor takes the download {0} of {1}.", interactionId, interactionCategory);
                this.CommunicationContext.Execute(service => service.ServiceProcessFileInteractionReply(interactionId, false), "service.ServiceProcessFileInteractionReply()");
                return;
            }

            this._fileTransferAssistant.HandleInitiateSaveFile(interactionId, customId, downloadPath.Item1, fileInfoBasic.Size,
                                                               succeeded => acceptor.InformDownloadFinished(interactionId, customId, interactionCategory, !succeeded, downloadPath.Item1));
            this.CommunicationContext.Execute(service => service.ServiceProcessFileInteractionReply(interactionId, true), "service.ServiceProcessFileInteractionReply()");
        }

        /// <inheritdoc />
        public void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId)
        {
            this._fileTransferAssistant.HandleBeginSaveFile(interactionId);
        }

        /// <inheritdoc />
        public void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId)
        {
            this._fileTransferAssistant.HandleEndSaveFile(interactionId);
        }

        /// <inheritdoc />
        public void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId)
        {
            this._fileTransferAssistant.HandleCancelSaveFile(interactionId);
        }

        /// <inheritdoc />
        public void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package)
        {
            this._fileTransferAssistant.HandleSaveFilePackage(interactionId, package);
        }

        /// <inheritdoc />
        public void ServiceCallbackNotifyPackageInstallationStatus(Guid packageId, LantavoPackageInstallationStatus status)
        {
            LantavoTracer.TraceInfo("Package {0}: {1}", packageId, status);
        }

        /// <inheritdoc />
        public void ServiceCallbackNotifyUpdatePackageStatus(Guid updateId, LantavoUpdatePackageStatus status)
        {
            LantavoTracer.TraceInfo("Update package {0}: {1}", updateId, status);
        }

        #endregion
    }
}
