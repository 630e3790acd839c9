namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Warnings a printer reports (bidi).
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoPrinterWarnings
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Unknown = 1 << 0
    }
}
