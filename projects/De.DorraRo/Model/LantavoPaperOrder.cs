namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Order in which printed sheets leave the printer.
    /// </summary>
    [DataContract]
    public enum LantavoPaperOrder
    {
        [EnumMember]
        Undefined,
        [EnumMember]
        First,
        [EnumMember]
        Last,
    }
}
