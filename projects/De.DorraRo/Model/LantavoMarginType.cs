using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The kind of margin a printer reports.
    /// </summary>
    [DataContract]
    public enum LantavoMarginType
    {
        [EnumMember]
        Default = 0,
        [EnumMember]
        Hardware = 1,
        [EnumMember]
        Paper = 2,
        [EnumMember]
        PaperMargins = 3,
        [EnumMember]
        PhysicalMargin = 4,
        [EnumMember]
        PrintMargin = 5,
        [EnumMember]
        Printable = 6,
        [EnumMember]
        Sheet = 7,
    }
}
