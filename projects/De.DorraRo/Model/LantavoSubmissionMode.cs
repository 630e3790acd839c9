namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// How a job is submitted to the server.
    /// </summary>
    [DataContract]
    public enum LantavoSubmissionMode
    {
        [EnumMember]
        Default,
        [EnumMember]
        Pool,
        [EnumMember]
        Print,
        [EnumMember]
        Store,
        [EnumMember]
        Workflow,
        [EnumMember]
        LowPriorityInputTray,
        [EnumMember]
        Forward,
        [EnumMember]
        Immediately,
        [EnumMember]
        Update,
        [EnumMember]
        PrintPreferActive,
        [EnumMember]
        DroppingOnQueueAreaWithoutJobItem,
    }
}
