namespace De.DorraRo
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The operation a mailbox request asks for.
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
        /// <summary>The same as <see cref="Upload"/> (both spellings are used).</summary>
        FileUpload = Upload,
        [EnumMember]
        Copy,
        /// <summary>The same as <see cref="Copy"/> (both spellings are used).</summary>
        CopyFile = Copy,
        [EnumMember]
        TestConnection,
        [EnumMember]
        ShowDialog,
        [EnumMember]
        TestPath,
    }
}
