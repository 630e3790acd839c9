using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How the images of a job are placed on the media.
    /// </summary>
    [DataContract]
    public enum LantavoPlacementMode
    {
        [EnumMember]
        Anchored = 0,
        [EnumMember]
        Defined = 1,
        [EnumMember]
        LenghtBound = 2,
        [EnumMember]
        Matrix = 3,
        [EnumMember]
        AlignImageCenterToMedia = 4,
    }
}
