namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Processing states of job objects (and scan states of job files). A job's status is the union of its objects' states. Names that mean the same state share one value: a submitted object waiting to be printed is Waiting (also named WaitPrint); taken from the queue for a printer, it is Open (also named Queued) until its print set is made; printed, it is Finished (also named Done, Successful).
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoProcessingStatuses : long
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Open = 1L << 0,
        [EnumMember]
        Waiting = 1L << 1,
        [EnumMember]
        Pending = 1L << 2,
        [EnumMember]
        Holding = 1L << 3,
        [EnumMember]
        Paused = 1L << 4,
        [EnumMember]
        Processing = 1L << 5,
        [EnumMember]
        Prepare = 1L << 6,
        [EnumMember]
        PrintSetSent = 1L << 7,
        [EnumMember]
        Sending = 1L << 8,
        [EnumMember]
        Printing = 1L << 9,
        [EnumMember]
        PreProcessing = 1L << 10,
        [EnumMember]
        PreProcessingFinished = 1L << 11,
        [EnumMember]
        ConvertedToPrintData = 1L << 12,
        [EnumMember]
        SkipAccounting = 1L << 13,
        [EnumMember]
        Printed = 1L << 14,
        [EnumMember]
        Scanned = 1L << 15,
        [EnumMember]
        ScanDone = 1L << 16,
        [EnumMember]
        ScanningFinished = 1L << 17,
        [EnumMember]
        FileScanned = 1L << 18,
        [EnumMember]
        NotScanned = 1L << 19,
        [EnumMember]
        Filtered = 1L << 20,
        [EnumMember]
        Archived = 1L << 21,
        [EnumMember]
        Exported = 1L << 22,
        [EnumMember]
        Completed = 1L << 23,
        Done = Finished,
        [EnumMember]
        PartiallyDone = 1L << 25,
        [EnumMember]
        Finished = 1L << 26,
        [EnumMember]
        Closed = 1L << 27,
        [EnumMember]
        Canceled = 1L << 28,
        [EnumMember]
        Error = 1L << 29,
        [EnumMember]
        Failed = 1L << 30,
        [EnumMember]
        RetainedFailed = 1L << 31,
        [EnumMember]
        Aborted = 1L << 32,
        [EnumMember]
        AbortRequested = 1L << 33,
        Successful = Finished,
        [EnumMember]
        Stopped = 1L << 35,
        [EnumMember]
        Removed = 1L << 36,
        [EnumMember]
        DoNotPrint = 1L << 37,
        [EnumMember]
        NeedsAttention = 1L << 38,
        [EnumMember]
        AlreadyOpened = 1L << 39,
        [EnumMember]
        AlreadyPrinted = 1L << 40,
        [EnumMember]
        TargetingInformationNotModifiable = 1L << 41,
        [EnumMember]
        AllTargetingInformationAvailable = 1L << 42,
        [EnumMember]
        WaitingForSystemResource = 1L << 43,
        [EnumMember]
        WaitingForUserAuthentication = 1L << 44,
        [EnumMember]
        CutDone = 1L << 45,
        [EnumMember]
        History = 1L << 46,
        [EnumMember]
        System = 1L << 47,
        [EnumMember]
        Unknown = 1L << 48,
        [EnumMember]
        Warning_ImageTooLarge = 1L << 49,
        [EnumMember]
        CompletedSuccessful = 1L << 50,
        [EnumMember]
        CompletedWithError = 1L << 51,
        [EnumMember]
        GeneratingPrintFile = 1L << 52,
        [EnumMember]
        CanceledBeingProcessed = 1L << 53,
        [EnumMember]
        CanceledBeforeProcessing = 1L << 54,
        [EnumMember]
        AwaitingPrintOut = 1L << 55,
        [EnumMember]
        PrintOut = 1L << 56,
        [EnumMember]
        SentToPrinter = 1L << 57,
        [EnumMember]
        WasReopened = 1L << 58,
        [EnumMember]
        AllNotCompleted = 1L << 59,
        [EnumMember]
        OnScanner = 1L << 60,
        [EnumMember]
        ScanToFileSkipped = 1L << 61,
        [EnumMember]
        DiskSpaceWarningScanNotAllowed = 1L << 62,
        Default = None,
        PausedFromOpened = Paused,
        Queued = Open,
        WaitPrint = Waiting,
        READY_FOR_PRINT = Waiting,
        FINISHED = Finished,
        FAILED = Failed,
        PARTIALLY_DONE = PartiallyDone,
        [EnumMember]
        CompletedPrintOut = Printed | PrintOut | Done | Removed | Canceled | Aborted | Successful | Failed | RetainedFailed | Finished | Completed | CompletedSuccessful | CompletedWithError | Archived | Exported | ScanDone | ScanningFinished | FileScanned,
        [EnumMember]
        DisplayInJobQueueNot = CompletedPrintOut | Filtered | NotScanned,
    }
}
