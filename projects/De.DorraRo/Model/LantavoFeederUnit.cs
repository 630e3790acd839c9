namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Unit the remaining paper of a feeder is given in.
    /// </summary>
    [DataContract]
    public enum LantavoFeederUnit
    {
        [EnumMember]
        Unknown = 0,

        [EnumMember]
        Percent = 1,

        [EnumMember]
        Millimeter = 2,

        [EnumMember]
        Sheets = 3,

        /// <summary>
        /// A remaining length of roll media (mm).
        /// </summary>
        [EnumMember]
        Length = 4
    }
}
