using System.Linq;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The counts of the 256 levels of one colour component.
    /// </summary>
    [DataContract]
    public class LantavoHistogramChannel
    {
        public LantavoHistogramChannel()
        {
            this.HistogramData = new int[256];
        }

        /// <summary>Count of each level, indexed by the level.</summary>
        [DataMember]
        public int[] HistogramData { get; set; }

        /// <summary>Number of counted pixels.</summary>
        public long Total
        {
            get { return this.HistogramData.Sum(x => (long)x); }
        }
    }
}
