using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// One colour exchange: colours near the source colour become the target colour.
    /// </summary>
    [DataContract]
    public class LantavoColorExchange
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoLabColorValue SourceColor { get; set; } = new LantavoLabColorValue();

        [DataMember]
        public LantavoLabColorValue TargetColor { get; set; } = new LantavoLabColorValue();

        /// <summary>The radius around the source colour; 0 leaves the engine default.</summary>
        [DataMember]
        public double ExchangeRadius { get; set; }
    }
}
