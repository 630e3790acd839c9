namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Priority of a job in the pending queue; a lower value is printed first.
    /// </summary>
    [DataContract]
    public enum LantavoPendingJobPriority
    {
        [EnumMember]
        Urgent,
        [EnumMember]
        StoredImmediateHighpriority,
        [EnumMember]
        Normal,
        [EnumMember]
        BackgroundProcess,
    }
}
