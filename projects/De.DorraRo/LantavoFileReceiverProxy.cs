using System;
using De.DorraRo.FileSystem;

namespace De.DorraRo
{
  /// <summary>
  /// Reaches the receiver of a file transfer through the given calls (e.g. the callbacks of a client).
  /// </summary>
  public sealed class LantavoFileReceiverProxy : ILantavoFileReceiverProxy
  {
    private readonly Action<Guid, Guid, Guid?, LantavoInteractionCategory, ILantavoFileInfoBasic, LantavoFileDetectionOption> _callInitiateFileInteraction;
    private readonly Action<Guid, Guid, Guid?> _callBeginSaveFile;
    private readonly Action<Guid, Guid, Guid?> _callEndSaveFile;
    private readonly Action<Guid, Guid, Guid?> _callCancelSaveFile;
    private readonly Action<Guid, Guid, Guid?, byte[]> _callSaveFilePackage;

    public LantavoFileReceiverProxy(
      Action<Guid, Guid, Guid?, LantavoInteractionCategory, ILantavoFileInfoBasic, LantavoFileDetectionOption> callInitiateFileInteraction,
      Action<Guid, Guid, Guid?> callBeginSaveFile,
      Action<Guid, Guid, Guid?> callEndSaveFile,
      Action<Guid, Guid, Guid?> callCancelSaveFile,
      Action<Guid, Guid, Guid?, byte[]> callSaveFilePackage)
    {
      if (callInitiateFileInteraction == null) throw new ArgumentNullException("callInitiateFileInteraction");
      if (callBeginSaveFile == null) throw new ArgumentNullException("callBeginSaveFile");
      if (callEndSaveFile == null) throw new ArgumentNullException("callEndSaveFile");
      if (callCancelSaveFile == null) throw new ArgumentNullException("callCancelSaveFile");
      if (callSaveFilePackage == null) throw new ArgumentNullException("callSaveFilePackage");

      _callInitiateFileInteraction = callInitiateFileInteraction;
      _callBeginSaveFile = callBeginSaveFile;
      _callEndSaveFile = callEndSaveFile;
      _callCancelSaveFile = callCancelSaveFile;
      _callSaveFilePackage = callSaveFilePackage;
    }

    public void CallInitiateFileInteraction(Guid receiverId, Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
    {
      _callInitiateFileInteraction(receiverId, interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption);
    }

    public void CallBeginSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
    {
      _callBeginSaveFile(receiverId, interactionId, customId);
    }

    public void CallEndSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
    {
      _callEndSaveFile(receiverId, interactionId, customId);
    }

    public void CallCancelSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
    {
      _callCancelSaveFile(receiverId, interactionId, customId);
    }

    public void CallSaveFilePackage(Guid receiverId, Guid interactionId, Guid? customId, byte[] package)
    {
      _callSaveFilePackage(receiverId, interactionId, customId, package);
    }
  }
}
