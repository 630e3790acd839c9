namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Colour depths in bits per pixel that a scanner or an output format supports.
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoColorDepths
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        ColorDepth8 = 1 << 0,

        [EnumMember]
        ColorDepth32 = 1 << 1,

        [EnumMember]
        ColorDepth1 = 1 << 2
    }
}
