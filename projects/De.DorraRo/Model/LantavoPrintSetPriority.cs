namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Priority of a print set in a printer's queue.
    /// </summary>
    [DataContract]
    public enum LantavoPrintSetPriority
    {
        [EnumMember]
        High,
        [EnumMember]
        Normal,
        [EnumMember]
        Low,
    }
}
