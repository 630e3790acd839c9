namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Where the recipient address of a mail mailbox comes from: fixed in the mailbox, from the
    /// user's accounting data, or typed in by the user.
    /// </summary>
    [DataContract]
    public enum LantavoEmailAddressMode
    {
        [EnumMember]
        Specific,
        [EnumMember]
        UserAccounting,
        [EnumMember]
        UserInput,
    }
}
