namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Result of a job item operation reported to the client.
    /// </summary>
    [DataContract]
    public enum LantavoJobItemResult
    {
        [EnumMember]
        LantavoNone,
        [EnumMember]
        Success,
        Succeeded = Success,
        [EnumMember]
        ErrorTemplateMissing,
        NoTemplateAvailableOrFound = ErrorTemplateMissing,
        [EnumMember]
        ErrorTokenMismatch,
        [EnumMember]
        ErrorJobDeleted,
        [EnumMember]
        ErrorCannotBeOpened,
    }
}
