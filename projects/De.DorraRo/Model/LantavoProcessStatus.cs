namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Activity state of a unitary (job-wide) property.
    /// </summary>
    [DataContract]
    public enum LantavoProcessStatus
    {
        [EnumMember]
        NotUpdated,
        [EnumMember]
        Inactive,
        [EnumMember]
        Active,
        [EnumMember]
        Busy,
    }
}
