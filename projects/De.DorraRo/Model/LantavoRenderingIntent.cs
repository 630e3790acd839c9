using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The ICC rendering intent of a colour conversion.
    /// </summary>
    [DataContract]
    public enum LantavoRenderingIntent
    {
        [EnumMember]
        Undefined = 0,
        [EnumMember]
        Perceptual = 1,
        [EnumMember]
        Relative = 2,
        [EnumMember]
        Saturation = 3,
        [EnumMember]
        Absolute = 4,
        /// <summary>
        /// The name the presets and previews use for the relative intent.
        /// </summary>
        [EnumMember]
        RelativeColorimetric = Relative,
        /// <summary>
        /// The print setup's name for the absolute colorimetric intent, which keeps the media white.
        /// </summary>
        [EnumMember]
        Colorimetric = Absolute,
    }
}
