using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The point of a page that an object (e.g. a stamp) is placed relative to.
    /// </summary>
    [DataContract]
    public enum LantavoAnchorPage
    {
        [EnumMember]
        TopLeft = 0,
        [EnumMember]
        TopCenter = 1,
        [EnumMember]
        TopRight = 2,
        [EnumMember]
        MiddleLeft = 3,
        [EnumMember]
        MiddleCenter = 4,
        [EnumMember]
        MiddleRight = 5,
        [EnumMember]
        BottomLeft = 6,
        [EnumMember]
        BottomCenter = 7,
        [EnumMember]
        BottomRight = 8,
    }
}
