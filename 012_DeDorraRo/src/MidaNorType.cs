namespace De.DorraRo
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A kind of mailbox that a mailbox module offers, and what a new mailbox of this kind gets.
    /// </summary>
    [DataContract]
    public class MidaNorType
    {
        [DataMember]
        public int MailboxTypeId { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public MidaNorGroup Group { get; set; }

        /// <summary>
        /// Whether mailboxes of this kind are folders of the computer the server runs on.
        /// </summary>
        [DataMember]
        public bool IsLocal { get; set; }

        [DataMember]
        public MidaNorSetupFields RequiredFields { get; set; }

        [DataMember]
        public uint DefaultPort { get; set; }

        /// <summary>
        /// Whether a connection to mailboxes of this kind can be tested; until then they are not ready.
        /// </summary>
        [DataMember]
        public bool CanTestConnection { get; set; }
    }
}
