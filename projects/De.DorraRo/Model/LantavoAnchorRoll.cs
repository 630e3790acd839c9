using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Where a placed image is anchored on the roll.
    /// </summary>
    [DataContract]
    public enum LantavoAnchorRoll
    {
        [EnumMember]
        Default = 0,
        [EnumMember]
        Left = 1,
        [EnumMember]
        Center = 2,
        [EnumMember]
        Right = 3,
        [EnumMember]
        UpperLeft = 4,
        [EnumMember]
        CenterCenter = 5,
        /// <summary>
        /// The client's name for the default anchor.
        /// </summary>
        [EnumMember]
        Automatic = Default,
        /// <summary>
        /// The roll preview's name for the anchor at the start of the roll.
        /// </summary>
        [EnumMember]
        Start = Left,
        /// <summary>
        /// The roll preview's name for the anchor at the end of the roll.
        /// </summary>
        [EnumMember]
        End = Right,
    }
}
