using System;

namespace De.DorraRo
{
  /// <summary>
  /// FileTransfer events of the LantavoFileTransferAssistant class.
  /// </summary>
  public interface ILantavoFileTransferEvents
  {
    /// <summary>
    /// Is raised when a file transfer has finished.
    /// </summary>
    event EventHandler<LantavoTransferFinishedEventArgs> TransferFinished;

    /// <summary>
    /// Is raised upon InitiateFileInteraction to check whether the file exists at destination.
    /// </summary>
    event EventHandler<LantavoFileTransferInitiatedEventArgs> FileTransferInitiated;

    /// <summary>
    /// Is raised when a to begin save the file.
    /// </summary>
    event EventHandler<LantavoFileTransferBegunEventArgs> FileTransferBegun;

    /// <summary>
    /// Is raised when the transfer process ended..
    /// </summary>
    event EventHandler<LantavoFileTransferEndedEventArgs> FileTransferEnded;

    /// <summary>
    /// Is raised when the transfer progress is changed.
    /// </summary>
    event EventHandler<LantavoFileTransferProgressChangedEventArgs> FileTransferProgressChanged;
  }
}
