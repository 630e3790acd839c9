using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The mirroring of an image.
    /// </summary>
    [DataContract]
    public enum LantavoMirroring
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Horizontal = 1,
        [EnumMember]
        Vertical = 2,
        [EnumMember]
        Undefined = 3,
        /// <summary>
        /// The scan templates' name for no mirroring.
        /// </summary>
        [EnumMember]
        Normal = None,
        /// <summary>
        /// The scan view's name for horizontal mirroring.
        /// </summary>
        [EnumMember]
        Horizontally = Horizontal,
    }
}
