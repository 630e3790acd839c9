using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How a stamp is merged with the image.
    /// </summary>
    [DataContract]
    public enum LantavoStampMergingMethod
    {
        [EnumMember]
        All = 0,
        [EnumMember]
        PreferReference = 1,
        [EnumMember]
        Underlay = 2,
    }
}
