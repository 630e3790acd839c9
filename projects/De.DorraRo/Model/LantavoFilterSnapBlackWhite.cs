using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Filter that cuts dark colours to black and light colours to white.
    /// </summary>
    [DataContract]
    public class LantavoFilterSnapBlackWhite
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoFilterColorPoint BlackPoint { get; set; } = new LantavoFilterColorPoint();

        [DataMember]
        public LantavoFilterColorPoint WhitePoint { get; set; } = new LantavoFilterColorPoint();
    }
}
