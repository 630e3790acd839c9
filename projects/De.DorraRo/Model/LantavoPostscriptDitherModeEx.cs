using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The dithering of PostScript output.
    /// </summary>
    [DataContract]
    public enum LantavoPostscriptDitherModeEx
    {
        [EnumMember]
        DitherStandard = 0,
        [EnumMember]
        DitherLight = 1,
        [EnumMember]
        DitherHigherResolution = 2,
        [EnumMember]
        DitherHighestResolution = 3,
        [EnumMember]
        DitherVectorGraphicsOrText = 4,
        [EnumMember]
        DitherAiSmoothing = 5,
        [EnumMember]
        DitherAiSmoothingHighestResolution = 6,
        [EnumMember]
        DitherAiSharpening = 7,
        [EnumMember]
        BlackWhiteMapping = 8,
        /// <summary>
        /// The PostScript presets' name for the standard halftone dithering.
        /// </summary>
        [EnumMember]
        Halftone = DitherStandard,
    }
}
