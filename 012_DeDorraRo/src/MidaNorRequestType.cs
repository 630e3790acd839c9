namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// What a mailbox request asks the mailbox module to do.
    /// </summary>
    [DataContract]
    public enum MidaNorRequestType
    {
        [EnumMember]
        GetRoot,
        [EnumMember]
        GetParent,
        [EnumMember]
        GetChildren,
        [EnumMember]
        Download,
        [EnumMember]
        Upload,
        [EnumMember]
        FileUpload,
        [EnumMember]
        Copy,
        [EnumMember]
        CopyFile,
        [EnumMember]
        TestConnection,
        [EnumMember]
        TestPath,
        [EnumMember]
        ShowDialog,
    }
}
