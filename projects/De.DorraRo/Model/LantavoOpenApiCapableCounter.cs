namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Counters an OpenApi printer can report.
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoOpenApiCapableCounter
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        ColorA3 = 1 << 0,

        [EnumMember]
        ColorA4 = 1 << 1,

        [EnumMember]
        ColorLarge = 1 << 2,

        [EnumMember]
        CounterA = 1 << 3,

        [EnumMember]
        CounterB = 1 << 4,

        [EnumMember]
        CounterC = 1 << 5,

        [EnumMember]
        CounterD = 1 << 6,

        [EnumMember]
        CounterE = 1 << 7,

        [EnumMember]
        CounterF = 1 << 8,

        [EnumMember]
        CounterG = 1 << 9,

        [EnumMember]
        MonoA3 = 1 << 10,

        [EnumMember]
        MonoA4 = 1 << 11,

        [EnumMember]
        MonoLarge = 1 << 12,

        [EnumMember]
        Other = 1 << 13
    }
}
