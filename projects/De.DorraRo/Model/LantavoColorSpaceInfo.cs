using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A colour space found on a page of a file, and whether the file embeds a profile for it.
    /// </summary>
    [DataContract]
    public class LantavoColorSpaceInfo
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoColorSpace ColorSpace { get; set; }

        [DataMember]
        public bool EmbeddedProfileAvailable { get; set; }
    }
}
