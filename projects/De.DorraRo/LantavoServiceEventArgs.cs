/*
 * Defines the event argument types raised by the service and its workers: connection closing and
 * closed signals, per-upload transfer notices, and print-set, print-job and printer notices. Each
 * type takes its values only through its constructor and exposes them through private-set
 * properties, so handlers cannot change what the raiser passed. The file sender worker in this
 * program raises the finished, initiated, begun, progress and ended types around each queued
 * upload, keyed by UploadId and the optional CustomId. The types marked DataContract can also be
 * sent through a data contract serializer.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using De.DorraRo.Model;
using De.Lantavo.Printer;

namespace De.DorraRo
{
  #region LantavoConnectionClosing

  /// <summary>
  /// Represents a connection closing event.
  /// </summary>
  public class LantavoConnectionClosingEventArgs
      : EventArgs
  {
    /// <summary>
    /// Carries no data, so subscribers learn everything from the event the instance is raised with.
    /// </summary>
    public LantavoConnectionClosingEventArgs()
    {

    }
  }

  #endregion

  #region LantavoConnectionClosed Event Handling

  /// <summary>
  /// Represents a connection closed event.
  /// </summary>
  public class LantavoConnectionClosedEventArgs
      : EventArgs
  {
    public LantavoConnectionClosedEventArgs()
    {

    }
  }

  #endregion

  public class LantavoUploadFileOperationFinishedEventArgs
    : EventArgs
  {
    /// <summary>
    /// Stored as given with no null check, so handlers should allow for a null job file.
    /// </summary>
    public LantavoJobFile CurrentJobFile { get; private set; }

    public LantavoUploadFileOperationFinishedEventArgs(LantavoJobFile jobFile)
    {
      CurrentJobFile = jobFile;
    }
  }

  #region Interaction Related

  /// <summary>
  /// The file sender worker raises this once its queue yields no further card to start. That
  /// includes a StartUploading call on an empty or never-filled queue, which raises it at once.
  /// </summary>
  public class LantavoTransferFinishedEventArgs
    : EventArgs
  {
    public LantavoTransferFinishedEventArgs()
    { }
  }

  public class LantavoFileInteractionReplyProcessedEventArgs
    : EventArgs
  {
    public Guid UploadId { get; private set; }
    public Guid? CustomId { get; private set; }
    public Boolean TransferNeeded { get; private set; }

    public LantavoFileInteractionReplyProcessedEventArgs(Guid uploadId, Guid? customId, Boolean transferNeeded)
    {
      UploadId = uploadId;
      CustomId = customId;
      TransferNeeded = transferNeeded;
    }
  }

  public class LantavoFileTransferBegunEventArgs
    : EventArgs
  {
    public Guid UploadId { get; private set; }
    public Guid? CustomId { get; private set; }

    public LantavoFileTransferBegunEventArgs(Guid uploadId, Guid? customId)
    {
      UploadId = uploadId;
      CustomId = customId;
    }
  }

  public class LantavoFileTransferInitiatedEventArgs
    : EventArgs
  {
    public Guid UploadId { get; private set; }
    public Guid? CustomId { get; private set; }

    public LantavoFileTransferInitiatedEventArgs(Guid uploadId, Guid? customId)
    {
      UploadId = uploadId;
      CustomId = customId;
    }
  }

  public class LantavoFileTransferEndedEventArgs
    : EventArgs
  {
    public Guid UploadId { get; private set; }
    public Guid? CustomId { get; private set; }
    /// <summary>
    /// In the file sender worker, Canceled is true when the background operation processed a
    /// cancellation request. Exception holds what that operation threw, or null when it ended
    /// normally.
    /// </summary>
    public Boolean Canceled { get; private set; }
    public Exception Exception { get; private set; }

    public LantavoFileTransferEndedEventArgs(Guid uploadId, Guid? customId, Boolean canceled, Exception exception)
    {
      UploadId = uploadId;
      CustomId = customId;
      Canceled = canceled;
      Exception = exception;
    }
  }

  public class LantavoFileTransferProgressChangedEventArgs
    : ProgressChangedEventArgs
  {
    public Guid UploadId { get; private set; }
    public Guid? CustomId { get; private set; }

    /// <summary>
    /// The percentage goes unchanged to ProgressChangedEventArgs.ProgressPercentage, with a null
    /// user state. The file sender worker truncates fraction times 100, so a fraction of 0.999
    /// reports 99, and only the final report of 1.0 reports 100.
    /// </summary>
    public LantavoFileTransferProgressChangedEventArgs(Guid uploadId, Guid? customId, Int32 progressPercentage)
      : base(progressPercentage, null)
    {
      UploadId = uploadId;
      CustomId = customId;
    }
  }

  #endregion

  #region Service Specific

  /// <summary>
  /// DataContractSerializer writes only DataMember members and can fill their private setters when
  /// reading. A property added here without DataMember is dropped when the object is serialized.
  /// </summary>
  [DataContract]
  public class LantavoPrintSetReceivedEventArgs
    : EventArgs
  {
    [DataMember]
    public LantavoPrintSet PrintSet { get; private set; }

    public LantavoPrintSetReceivedEventArgs(LantavoPrintSet printSet)
    {
      PrintSet = printSet;
    }
  }

  [DataContract]
  public class LantavoPrintSetTestEventArgs : EventArgs
  {
    [DataMember]
    public Int64 PrinterId { get; private set; }



    public LantavoPrintSetTestEventArgs(Int64 printerId)
    {
      PrinterId = printerId;
    }
  }

  [DataContract]
  public class LantavoPrintJobInterruptedEventArgs : EventArgs
  {
    [DataMember]
    public Int64 PrintJobId { get; private set; }

    [DataMember]
    public LantavoCancelType CancelType { get; private set; }


    public LantavoPrintJobInterruptedEventArgs(Int64 printJobId, LantavoCancelType cancelType)
    {
      PrintJobId = printJobId;
      CancelType = cancelType;
    }
  }

  #endregion

  #region Printer and Host Printer related Events

  [DataContract]
  public class LantavoPrinterChangedEventArgs: EventArgs
  {
    [DataMember]
    public LantavoInstalledPrinter Printer { get; private set; }

    public LantavoPrinterChangedEventArgs(LantavoInstalledPrinter printer)
    {
      Printer = printer;
    }
  }

  [DataContract]
  public class LantavoPrinterDeletedEventArgs : EventArgs
  {
    [DataMember]
    public Int64 PrinterId { get; private set; }

    public LantavoPrinterDeletedEventArgs(Int64 printerId)
    {
      PrinterId = printerId;
    }
  }

  [DataContract]
  public class LantavoHostPrinterFunctionEventArgs : EventArgs
  {
    [DataMember]
    public Int64 PrinterId { get; private set; }
    [DataMember]
    public LantavoOpenApiExecuteFunction RequestedFunction { get; private set; }
    [DataMember]
    public Int32 Parameter { get; private set; }

    public LantavoHostPrinterFunctionEventArgs(Int64 printerId, LantavoOpenApiExecuteFunction requestedFunction, Int32 parameter)
    {
      PrinterId = printerId;
      RequestedFunction = requestedFunction;
      Parameter = parameter;
    }
  }

  [DataContract]
  public class LantavoHostPrinterResetCounterEventArgs : EventArgs
  {
    [DataMember]
    public Int64 PrinterId { get; private set; }
    [DataMember]
    public LantavoOpenApiCounters Counter { get; private set; }

    /// <summary>
    /// Both values are stored unchecked, and the counter is kept exactly as given. An enum can hold
    /// a number that is not one of its named members.
    /// </summary>
    public LantavoHostPrinterResetCounterEventArgs(Int64 printerId, LantavoOpenApiCounters counter)
    {
      PrinterId = printerId;
      Counter = counter;
    }
  }

  #endregion
}
