namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Speed a scanner scans with.
    /// </summary>
    [DataContract]
    public enum LantavoScanSpeed
    {
        [EnumMember]
        Normal = 0,

        [EnumMember]
        Slow = 1,

        [EnumMember]
        Fast = 2,

        [EnumMember]
        DoubleSpeed = 3
    }
}
