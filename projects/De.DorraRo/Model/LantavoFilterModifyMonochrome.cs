using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Filter that cleans a black and white image: despeckle, fill holes, invert.
    /// </summary>
    [DataContract]
    public class LantavoFilterModifyMonochrome
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoDespeckleSetting Despeckle { get; set; } = new LantavoDespeckleSetting();

        [DataMember]
        public LantavoDespeckleSetting HoleFilling { get; set; } = new LantavoDespeckleSetting();

        [DataMember]
        public bool Invert { get; set; }
    }
}
