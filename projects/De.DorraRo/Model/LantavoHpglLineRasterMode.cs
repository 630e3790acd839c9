using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How lines of an HP-GL file are rasterized.
    /// </summary>
    [DataContract]
    public enum LantavoHpglLineRasterMode
    {
        [EnumMember]
        Dithered = 0,
        [EnumMember]
        Threshold = 1,
        [EnumMember]
        Compensated = 2,
    }
}
