namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Warnings a feeder reports (bidi).
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoFeederWarnings
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        LowPaper = 1 << 0,

        /// <summary>
        /// The size of the loaded media is not known, so nothing is placed on this feeder.
        /// </summary>
        [EnumMember]
        MediaSizeCanNotBeCalculated = 1 << 1
    }
}
