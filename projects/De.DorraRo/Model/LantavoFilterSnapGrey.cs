using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Filter that snaps colours of low saturation to grey (RGB only).
    /// </summary>
    [DataContract]
    public class LantavoFilterSnapGrey
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public double InputSaturationLow { get; set; }

        [DataMember]
        public double InputSaturationHigh { get; set; }

        [DataMember]
        public double OutputSaturationLow { get; set; }

        [DataMember]
        public double OutputSaturationHigh { get; set; }

        [DataMember]
        public double OutputSaturationMaximum { get; set; } = 255;
    }
}
