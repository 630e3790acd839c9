using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The minimum feature size of PostScript rendering.
    /// </summary>
    [DataContract]
    public enum LantavoPostscriptMinFeatureSize
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        On = 1,
        [EnumMember]
        Higher = 2,
        [EnumMember]
        Highest = 3,
        /// <summary>
        /// The PostScript presets' name for the first step (0.5).
        /// </summary>
        [EnumMember]
        _0_5 = On,
    }
}
