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
        LowPaper = 1 << 0
    }
}
