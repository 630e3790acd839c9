using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The origin of a list entry or tag: delivered with the system, made by a user, or one of
    /// the special kinds the lists and media identifiers name.
    /// </summary>
    [DataContract]
    public enum LantavoTagType
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        System = 1,
        [EnumMember]
        User = 2,
        [EnumMember]
        Default = 3,
        [EnumMember]
        Standard = 4,
        [EnumMember]
        Custom = 5,
        [EnumMember]
        Preset = 6,
        [EnumMember]
        Label = 7,
        [EnumMember]
        Connection = 8,
        [EnumMember]
        Diginav = 9,
        [EnumMember]
        SystemTag = 10,
        [EnumMember]
        UserTag = 11,
        /// <summary>
        /// Makes the list add the entry as a new one instead of updating an entry with the same id.
        /// </summary>
        [EnumMember]
        ForceNewEntry = 12,
    }
}
