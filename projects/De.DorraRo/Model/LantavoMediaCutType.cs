namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Whether a medium is cut to sheets or printed continuously.
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoMediaCutType
    {
        [EnumMember]
        Undefined = 1 << 0,

        [EnumMember]
        Continuous = 1 << 1,

        [EnumMember]
        Cut = 1 << 2,

        [EnumMember]
        LongCut = 1 << 3
    }
}
