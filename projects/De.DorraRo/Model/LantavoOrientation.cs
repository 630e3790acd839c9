using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The orientation of a page.
    /// </summary>
    [DataContract]
    public enum LantavoOrientation
    {
        [EnumMember]
        All = 0,
        [EnumMember]
        Portrait = 1,
        [EnumMember]
        Landscape = 2,
    }
}
