using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A black or white point of a filter: the colour and how far (percent) it is moved toward the other point.
    /// </summary>
    [DataContract]
    public class LantavoFilterColorPoint
    {
        [DataMember]
        public LantavoColorQuad Value { get; set; } = new LantavoColorQuad();

        [DataMember]
        public double Fraction { get; set; }

        /// <summary>
        /// An adaptive point takes its colour from the histogram of the image.
        /// </summary>
        [DataMember]
        public bool IsAdaptive { get; set; }

        /// <summary>
        /// Whether the point keeps its colour (true) or is treated as grey.
        /// </summary>
        [DataMember]
        public bool IsColorized { get; set; }
    }
}
