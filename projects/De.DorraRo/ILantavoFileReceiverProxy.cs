using System;
using De.DorraRo.FileSystem;

namespace De.DorraRo
{
  /// <summary>
  /// Defines methods that are used to invoke the <see cref="ILantavoFileReceiver"/> callbacks.
  /// </summary>
  public interface ILantavoFileReceiverProxy
  {
    /// <summary>
    /// Initiates a file interaction.
    /// Calls <see cref="ILantavoFileReceiver.InitiateFileInteraction"/> via the callback mechanism.
    /// </summary>
    void CallInitiateFileInteraction(Guid receiverId, Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption);

    /// <summary>
    /// Begins to save a file.
    /// Calls <see cref="ILantavoFileReceiver.BeginSaveFile"/> via the callback mechanism.
    /// </summary>
    void CallBeginSaveFile(Guid receiverId, Guid interactionId, Guid? customId);

    /// <summary>
    /// Ends to save a file.
    /// Calls <see cref="ILantavoFileReceiver.EndSaveFile"/> via the callback mechanism.
    /// </summary>
    void CallEndSaveFile(Guid receiverId, Guid interactionId, Guid? customId);

    /// <summary>
    /// Cancels to save a file.
    /// Calls <see cref="ILantavoFileReceiver.HandleCancelSaveFile"/> via the callback mechanism.
    /// </summary>
    void CallCancelSaveFile(Guid receiverId, Guid interactionId, Guid? customId);

    /// <summary>
    /// Transfers a newly saved file to the <see cref="ILantavoFileReceiver"/>.
    /// Calls <see cref="ILantavoFileReceiver.SaveFilePackage"/> via the callback mechanism.
    /// </summary>
    void CallSaveFilePackage(Guid receiverId, Guid interactionId, Guid? customId, byte[] package);
  }
}
