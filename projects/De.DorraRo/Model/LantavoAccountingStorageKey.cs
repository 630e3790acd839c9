namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// What the client keeps the last accounting of a job under.
    /// </summary>
    [DataContract]
    public enum LantavoAccountingStorageKey
    {
        [EnumMember]
        TemplateId,
        [EnumMember]
        JobType
    }
}
