using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The margins of a printer in millimetres.
    /// </summary>
    [DataContract]
    public class LantavoMargin
    {
        [DataMember]
        public double Top { get; set; }

        [DataMember]
        public double Bottom { get; set; }

        [DataMember]
        public double Left { get; set; }

        [DataMember]
        public double Right { get; set; }
    }
}
