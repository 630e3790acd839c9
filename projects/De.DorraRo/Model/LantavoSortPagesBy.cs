namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Sort key of job pages in the client.
    /// </summary>
    [DataContract]
    public enum LantavoSortPagesBy
    {
        [EnumMember]
        None,
        [EnumMember]
        Name,
        [EnumMember]
        Size,
        [EnumMember]
        Index,
    }
}
