namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Sort key of job files in the client.
    /// </summary>
    [DataContract]
    public enum LantavoSortFilesBy
    {
        [EnumMember]
        None,
        [EnumMember]
        Name,
        [EnumMember]
        Size,
        [EnumMember]
        Date,
    }
}
