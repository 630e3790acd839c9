namespace De.DorraRo
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Where the recipient of a mailbox that sends files by e-mail comes from.
    /// </summary>
    [DataContract]
    public enum LantavoEmailAddressMode
    {
        /// <summary>The address set in the mailbox.</summary>
        [EnumMember]
        Specific,
        /// <summary>The address of the user the job is accounted to.</summary>
        [EnumMember]
        UserAccounting,
        /// <summary>The address the user entered for the job.</summary>
        [EnumMember]
        UserInput
    }
}
