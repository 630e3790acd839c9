namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The order in which the pages of a job leave the printer.
    /// </summary>
    [DataContract]
    public enum LantavoJobOrdering
    {
        [EnumMember]
        NormalPageOrder,
        [EnumMember]
        ReversedPageOrder,
        [EnumMember]
        FirstPageOnTop,
        [EnumMember]
        FirstPageOnTopAndReversed,
    }
}
