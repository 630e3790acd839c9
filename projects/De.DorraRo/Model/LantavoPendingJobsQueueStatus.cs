namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// State of the pending queue: paused (nothing is printed), urgent jobs only, or paused without giving back the current job. Names that mean the same state share one value: a submitted object waiting to be printed is Waiting (also named Queued, WaitPrint).
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoPendingJobsQueueStatus
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Pause = 1,
        ProcessingPaused = Pause,
        StopPrint = Pause,
        Stopped = Pause,
        _Stopped = Pause,
        [EnumMember]
        StopPrintUrgent = 2,
        _Limited = StopPrintUrgent,
        [EnumMember]
        PauseWithoutReturnCurrent = 4,
    }
}
