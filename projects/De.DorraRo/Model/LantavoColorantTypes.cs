namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Colorant set a medium is compatible with.
    /// </summary>
    [DataContract]
    public enum LantavoColorantTypes
    {
        [EnumMember]
        Unknown = 0,

        [EnumMember]
        Color = 1,

        [EnumMember]
        Monochrome = 2
    }
}
