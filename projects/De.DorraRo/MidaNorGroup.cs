namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The group a mailbox belongs to.
    /// </summary>
    [DataContract]
    public enum MidaNorGroup
    {
        [EnumMember]
        None,
        [EnumMember]
        Working,
        [EnumMember]
        Service,
        [EnumMember]
        eMail,
        [EnumMember]
        MailByLantavo
    }
}
