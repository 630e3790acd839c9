using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The icon shown for a technical label preset.
    /// </summary>
    [DataContract]
    public enum LantavoTechnicalLabelPresetIconKey
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        All = 1,
    }
}
