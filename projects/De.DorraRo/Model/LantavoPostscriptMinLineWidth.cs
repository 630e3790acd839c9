using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The minimum line width of PostScript rendering.
    /// </summary>
    [DataContract]
    public enum LantavoPostscriptMinLineWidth
    {
        [EnumMember]
        Normal = 0,
        [EnumMember]
        Thick = 1,
        [EnumMember]
        Thicker = 2,
        [EnumMember]
        Thickest = 3,
        /// <summary>
        /// The PostScript presets' name for the normal width (1.0).
        /// </summary>
        [EnumMember]
        _1_0 = Normal,
    }
}
