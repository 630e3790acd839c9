using System;
using System.Collections.Concurrent;
using System.IO;
using De.DorraRo.FileSystem;

namespace De.DorraRo
{
  /// <summary>
  /// Both ends of the file transfer. As sender it announces a file to its receiver (an interaction) and uploads it in
  /// packages when the receiver replies that it needs it. As receiver it writes the packages of an announced file to
  /// a part file that becomes the target file when the transfer ends.
  /// </summary>
  public sealed class LantavoFileTransferAssistant : ILantavoFileTransferAssistant
  {
    #region Backing fields

    private readonly ILantavoFileReceiverProxy _fileReceiverProxy;
    private readonly LantavoFileSenderWorker _fileSenderWorker;
    private readonly LantavoFileReceiverEvents _fileReceiverEvents = new LantavoFileReceiverEvents();
    private readonly ConcurrentDictionary<Guid, LantavoSendCard> _sendCards = new ConcurrentDictionary<Guid, LantavoSendCard>();
    private readonly ConcurrentDictionary<Guid, LantavoSaveCard> _saveCards = new ConcurrentDictionary<Guid, LantavoSaveCard>();
    private bool _disposed;

    #endregion

    #region Constructors

    public LantavoFileTransferAssistant(ILantavoFileReceiverProxy fileReceiverProxy, ILantavoFileSystemFactory fileSystemFactory, int packageSize)
    {
      if (fileReceiverProxy == null)
        throw new ArgumentNullException("fileReceiverProxy");

      _fileReceiverProxy = fileReceiverProxy;
      _fileSenderWorker = new LantavoFileSenderWorker(fileSystemFactory, fileReceiverProxy, packageSize);
    }

    #endregion

    #region Events

    public ILantavoFileTransferEvents FileUploadSenderEvents
    {
      get { return _fileSenderWorker; }
    }

    public ILantavoFileTransferEvents FileDownloadReceiverEvents
    {
      get { return _fileReceiverEvents; }
    }

    #endregion

    #region Sender

    public Guid InitiateFileInteraction(Guid receiverId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption
                                        , Action<Guid?, Guid> handleInteractionId)
    {
      if (_disposed)
        throw new ObjectDisposedException(GetType().FullName);
      if (fileInfoBasic == null)
        throw new ArgumentNullException("fileInfoBasic");

      var interactionId = Guid.NewGuid();
      _sendCards[interactionId] = new LantavoSendCard(receiverId, customId, fileInfoBasic);
      handleInteractionId?.Invoke(customId, interactionId);
      _fileReceiverProxy.CallInitiateFileInteraction(receiverId, interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption);
      return interactionId;
    }

    public bool HandleProcessFileInteractionReply(Guid interactionId, bool transferNeeded)
    {
      if (_disposed)
        throw new ObjectDisposedException(GetType().FullName);

      LantavoSendCard sendCard;
      if (!_sendCards.TryRemove(interactionId, out sendCard))
        return false;

      if (transferNeeded)
      {
        _fileSenderWorker.AppendFile(sendCard.ReceiverId, interactionId, sendCard.CustomId, sendCard.FileInfoBasic);
        _fileSenderWorker.StartUploading();
      }

      return true;
    }

    #endregion

    #region Receiver

    public void HandleInitiateSaveFile(Guid interactionId, Guid? customId, string targetFilePath, long sourceFileSize, Action<bool> callbackFinishSaveFile)
    {
      if (_disposed)
        throw new ObjectDisposedException(GetType().FullName);
      if (string.IsNullOrEmpty(targetFilePath))
        throw new ArgumentNullException("targetFilePath");

      // A file already at the target is replaced when the transfer ends.
      _saveCards[interactionId] = new LantavoSaveCard(customId, targetFilePath, sourceFileSize, callbackFinishSaveFile);
      _fileReceiverEvents.OnFileTransferInitiated(new LantavoFileTransferInitiatedEventArgs(interactionId, customId));
    }

    public void HandleBeginSaveFile(Guid interactionId)
    {
      LantavoSaveCard saveCard;
      if (!_saveCards.TryGetValue(interactionId, out saveCard))
      {
        LantavoTracer.TraceWarning("No file to save for interaction {0}.", interactionId);
        return;
      }

      lock (saveCard)
      {
        var directory = Path.GetDirectoryName(saveCard.TargetFilePath);
        if (!string.IsNullOrEmpty(directory))
          Directory.CreateDirectory(directory);
        saveCard.Stream = new FileStream(saveCard.PartFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
      }

      _fileReceiverEvents.OnFileTransferBegun(new LantavoFileTransferBegunEventArgs(interactionId, saveCard.CustomId));
    }

    public void HandleSaveFilePackage(Guid interactionId, byte[] package)
    {
      LantavoSaveCard saveCard;
      if (!_saveCards.TryGetValue(interactionId, out saveCard) || package == null)
        return;

      int progressPercentage;
      lock (saveCard)
      {
        if (saveCard.Stream == null)
          return;

        saveCard.Stream.Write(package, 0, package.Length);
        progressPercentage = saveCard.SourceFileSize > 0 ? (int)Math.Min(100L, saveCard.Stream.Length * 100L / saveCard.SourceFileSize) : 0;
      }

      _fileReceiverEvents.OnFileTransferProgressChanged(new LantavoFileTransferProgressChangedEventArgs(interactionId, saveCard.CustomId, progressPercentage));
    }

    public void HandleEndSaveFile(Guid interactionId)
    {
      LantavoSaveCard saveCard;
      if (!_saveCards.TryRemove(interactionId, out saveCard))
        return;

      Exception exception = null;
      lock (saveCard)
      {
        try
        {
          saveCard.CloseStream();
          if (File.Exists(saveCard.TargetFilePath))
            File.Delete(saveCard.TargetFilePath);
          File.Move(saveCard.PartFilePath, saveCard.TargetFilePath);
        }
        catch (Exception e)
        {
          LantavoTracer.TraceException(e);
          exception = e;
        }
      }

      FinishSaveFile(interactionId, saveCard, false, exception);
    }

    public void HandleCancelSaveFile(Guid interactionId)
    {
      LantavoSaveCard saveCard;
      if (!_saveCards.TryRemove(interactionId, out saveCard))
        return;

      lock (saveCard)
      {
        saveCard.CloseStream();
        try
        {
          File.Delete(saveCard.PartFilePath);
        }
        catch (IOException e)
        {
          LantavoTracer.TraceException(e);
        }
      }

      FinishSaveFile(interactionId, saveCard, true, null);
    }

    private void FinishSaveFile(Guid interactionId, LantavoSaveCard saveCard, bool canceled, Exception exception)
    {
      _fileReceiverEvents.OnFileTransferEnded(new LantavoFileTransferEndedEventArgs(interactionId, saveCard.CustomId, canceled, exception));
      saveCard.CallbackFinishSaveFile?.Invoke(!canceled && exception == null);
      if (_saveCards.IsEmpty)
        _fileReceiverEvents.OnTransferFinished(new LantavoTransferFinishedEventArgs());
    }

    #endregion

    #region Dispose

    public void Dispose()
    {
      if (_disposed)
        return;

      _disposed = true;
      foreach (var interactionId in _saveCards.Keys)
        HandleCancelSaveFile(interactionId);
      _fileSenderWorker.Dispose();
    }

    #endregion

    #region Cards and receiver events

    private sealed class LantavoSendCard
    {
      public LantavoSendCard(Guid receiverId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic)
      {
        ReceiverId = receiverId;
        CustomId = customId;
        FileInfoBasic = fileInfoBasic;
      }

      public Guid ReceiverId { get; }

      public Guid? CustomId { get; }

      public ILantavoFileInfoBasic FileInfoBasic { get; }
    }

    private sealed class LantavoSaveCard
    {
      public LantavoSaveCard(Guid? customId, string targetFilePath, long sourceFileSize, Action<bool> callbackFinishSaveFile)
      {
        CustomId = customId;
        TargetFilePath = targetFilePath;
        PartFilePath = targetFilePath + ".part";
        SourceFileSize = sourceFileSize;
        CallbackFinishSaveFile = callbackFinishSaveFile;
      }

      public Guid? CustomId { get; }

      public string TargetFilePath { get; }

      public string PartFilePath { get; }

      public long SourceFileSize { get; }

      public Action<bool> CallbackFinishSaveFile { get; }

      public FileStream Stream { get; set; }

      public void CloseStream()
      {
        Stream?.Dispose();
        Stream = null;
      }
    }

    private sealed class LantavoFileReceiverEvents : ILantavoFileTransferEvents
    {
      public event EventHandler<LantavoTransferFinishedEventArgs> TransferFinished;

      public event EventHandler<LantavoFileTransferInitiatedEventArgs> FileTransferInitiated;

      public event EventHandler<LantavoFileTransferBegunEventArgs> FileTransferBegun;

      public event EventHandler<LantavoFileTransferEndedEventArgs> FileTransferEnded;

      public event EventHandler<LantavoFileTransferProgressChangedEventArgs> FileTransferProgressChanged;

      public void OnTransferFinished(LantavoTransferFinishedEventArgs e) { LantavoNewToolsPortable.Raise(TransferFinished, this, e); }

      public void OnFileTransferInitiated(LantavoFileTransferInitiatedEventArgs e) { LantavoNewToolsPortable.Raise(FileTransferInitiated, this, e); }

      public void OnFileTransferBegun(LantavoFileTransferBegunEventArgs e) { LantavoNewToolsPortable.Raise(FileTransferBegun, this, e); }

      public void OnFileTransferEnded(LantavoFileTransferEndedEventArgs e) { LantavoNewToolsPortable.Raise(FileTransferEnded, this, e); }

      public void OnFileTransferProgressChanged(LantavoFileTransferProgressChangedEventArgs e) { LantavoNewToolsPortable.Raise(FileTransferProgressChanged, this, e); }
    }

    #endregion
  }
}
