using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A CIE L*a*b* colour: L 0 to 255, a and b as signed values.
    /// </summary>
    [DataContract]
    public class LantavoLabColorValue
    {
        /// <summary>Creates L = a = b = 0.</summary>
        public LantavoLabColorValue()
        {
        }

        /// <summary>Creates a colour.</summary>
        public LantavoLabColorValue(byte valueL, short valueA, short valueB)
        {
            this.ValueL = valueL;
            this.ValueA = valueA;
            this.ValueB = valueB;
        }

        [DataMember]
        public byte ValueL { get; set; }

        [DataMember]
        public short ValueA { get; set; }

        [DataMember]
        public short ValueB { get; set; }

        /// <summary>
        /// Compares the values with another colour; with <paramref name="nullIsDifferent"/> a
        /// missing colour counts as different, else as equal.
        /// </summary>
        public bool ValueEquals(LantavoLabColorValue other, bool nullIsDifferent)
        {
            if (other == null) return !nullIsDifferent;
            return this.ValueL == other.ValueL && this.ValueA == other.ValueA && this.ValueB == other.ValueB;
        }
    }
}
