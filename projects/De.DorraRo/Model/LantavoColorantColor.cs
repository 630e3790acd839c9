namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Colour of a colorant or of an ink plane.
    /// </summary>
    [DataContract]
    public enum LantavoColorantColor
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Black = 1,

        [EnumMember]
        Blue = 2,

        [EnumMember]
        C = 3,

        [EnumMember]
        Colorless = 4,

        [EnumMember]
        Cyan = 5,

        [EnumMember]
        Gray = 6,

        [EnumMember]
        Green = 7,

        [EnumMember]
        K = 8,

        [EnumMember]
        LightCyan = 9,

        [EnumMember]
        LightGray = 10,

        [EnumMember]
        LightMagenta = 11,

        [EnumMember]
        LightYellow = 12,

        [EnumMember]
        LighterCyan = 13,

        [EnumMember]
        LighterMagenta = 14,

        [EnumMember]
        M = 15,

        [EnumMember]
        Magenta = 16,

        [EnumMember]
        Monochrome = 17,

        [EnumMember]
        NoColorant = 18,

        [EnumMember]
        Red = 19,

        [EnumMember]
        Unknown = 20,

        [EnumMember]
        Violet = 21,

        [EnumMember]
        Y = 22,

        [EnumMember]
        Yellow = 23
    }
}
