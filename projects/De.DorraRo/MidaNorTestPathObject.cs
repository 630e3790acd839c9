namespace De.DorraRo
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The path a file is to be written to in a mailbox (folder, name and naming schema), to be checked before
    /// the file is written.
    /// </summary>
    [DataContract]
    public class MidaNorTestPathObject
    {
        [DataMember]
        public int MailboxId { get; set; }

        /// <summary>
        /// Whether the destination folder is a folder below the mailbox's root.
        /// </summary>
        [DataMember]
        public bool IsChild { get; set; }

        [DataMember]
        public string FileDestinationFolder { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string NamingSchema { get; set; }

        [DataMember]
        public string OutputFileTypeExtension { get; set; }
    }
}
