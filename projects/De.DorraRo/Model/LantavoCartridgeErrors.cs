namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Errors a colorant cartridge reports (bidi).
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoCartridgeErrors
    {
        [EnumMember]
        None = 0,

        /// <summary>Same as None.</summary>
        NONE = None,

        [EnumMember]
        LOW = 1 << 0
    }
}
