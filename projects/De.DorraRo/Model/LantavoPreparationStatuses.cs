namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// How far the client has prepared a job file (detection, upload, page details); AllReady is
    /// the job's state when every file is finished.
    /// </summary>
    [DataContract]
    public enum LantavoPreparationStatuses
    {
        [EnumMember]
        None,
        [EnumMember]
        Requested,
        [EnumMember]
        WaitingInQueue,
        [EnumMember]
        Preparing,
        [EnumMember]
        Sending,
        [EnumMember]
        DataAcknowledged,
        [EnumMember]
        PageDetailsAvailable,
        [EnumMember]
        Finished,
        [EnumMember]
        NotPrepared,
        [EnumMember]
        AllReady,
        Success = DataAcknowledged,
    }
}
