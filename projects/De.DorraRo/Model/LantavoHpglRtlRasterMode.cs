using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How raster (RTL) data of an HP-GL file is rendered.
    /// </summary>
    [DataContract]
    public enum LantavoHpglRtlRasterMode
    {
        [EnumMember]
        Dithered = 0,
        [EnumMember]
        Threshold = 1,
        [EnumMember]
        ThresholdWithHolefilling = 2,
        /// <summary>
        /// The HP-GL presets' name for thresholding at the centre value.
        /// </summary>
        [EnumMember]
        Center = Threshold,
    }
}
