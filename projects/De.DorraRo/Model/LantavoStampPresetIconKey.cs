using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The icon shown for a stamp preset.
    /// </summary>
    [DataContract]
    public enum LantavoStampPresetIconKey
    {
        [EnumMember]
        NoStamp = 0,
        [EnumMember]
        Text = 1,
        [EnumMember]
        DeleteListEntry = 2,
    }
}
