using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Histogram of L, a and b.
    /// </summary>
    [DataContract]
    public class LantavoHistogramLab : LantavoHistogram
    {
        public LantavoHistogramLab()
        {
            this.LChannel = new LantavoHistogramChannel();
            this.AChannel = new LantavoHistogramChannel();
            this.BChannel = new LantavoHistogramChannel();
        }

        [DataMember]
        public LantavoHistogramChannel LChannel { get; set; }

        [DataMember]
        public LantavoHistogramChannel AChannel { get; set; }

        [DataMember]
        public LantavoHistogramChannel BChannel { get; set; }
    }
}
