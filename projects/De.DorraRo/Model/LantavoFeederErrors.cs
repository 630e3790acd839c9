namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Errors a feeder reports (bidi).
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoFeederErrors
    {
        [EnumMember]
        None = 0,

        /// <summary>Same as None.</summary>
        NONE = None,

        [EnumMember]
        Empty = 1 << 0,

        /// <summary>Same as Empty.</summary>
        EMPTY = Empty
    }
}
