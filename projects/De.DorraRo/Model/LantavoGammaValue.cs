using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Gamma values of up to three channels (1.0 = unchanged).
    /// </summary>
    [DataContract]
    public class LantavoGammaValue
    {
        [DataMember]
        public double Value0 { get; set; } = 1.0;

        [DataMember]
        public double Value1 { get; set; } = 1.0;

        [DataMember]
        public double Value2 { get; set; } = 1.0;

        /// <summary>True when the first <paramref name="count"/> channels (1 to 3) have one value.</summary>
        public bool AllSameValue(int count)
        {
            return (count < 2 || this.Value1 == this.Value0) && (count < 3 || this.Value2 == this.Value0);
        }
    }
}
