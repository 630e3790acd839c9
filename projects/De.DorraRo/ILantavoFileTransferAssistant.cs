using System;
using De.DorraRo.FileSystem;

namespace De.DorraRo
{
  /// <summary>
  /// Defines the method and events used by the <see cref="LantavoFileTransferAssistant"/>.
  /// </summary>
  public interface ILantavoFileTransferAssistant : IDisposable
  {
    /// <summary>
    /// Gets the event class that is used to notify on state change of a concrete uploading file transfer process by the <see cref="ILantavoFileSender"/>.
    /// </summary>
    ILantavoFileTransferEvents FileUploadSenderEvents { get; }

    /// <summary>
    /// Gets the event class that is used to notify on state change of a concrete downloading file transfer process by the <see cref="ILantavoFileReceiver"/>.
    /// </summary>
    ILantavoFileTransferEvents FileDownloadReceiverEvents { get; }

    /// <summary>
    /// Initiates a file transfer.
    /// Creates a new interaction id and saves the provided information.
    /// <see cref="HandleInitiateSaveFile"/> needs to be called to continue the file transfer on the receiver side
    /// </summary>
    Guid InitiateFileInteraction(Guid receiverId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption
                                 , Action<Guid?, Guid> handleInteractionId);

    /// <param name="interactionId">The interaction Id.</param>
    /// <param name="transferNeeded">true: Need to transfer the file: <see cref="HandleInitiateSaveFile"/> needs to be called to continue the file transfer on the receiver side;
    /// false: Don't transfer the file. The file transfer is treated as successfully finished.</param>
    bool HandleProcessFileInteractionReply(Guid interactionId, bool transferNeeded);

    /// <summary>
    /// Handles the file interaction event received.
    /// Ensures that the file does not exist at the destination to be created already.
    /// The user is asked what to do in case it exists.
    /// </summary>
    /// <param name="interactionId">The interaction Id.</param>
    /// <param name="customId">The contextual Id.</param>
    /// <param name="targetFilePath">The target file path.</param>
    /// <param name="sourceFileSize">The source file size.</param>
    /// <param name="callbackFinishSaveFile">the callback action to call when file saving process has finished.</param>
    void HandleInitiateSaveFile(Guid interactionId, Guid? customId, string targetFilePath, long sourceFileSize, Action<bool> callbackFinishSaveFile);

    /// <summary>
    /// Actually begins the save file operation.
    /// </summary>
    /// <param name="interactionId"></param>
    void HandleBeginSaveFile(Guid interactionId);

    /// <summary>
    /// Called when the file transfer operation of a file ended.  
    /// </summary>
    /// <param name="interactionId"></param>
    void HandleEndSaveFile(Guid interactionId);

    /// <summary>
    /// Cancels the save operation of a file and removes all references to it.  
    /// </summary>
    void HandleCancelSaveFile(Guid interactionId);

    /// <summary>
    /// Saves a file package.
    /// </summary>
    void HandleSaveFilePackage(Guid interactionId, byte[] package);

  }
}
