using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Where a font comes from.
    /// </summary>
    [DataContract]
    public enum LantavoFontSource
    {
        [EnumMember]
        Windows = 0,
        [EnumMember]
        GettingStar = 1,
    }
}
