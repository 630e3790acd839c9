using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The list file a list entry belongs into.
    /// </summary>
    [DataContract]
    public enum LantavoClassificationType
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        System = 1,
        [EnumMember]
        User = 2,
    }
}
