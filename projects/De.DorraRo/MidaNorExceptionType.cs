namespace De.DorraRo
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What went wrong in a mailbox operation.
    /// </summary>
    [DataContract]
    public enum MidaNorExceptionType
    {
        [EnumMember]
        Generic,
        [EnumMember]
        Timeout,
        /// <summary>The same as <see cref="Timeout"/> (both spellings are used).</summary>
        TimeOut = Timeout,
        [EnumMember]
        PathNotFound,
        [EnumMember]
        EntryPointInvalid,
        [EnumMember]
        SslFailure,
        [EnumMember]
        Unauthorized,
    }
}
