using System.Collections.Generic;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Filter that makes the listed colours neutral grey.
    /// </summary>
    [DataContract]
    public class LantavoFilterGreyCorrection
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public bool Active { get; set; }

        [DataMember]
        public List<LantavoGreyCorrection> GreyCorrections { get; set; } = new List<LantavoGreyCorrection>();
    }
}
