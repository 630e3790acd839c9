using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The icon shown for a scan quality preset.
    /// </summary>
    [DataContract]
    public enum LantavoScanQualityPresetIconKey
    {
        [EnumMember]
        Optimal = 0,
        [EnumMember]
        Line = 1,
        [EnumMember]
        LinePhoto = 2,
        [EnumMember]
        Photo = 3,
    }
}
