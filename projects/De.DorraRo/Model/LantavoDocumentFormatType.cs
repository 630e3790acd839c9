namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Standard document formats a scanner or printer reports.
    /// </summary>
    [DataContract]
    public enum LantavoDocumentFormatType
    {
        [EnumMember]
        None,
        [EnumMember]
        No,
        [EnumMember]
        A3,
        [EnumMember]
        A4,
        [EnumMember]
        A5,
        [EnumMember]
        A6,
        [EnumMember]
        B4,
        [EnumMember]
        B5,
        [EnumMember]
        DinA3,
        [EnumMember]
        DinA4,
        [EnumMember]
        DinA5,
        [EnumMember]
        DinA6,
        [EnumMember]
        Letter,
        [EnumMember]
        Legal,
        [EnumMember]
        Ledger,
        [EnumMember]
        Tabloid,
        [EnumMember]
        UsTabloid,
        [EnumMember]
        Executive,
        [EnumMember]
        BusinessCard,
        [EnumMember]
        Card,
        [EnumMember]
        Photo,
        [EnumMember]
        Postcard,
        [EnumMember]
        Receipt,
        [EnumMember]
        Dsc,
    }
}
