using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Whether a printer turns images automatically to save paper.
    /// </summary>
    [DataContract]
    public enum LantavoAutoRotation
    {
        [EnumMember]
        Off = 0,
        [EnumMember]
        Automatic = 1,
    }
}
