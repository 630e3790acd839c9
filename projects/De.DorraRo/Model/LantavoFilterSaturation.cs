using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Saturation changes of the Lab adjustment, as gamma indices per half axis (0 = unchanged).
    /// </summary>
    [DataContract]
    public class LantavoFilterSaturation
    {
        [DataMember]
        public double GammaAPlus { get; set; }

        [DataMember]
        public double GammaAMinus { get; set; }

        [DataMember]
        public double GammaBPlus { get; set; }

        [DataMember]
        public double GammaBMinus { get; set; }
    }
}
