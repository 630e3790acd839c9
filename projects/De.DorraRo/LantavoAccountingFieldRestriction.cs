namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// How an accounting field must be filled in before a job is submitted.
    /// </summary>
    [DataContract]
    public enum LantavoAccountingFieldRestriction
    {
        [EnumMember]
        None,
        [EnumMember]
        Optionally,
        [EnumMember]
        NonEmpty,
        [EnumMember]
        PreDefinedEmpty,
        [EnumMember]
        PreDefinedNotEmpty
    }
}
