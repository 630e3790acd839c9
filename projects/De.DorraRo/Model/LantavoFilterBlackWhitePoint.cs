using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Filter that sets the black and white point.
    /// </summary>
    [DataContract]
    public class LantavoFilterBlackWhitePoint
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoFilterColorPoint BlackPoint { get; set; } = new LantavoFilterColorPoint();

        [DataMember]
        public LantavoFilterColorPoint WhitePoint { get; set; } = new LantavoFilterColorPoint();

        [DataMember]
        public bool KeepSaturation { get; set; }
    }
}
