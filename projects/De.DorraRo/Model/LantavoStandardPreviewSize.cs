using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The standard sizes of the preview images.
    /// </summary>
    [DataContract]
    public enum LantavoStandardPreviewSize
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Small = 1,
        [EnumMember]
        Medium = 2,
        [EnumMember]
        Large = 3,
    }
}
