using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Filter that adjusts gamma, brightness, contrast and saturation.
    /// </summary>
    [DataContract]
    public class LantavoFilterGammaAdjust
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoGammaValue Gamma { get; set; } = new LantavoGammaValue();

        [DataMember]
        public bool GammaIsCmy { get; set; }

        [DataMember]
        public double Brightness { get; set; }

        [DataMember]
        public double Contrast { get; set; }

        [DataMember]
        public double GammaGreenRed { get; set; }

        [DataMember]
        public double GammaBlueYellow { get; set; }

        [DataMember]
        public LantavoFilterSaturation Saturation { get; set; } = new LantavoFilterSaturation();
    }
}
