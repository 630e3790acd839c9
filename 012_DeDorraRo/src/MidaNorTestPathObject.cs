namespace De.DorraRo
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What a path test checks: the folder and file name in a mailbox, with the naming schema and
    /// extension of the file to be written there.
    /// </summary>
    [DataContract]
    public class MidaNorTestPathObject
    {
        [DataMember]
        public int MailboxId { get; set; }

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
