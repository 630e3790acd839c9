namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The state of a mailbox; a valid authentication is a flag besides the state.
    /// </summary>
    [Flags]
    [DataContract]
    public enum MidaNorStatus
    {
        [EnumMember]
        NotInitialized = 0,
        [EnumMember]
        Ready = 1,
        [EnumMember]
        Busy = 2,
        [EnumMember]
        HasValidAuthentication = 4
    }
}
