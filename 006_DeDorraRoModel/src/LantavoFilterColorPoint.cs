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
    }
}
