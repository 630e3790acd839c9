using System;
using System.Collections.Generic;
using System.Linq;
using De.DorraRo.FileSystem;

namespace De.DorraRo
{
  /// <summary>
  /// This class provides a possibility to upload files to a
  /// remote host per callback mechanism.
  /// </summary>
  public sealed class LantavoFileSenderWorker : ILantavoFileTransferEvents, IDisposable
  {
    #region Backing fields

    private readonly ILantavoFileSystemFactory _fileSystemFactory;
    private readonly ILantavoFileReceiverProxy _fileReceiverProxy;

    /// <summary>
    /// Upload chunk size in bytes. Always positive after construction, because a non-positive
    /// constructor argument is replaced by the fallback.
    /// </summary>
    private readonly int _packageSize;

    private readonly object _accessLock =
      new object();

    private readonly LantavoBackgroundWorkerVoid<LantavoFileSenderWorkerUploadCard> _backgroundWorker;

    /// <summary>
    /// Null means no uploads are queued. AppendFile creates the queue lazily, and finishing or
    /// removing all uploads resets it to null.
    /// </summary>
    private Queue<LantavoFileSenderWorkerUploadCard> _pendingUploadCards;

    /// <summary>
    /// The card being uploaded by the background worker. It is null between uploads. Only read or
    /// write it under _accessLock.
    /// </summary>
    private LantavoFileSenderWorkerUploadCard _currentUploadCard;

    private bool _isProcessingUploads;

    private bool _disposed;

    #endregion

    #region Constants

    /// <summary>
    /// Fallback chunk size: 4096 * 1024 - 64 = 4,194,240 bytes.
    /// </summary>
    private const int _packageSizeFallback =
      4096 * 1024 - 64; // 4 MB minus some bytes.

    private const string JOB_START_MARKER =
      "<?xml";

    private const string JOB_END_MARKER =
      "</PrintJob>";

    /// <summary>
    /// Maximum number of bytes read per step while probing for and skipping the XML job header.
    /// </summary>
    private const int MAX_READ_DATA =
      128;

    #endregion


    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoFileSenderWorker"/> class.
    /// </summary>
    /// <param name="fileSystemFactory">The file system factory.</param>
    /// <param name="fileReceiverProxy">The server file receiver proxy object.</param>
    /// <param name="packageSize">The data package size.</param>
    public LantavoFileSenderWorker(
      ILantavoFileSystemFactory fileSystemFactory,
      ILantavoFileReceiverProxy fileReceiverProxy,
      int packageSize)
    {
      if (fileSystemFactory == null)
        throw new ArgumentNullException("fileSystemFactory");
      if (fileReceiverProxy == null)
        throw new ArgumentNullException("fileReceiverProxy");

      _fileSystemFactory = fileSystemFactory;
      _fileReceiverProxy = fileReceiverProxy;

      _pendingUploadCards = null;
      _currentUploadCard = null;
      _isProcessingUploads = false;

      // Initialize background worker.
      _backgroundWorker = new LantavoBackgroundWorkerVoid<LantavoFileSenderWorkerUploadCard>(
        BackgroundWorkerDoWorkVoid,
        BackgroundWorkerHandleEffectVoid);

      _packageSize = packageSize;

      // A zero or negative size would allocate an empty buffer, so Read would return 0 and the
      // upload would end at once. Such sizes fall back to the default.
      if (_packageSize > 0)
        LantavoTracer.TraceInfo("Using given package size {0}.", _packageSize);
      else
      {
        LantavoTracer.TraceWarning("Package size {0} not positive. Using default package size {1}.", packageSize, _packageSizeFallback);
        _packageSize = _packageSizeFallback;
      }
    }

    #endregion

    #region Operation/Event handling

    /// <summary>
    /// Occurs when transfering all files has been finished.
    /// </summary>
    public event EventHandler<LantavoTransferFinishedEventArgs> TransferFinished;

    /// <summary>
    /// Occurs when the transfer of a file has been initiated.
    /// </summary>
    public event EventHandler<LantavoFileTransferInitiatedEventArgs> FileTransferInitiated;

    /// <summary>
    /// Occurs when the transfer of a file has been begun.
    /// </summary>
    public event EventHandler<LantavoFileTransferBegunEventArgs> FileTransferBegun;

    /// <summary>
    /// Occurs when the transfer of a file has been ended.
    /// </summary>
    public event EventHandler<LantavoFileTransferEndedEventArgs> FileTransferEnded;

    /// <summary>
    /// Occurs when the progress of the transfer of a file changed.
    /// </summary>
    public event EventHandler<LantavoFileTransferProgressChangedEventArgs> FileTransferProgressChanged;

    private void OnTransferFinished(LantavoTransferFinishedEventArgs e)
    {
      LantavoNewToolsPortable.Raise(TransferFinished, this, e);
    }

    private void OnFileTransferBegun(LantavoFileTransferBegunEventArgs e)
    {
      LantavoNewToolsPortable.Raise(FileTransferBegun, this, e);
    }

    private void OnFileTransferInitiated(LantavoFileTransferInitiatedEventArgs e)
    {
      LantavoNewToolsPortable.Raise(FileTransferInitiated, this, e);
    }

    private void OnFileTransferEnded(LantavoFileTransferEndedEventArgs e)
    {
      LantavoNewToolsPortable.Raise(FileTransferEnded, this, e);
    }

    private void OnFileTransferProgressChanged(LantavoFileTransferProgressChangedEventArgs e)
    {
      LantavoNewToolsPortable.Raise(FileTransferProgressChanged, this, e);
    }

    private void OnFileTransferProgressChanged(int progressPercentage, Guid uploadId, Guid? customId)
    {
      OnFileTransferProgressChanged(new LantavoFileTransferProgressChangedEventArgs(uploadId, customId, progressPercentage));
    }

    #endregion

    #region Public interface

    /// <summary>
    /// Determines whether processing uploads is active.
    /// </summary>
    /// <value><c>true</c> if this instance is processing uploads; otherwise, <c>false</c>.</value>
    public bool IsProcessingUploads
    {
      get
      {
        if (_disposed)
          throw new ObjectDisposedException(GetType().FullName);

        return _isProcessingUploads;
      }
    }


    /// <summary>
    /// Appends the file.
    /// </summary>
    /// <param name="receiverId">The interaction id.</param>
    /// <param name="uploadId">The upload id.</param>
    /// <param name="customId">The custom id.</param>
    /// <param name="fileInfoBasic">The file info basic.</param>
    public void AppendFile(Guid receiverId, Guid uploadId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic)
    {
      if (_disposed)
        throw new ObjectDisposedException(GetType().FullName);

      lock (_accessLock)
      {
        // The queue can be null here, either never created or dropped by StartUploadNextFile or
        // RemoveAllUploads.
        if (_pendingUploadCards == null)
          _pendingUploadCards =
            new Queue<LantavoFileSenderWorkerUploadCard>();

        var uploadCard =
          new LantavoFileSenderWorkerUploadCard(receiverId, uploadId, customId, fileInfoBasic);

        _pendingUploadCards.Enqueue(uploadCard);
      }
    }

    /// <summary>
    /// Starts the uploading process.
    /// </summary>
    public void StartUploading()
    {
      if (_disposed)
        throw new ObjectDisposedException(GetType().FullName);

      lock (_accessLock)
      {
        // Nothing to do if we are processing already.
        if (_isProcessingUploads)
          return;

        // Set the flag before starting so that a second StartUploading call returns early.
        // StartUploadNextFile also does nothing unless this flag is true.
        _isProcessingUploads = true;

        StartUploadNextFile();
      }
    }

    #region Cancel/Remove/Pause

    /// <summary>
    /// Cancels the current upload.
    /// </summary>
    public void CancelCurrentUpload()
    {
      if (_disposed)
        throw new ObjectDisposedException(GetType().FullName);

      // This only requests cancellation. The upload loop sees it at the next chunk boundary, and
      // then the effect handler moves on to the next card.
      _backgroundWorker.RequestCancellation();
    }

    /// <summary>
    /// Removes the upload with the given id. Optionally cancells the current upload.
    /// </summary>
    /// <param name="uploadId">The upload id.</param>
    /// <param name="cancelCurrentUpload">Indicates whether the current upload should also be canceled.</param>
    public void RemoveUpload(Guid uploadId, bool cancelCurrentUpload = true)
    {
      if (_disposed)
        throw new ObjectDisposedException(GetType().FullName);

      lock (_accessLock)
      {
        // If the current upload card has the given id and cancellation is desired,
        // request immediate cancellation.
        if (cancelCurrentUpload &&
          _currentUploadCard != null &&
          _currentUploadCard.UploadId == uploadId)
          CancelCurrentUpload();

        // Rebuild the queue without the matching cards instead of removing in place, because Queue
        // has no remove-by-key. Every card with this id is dropped, including duplicates.
        var originalPendingUploadCards = _pendingUploadCards;

        if (originalPendingUploadCards == null)
          return;

        _pendingUploadCards = new Queue<LantavoFileSenderWorkerUploadCard>();

        foreach (var originallyPendingUploadCard in originalPendingUploadCards)
          if (originallyPendingUploadCard.UploadId != uploadId)
            _pendingUploadCards.Enqueue(originallyPendingUploadCard);
      }
    }

    /// <summary>
    /// Removes all uploads. Optionally cancells the current upload.
    /// </summary>
    /// <param name="cancelCurrentUpload">Indicates whether the current upload should also be canceled.</param>
    public void RemoveAllUploads(bool cancelCurrentUpload = true)
    {
      if (_disposed)
        throw new ObjectDisposedException(GetType().FullName);

      StopAllUploads(true, cancelCurrentUpload);
    }

    /// <summary>
    /// Pauses all uploads. Optionally cancells the current upload.
    /// </summary>
    /// <param name="cancelCurrentUpload">Indicates whether the current upload should also be canceled.</param>
    public void PauseAllUploads(bool cancelCurrentUpload = true)
    {
      if (_disposed)
        throw new ObjectDisposedException(GetType().FullName);

      StopAllUploads(false, cancelCurrentUpload);
    }

    /// <summary>
    /// Stops all uploads. Optionally cancells the current upload.
    /// </summary>
    /// <param name="cancelPendingUploads">Indicates whether pending uploads should also be canceled (otherwise they are just paused).</param>
    /// <param name="cancelCurrentUpload">Indicates whether the current upload should also be canceled.</param>
    private void StopAllUploads(bool cancelPendingUploads, bool cancelCurrentUpload)
    {
      lock (_accessLock)
      {
        // Stop further processing.
        _isProcessingUploads = false;

        // If cancellation of the current upload is desired,
        // request immediate cancellation.
        if (cancelCurrentUpload)
        {
          // Capture the card before cancelling, because the effect handler clears
          // _currentUploadCard once the cancelled upload ends.
          var currentUploadCard =
            _currentUploadCard;

          CancelCurrentUpload();

          // If also pending uploads are not be be canceled,
          // put the card back into the queue list.
          if (!cancelPendingUploads &&
            currentUploadCard != null)
          {
            // If the queue was already reset to null, this foreach would throw a
            // NullReferenceException.
            var originalPendingUploadCards =
              _pendingUploadCards;

            // Put the current upload card to the head of the queue.
            _pendingUploadCards = new Queue<LantavoFileSenderWorkerUploadCard>();
            // On pause the cancelled card goes to the front of the queue, so resuming restarts
            // that file from the beginning, ahead of the others.
            _pendingUploadCards.Enqueue(currentUploadCard);

            // Copy pending cards back to queue.
            foreach (var originalPendingUploadCard in originalPendingUploadCards)
              _pendingUploadCards.Enqueue(originalPendingUploadCard);
          }

        }

        // Remove drops the queue entirely. Pause keeps it, so a later StartUploading resumes from
        // it.
        if (cancelPendingUploads)
          _pendingUploadCards = null;
      }
    }

    #endregion

    #endregion

    #region Background worker business

    /// <summary>
    /// Starts the next queued upload, or ends the whole transfer. TransferFinished is raised once,
    /// when processing is active and nothing is left to start. Callers already hold the lock, and
    /// re-entering it is allowed because Monitor locks are reentrant.
    /// </summary>
    private void StartUploadNextFile()
    {
      lock (_accessLock)
      {
        if (_isProcessingUploads)
        {
          var uploadStarted =
            false;

          if (_pendingUploadCards != null)
          {
            var pendingUploadCardsHaveValues =
              true;

            try
            {
              pendingUploadCardsHaveValues =
                _pendingUploadCards.Any();
            }
            catch (InvalidOperationException)
            {
              // Do nothing.
            }

            if (pendingUploadCardsHaveValues)
            {
              // Only one card is dequeued per call. The next one starts from the background
              // worker's effect handler after this upload ends.
              _currentUploadCard = _pendingUploadCards.Dequeue();
              _backgroundWorker.StartOperation(_currentUploadCard);

              uploadStarted = true;
            }
          }

          // If no upload could be started, reset the queue,
          // stop processing and set the flag.
          if (uploadStarted == false)
          {
            _currentUploadCard = null;
            _pendingUploadCards = null;
            _isProcessingUploads = false;

            // The event is raised while _accessLock is held, so handlers run under the lock.
            OnTransferFinished(new LantavoTransferFinishedEventArgs());
          }
        }
      }
    }

    /// <summary>
    /// Uploads one file as Begin, a series of packages, then End, or Cancel if it is cancelled or a
    /// read or send fails. A failure is rethrown to the background worker.
    /// </summary>
    private void UploadFile(LantavoFileSenderWorkerUploadCard uploadCard, Func<bool> isCanceled, Action<double> reportFraction)
    {
      var fileInfo =
        _fileSystemFactory.CreateFileInfo(uploadCard.FileInfoBasic.FullPath);

      if (!fileInfo.Exists)
        throw new System.IO.FileNotFoundException(LantavoNewToolsPortable.ExceptionFormat("The file does not exist or is a directory."), fileInfo.FullPath);

      reportFraction(0);

      var uploadCanceled =
        false;

      // An empty file skips the read loop and goes straight from Begin to End, which also avoids
      // dividing by a zero size.
      var uploadFinished =
        fileInfo.Size == 0;

      _fileReceiverProxy.CallBeginSaveFile(uploadCard.ReceiverId, uploadCard.UploadId, uploadCard.CustomId);

      if (!uploadFinished && !uploadCanceled)
      {
        var lastEndPosition =
          0L;
        try
        {
          // First pass: if the first 128 bytes contain "<?xml", read lines until one contains
          // "</PrintJob>" or the data ends. The stream position after that becomes the upload
          // start offset.
          var buffer =
            new LantavoBuffer("utf-8");

          using (var fileStream =
            fileInfo.Open(LantavoFileMode.OpenOrCreate, LantavoFileAccess.Read, LantavoFileShare.Read))
          {
            LantavoNewToolsPortable.ReadNextPart(fileStream, buffer, MAX_READ_DATA);
            var line =
              buffer.BufferAsEncodedString;

            if (line.Contains(JOB_START_MARKER))
            {
              line =
                LantavoNewToolsPortable.ReadEncodedLine(fileStream, buffer, MAX_READ_DATA);

              while (!line.Contains(JOB_END_MARKER) && buffer.DataAvailable)
                line =
                  LantavoNewToolsPortable.ReadEncodedLine(fileStream, buffer, MAX_READ_DATA);

              // The position reflects what the buffered reader consumed, which can run past the
              // end-marker line.
              lastEndPosition =
                fileStream.Position;
            }
          }
        }
        catch (Exception ex)
        {
          LantavoTracer.TraceException(ex);
          // If the header scan fails, the whole file is sent from offset 0 rather than failing the
          // upload.
          lastEndPosition =
            0L;
        }

        try
        {
          LantavoTracer.TraceInfo("Uploading file '{1}'. [ID '{0}']", uploadCard.UploadId, fileInfo.FullPath);

          using (var inputStream = fileInfo.Open(LantavoFileMode.OpenOrCreate, LantavoFileAccess.Read, LantavoFileShare.Read))
          {
            var data =
              new byte[_packageSize];

            byte[] arrayContainingData;
            int bytesRead;
            var totalBytesRead =
              0L;

            reportFraction((double)totalBytesRead / fileInfo.Size);

            // Skip the job header, so progress counts only the bytes sent after it and may not
            // reach 100% before the final report.
            inputStream.Position = lastEndPosition;

            while (!uploadFinished && !uploadCanceled)
            {
              // Cancellation is checked once per chunk, so a cancel takes effect after at most one
              // package send.
              uploadCanceled = isCanceled();

              if (uploadCanceled) continue;

              try
              {
                bytesRead =
                  inputStream.Read(data, 0, data.Length);
              }
              catch (System.IO.IOException)
              {
                // HACK: Some other application might be writing to the upload file, therefore it is read-only
                // occasionally and causes read errors. Retry...
                bytesRead = inputStream.Read(data, 0, data.Length);
              }

              uploadFinished =
                bytesRead == 0;

              if (uploadFinished) continue;

              // Only send actual data.
              if (bytesRead < data.Length)
              {
                // A short read is copied so that the receiver gets exactly bytesRead bytes. A full
                // buffer is sent without copying and is then reused by the next Read.
                arrayContainingData =
                  new byte[bytesRead];

                Array.Copy(data, arrayContainingData, arrayContainingData.Length);
              }
              else
                arrayContainingData =
                  data;

              _fileReceiverProxy.CallSaveFilePackage(uploadCard.ReceiverId, uploadCard.UploadId, uploadCard.CustomId, arrayContainingData);

              totalBytesRead += bytesRead;

              reportFraction((double)totalBytesRead / fileInfo.Size);
            }
          }
        }
        catch (Exception ex)
        {
          LantavoTracer.TraceExceptionMessageAndType(ex);
          LantavoTracer.TraceWarning("Upload canceled for file '{1}' because of exception. [ID '{0}']", uploadCard.UploadId, fileInfo.FullPath);
          // Tell the server to discard the partial file before the exception goes to the
          // background worker. The worker reports it through FileTransferEnded.
          _fileReceiverProxy.CallCancelSaveFile(uploadCard.ReceiverId, uploadCard.UploadId, uploadCard.CustomId);
          throw;
        }
      }

      if (uploadFinished)
        LantavoTracer.TraceInfo("Upload completed for file '{1}'. [ID '{0}']", uploadCard.UploadId, fileInfo.FullPath);

      if (uploadCanceled)
        LantavoTracer.TraceInfo("Upload canceled for file '{1}'. [ID '{0}']", uploadCard.UploadId, fileInfo.FullPath);

      if (uploadCanceled)
      {
        // A cancelled upload never sends End and never reports 100%.
        _fileReceiverProxy.CallCancelSaveFile(uploadCard.ReceiverId, uploadCard.UploadId, uploadCard.CustomId);
        return;
      }

      reportFraction(1.0);

      // Notify the receiver of successful upload process.
      _fileReceiverProxy.CallEndSaveFile(uploadCard.ReceiverId, uploadCard.UploadId, uploadCard.CustomId);
    }

    #region Background worker event handling

    private void BackgroundWorkerDoWorkVoid(LantavoBackgroundWorkerParameterVoid<LantavoFileSenderWorkerUploadCard> parameter)
    {
      if (parameter == null)
      {
        LantavoTracer.TraceThisCannotHappen("The BackgroundWorkerParameter was null.");
        return;
      }

      var uploadCard =
        parameter.Argument;

      if (uploadCard != null)
      {
        OnFileTransferInitiated(new LantavoFileTransferInitiatedEventArgs(uploadCard.UploadId, uploadCard.CustomId));
        // The order Initiated, progress 0, Begun is what subscribers receive before any data is
        // read.
        OnFileTransferProgressChanged(0, uploadCard.UploadId, uploadCard.CustomId);
        OnFileTransferBegun(new LantavoFileTransferBegunEventArgs(uploadCard.UploadId, uploadCard.CustomId));

        UploadFile(
          uploadCard: uploadCard,
          // Determines whether cancellation was requested.
          isCanceled: () =>
          {
            // Acknowledge the request as soon as it is seen, so the effect reports
            // IsCancellationProcessed and FileTransferEnded reports the upload as canceled.
            var cancellationRequested =
              parameter.IsCancellationRequested();

            if (cancellationRequested)
              parameter.CancellationProcessed();

            return cancellationRequested;
          },
          // We have received the current state of progress.
          reportFraction: (fraction) =>
          {
            // The value is truncated, not rounded. For example, 0.999 becomes 99, so only the
            // explicit final report gives 100.
            var fractionInPercentage =
              ((int)(fraction * 100));

            OnFileTransferProgressChanged(fractionInPercentage, uploadCard.UploadId, uploadCard.CustomId);
          });
      }
      else
        LantavoTracer.TraceError("The upload card was null. DoWork skipped.");
    }

    private void BackgroundWorkerHandleEffectVoid(LantavoBackgroundWorkerEffectVoid<LantavoFileSenderWorkerUploadCard> effect)
    {
      if (effect == null)
      {
        LantavoTracer.TraceThisCannotHappen("The BackgroundWorkerEffect was null.");
        return;
      }

      var uploadCard =
        effect.Argument;

      if (effect.Exception != null)
        LantavoTracer.TraceException(effect.Exception, "Thrown by the background operation.");

      if (effect.IsCancellationProcessed)
        LantavoTracer.TraceDebug("The background worker was canceled.");

      if (uploadCard != null)
        OnFileTransferEnded(new LantavoFileTransferEndedEventArgs(uploadCard.UploadId, uploadCard.CustomId, effect.IsCancellationProcessed, effect.Exception));
      else
        LantavoTracer.TraceError("The upload card was null. HandleEffect skipped.");

      // Runs after every upload, whether it succeeded, was cancelled or failed, so a failed file
      // does not stop the rest of the queue.
      lock (_accessLock)
      {
        // Remove current upload card and set back to null.
        _currentUploadCard = null;

        // Start to upload next file.
        StartUploadNextFile();
      }
    }

    /// <summary>
    /// Immutable record of one queued upload. UploadId is the key used by RemoveUpload.
    /// </summary>
    private sealed class LantavoFileSenderWorkerUploadCard
    {
      public Guid ReceiverId { get; private set; }
      public Guid UploadId { get; private set; }
      public Guid? CustomId { get; private set; }
      public ILantavoFileInfoBasic FileInfoBasic { get; private set; }

      public LantavoFileSenderWorkerUploadCard(Guid receiverId, Guid uploadId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic)
      {
        ReceiverId = receiverId;
        UploadId = uploadId;
        CustomId = customId;
        FileInfoBasic = fileInfoBasic;
      }
    }

    #endregion


    #endregion

    #region Implementation of IDisposable

    /// <summary>
    /// Only sets the flag. An upload already running is not cancelled, and only the public members
    /// check _disposed.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        _disposed = true;
      }
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion
  }
}
