using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A range of lengths in millimetres; each bound tells whether it is set.
    /// </summary>
    [DataContract]
    public class LantavoMillimeterRange
    {
        [DataMember]
        public double Minimum { get; set; }

        [DataMember]
        public LantavoRangeValueState MinimumRangeValueState { get; set; }

        [DataMember]
        public double Maximum { get; set; }

        [DataMember]
        public LantavoRangeValueState MaximumRangeValueState { get; set; }
    }
}
