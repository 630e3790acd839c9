namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Warnings a colorant cartridge reports (bidi).
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoCartridgeWarnings
    {
        [EnumMember]
        None = 0,

        /// <summary>Same as None.</summary>
        NONE = None,

        [EnumMember]
        PREHEATING = 1 << 0
    }
}
