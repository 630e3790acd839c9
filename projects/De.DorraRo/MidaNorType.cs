namespace De.DorraRo
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A kind of mailbox a module offers: its id, the group its mailboxes belong to, the default
    /// port, the fields a mailbox of this kind needs and whether its connection can be tested.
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

        [DataMember]
        public int DefaultPort { get; set; }

        [DataMember]
        public MidaNorSetupFields RequiredFields { get; set; }

        [DataMember]
        public bool CanTestConnection { get; set; }
    }
}
