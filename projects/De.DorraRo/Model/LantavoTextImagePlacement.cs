using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Where the text of a stamp stands relative to its image.
    /// </summary>
    [DataContract]
    public enum LantavoTextImagePlacement
    {
        [EnumMember]
        TextOverImage = 0,
        [EnumMember]
        ImageUpText = 1,
        [EnumMember]
        TextAboveImage = 2,
        [EnumMember]
        TextLeftImage = 3,
        [EnumMember]
        TextRightImage = 4,
        /// <summary>
        /// The stamp presets' name for text left of the image.
        /// </summary>
        [EnumMember]
        TextLeft = TextLeftImage,
    }
}
