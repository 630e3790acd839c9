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
        /// <summary>A copy into the server (a client's file into the file pool, with its file interaction) runs as a
        /// <see cref="Download"/> from its source.</summary>
        Copy = Download,
        /// <summary>A file copied into a mailbox runs as an <see cref="Upload"/> into it.</summary>
        CopyFile = Upload,
        [EnumMember]
        TestConnection,
        [EnumMember]
        ShowDialog,
        [EnumMember]
        TestPath,
    }
}
