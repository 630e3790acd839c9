namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// How the print objects of a job are nested on the roll.
    /// </summary>
    [DataContract]
    public enum LantavoNestMode
    {
        [EnumMember]
        Default,
        [EnumMember]
        DoNotNest,
        [EnumMember]
        NestLikeDocuments,
        [EnumMember]
        SeparatePanels,
        Off = DoNotNest,
    }
}
