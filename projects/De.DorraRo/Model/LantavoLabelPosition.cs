using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Where a technical label is printed.
    /// </summary>
    [DataContract]
    public enum LantavoLabelPosition
    {
        [EnumMember]
        Top = 0,
        [EnumMember]
        TopLeft = 1,
        [EnumMember]
        TopCenter = 2,
        [EnumMember]
        TopRight = 3,
        [EnumMember]
        BottomLeft = 4,
        [EnumMember]
        BottomCenter = 5,
        [EnumMember]
        BottomRight = 6,
        [EnumMember]
        LeftTop = 7,
        [EnumMember]
        LeftCenter = 8,
        [EnumMember]
        LeftBottom = 9,
        [EnumMember]
        RightTop = 10,
        [EnumMember]
        RightCenter = 11,
        [EnumMember]
        RightBottom = 12,
    }
}
