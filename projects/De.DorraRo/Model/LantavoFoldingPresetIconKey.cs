using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The icon shown for a folding preset.
    /// </summary>
    [DataContract]
    public enum LantavoFoldingPresetIconKey
    {
        [EnumMember]
        Off = 0,
        [EnumMember]
        Automatic = 1,
    }
}
