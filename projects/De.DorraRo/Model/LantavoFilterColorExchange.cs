using System.Collections.Generic;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Filter that exchanges the listed colours (Lab only).
    /// </summary>
    [DataContract]
    public class LantavoFilterColorExchange
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public bool Active { get; set; }

        [DataMember]
        public List<LantavoColorExchange> ColorExchanges { get; set; } = new List<LantavoColorExchange>();
    }
}
