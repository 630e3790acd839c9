namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A change of a job's state requested by a user.
    /// </summary>
    [DataContract]
    public enum LantavoJobItemModification
    {
        [EnumMember]
        Hold,
        [EnumMember]
        Resume,
        [EnumMember]
        Delete,
        [EnumMember]
        CancelFromPending,
        [EnumMember]
        CancelFromHistory,
        [EnumMember]
        Restart,
        [EnumMember]
        PrintNoPrinted,
    }
}
