using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The icon shown for a colour profile.
    /// </summary>
    [DataContract]
    public enum LantavoColorProfileIconKey
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        SRgb = 1,
        [EnumMember]
        Cmyk = 2,
    }
}
