using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Filter that turns grey into black and white with a threshold that follows the neighbourhood.
    /// </summary>
    [DataContract]
    public class LantavoFilterAutoThreshold
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public bool Active { get; set; }

        [DataMember]
        public double Radius { get; set; }

        [DataMember]
        public bool RadiusIsPixel { get; set; }

        [DataMember]
        public double ChopBlack { get; set; }

        [DataMember]
        public double ChopWhite { get; set; }

        [DataMember]
        public double MaximumBlack { get; set; }

        [DataMember]
        public double MinimumWhite { get; set; }

        [DataMember]
        public double Offset { get; set; }

        [DataMember]
        public double DifferenceFactor { get; set; }
    }
}
