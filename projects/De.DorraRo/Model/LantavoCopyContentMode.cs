using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// What a job entity takes over when it copies the content of another.
    /// </summary>
    [DataContract]
    public enum LantavoCopyContentMode
    {
        /// <summary>All data members and the children, matched by id (the other's ids are taken over).</summary>
        [EnumMember]
        Full = 0,

        /// <summary>Like <see cref="Full"/>.</summary>
        [EnumMember]
        FullContent = 1,

        /// <summary>Like <see cref="Full"/>, but the entity keeps its own id (its place in storage).</summary>
        [EnumMember]
        IgnoreStorage = 2,

        /// <summary>Only the values of the entity itself: its id, its children and its other relationships stay.</summary>
        [EnumMember]
        KeepNonRelatedPropertiesAndRelationships = 3,
    }
}
