using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The icon shown for a print quality preset.
    /// </summary>
    [DataContract]
    public enum LantavoPrintQualityPresetIconKey
    {
        [EnumMember]
        Cad = 0,
        [EnumMember]
        Photo = 1,
    }
}
