using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// One grey correction: the colour that is to become neutral grey.
    /// </summary>
    [DataContract]
    public class LantavoGreyCorrection
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoColorQuad Value { get; set; } = new LantavoColorQuad();
    }
}
