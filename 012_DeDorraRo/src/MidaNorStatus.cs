namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The state of a mailbox.
    /// </summary>
    [DataContract]
    public enum MidaNorStatus
    {
        [EnumMember]
        NotInitialized,
        [EnumMember]
        Ready,
        [EnumMember]
        Busy,
        [EnumMember]
        HasValidAuthentication
    }
}
