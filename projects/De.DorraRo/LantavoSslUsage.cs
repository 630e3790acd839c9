namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Whether the directory service connection uses SSL.
    /// </summary>
    [DataContract]
    public enum LantavoSslUsage
    {
        [EnumMember]
        Off,
        [EnumMember]
        On,
        [EnumMember]
        TryOn
    }
}
