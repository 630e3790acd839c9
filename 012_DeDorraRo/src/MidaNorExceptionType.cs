namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Why a mailbox request failed.
    /// </summary>
    [DataContract]
    public enum MidaNorExceptionType
    {
        [EnumMember]
        Generic,
        [EnumMember]
        EntryPointInvalid,
        [EnumMember]
        PathNotFound,
        [EnumMember]
        Timeout,
        [EnumMember]
        SslFailure,
        [EnumMember]
        Unauthorized,
        TimeOut = Timeout,
    }
}
