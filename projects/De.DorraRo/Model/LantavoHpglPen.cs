using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The width and colour that an HP-GL pen number is drawn with.
    /// </summary>
    [DataContract]
    public class LantavoHpglPen
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public int PenNumber { get; set; }

        /// <summary>
        /// The line width in millimetres.
        /// </summary>
        [DataMember]
        public double Width { get; set; }

        [DataMember]
        public LantavoRgbColorValue Color { get; set; } = new LantavoRgbColorValue();
    }
}
