using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Histogram of red, green and blue.
    /// </summary>
    [DataContract]
    public class LantavoHistogramRgb : LantavoHistogram
    {
        public LantavoHistogramRgb()
        {
            this.RedChannel = new LantavoHistogramChannel();
            this.GreenChannel = new LantavoHistogramChannel();
            this.BlueChannel = new LantavoHistogramChannel();
        }

        [DataMember]
        public LantavoHistogramChannel RedChannel { get; set; }

        [DataMember]
        public LantavoHistogramChannel GreenChannel { get; set; }

        [DataMember]
        public LantavoHistogramChannel BlueChannel { get; set; }
    }
}
