namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Locations of exit trays.
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoExitTrayLocation
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Default = 1 << 0
    }
}
