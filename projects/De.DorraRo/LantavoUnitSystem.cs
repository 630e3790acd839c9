using System.Runtime.Serialization;

namespace De.DorraRo
{
    /// <summary>
    /// The unit system of measured values.
    /// </summary>
    [DataContract]
    public enum LantavoUnitSystem
    {
        [EnumMember]
        Metric = 0,
        [EnumMember]
        Imperial = 1,
        /// <summary>
        /// The accounting log reader's name for metric values.
        /// </summary>
        [EnumMember]
        Metrical = Metric,
    }
}
