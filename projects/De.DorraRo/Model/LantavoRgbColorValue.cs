using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// An RGB colour, each channel 0 to 255.
    /// </summary>
    [DataContract]
    public class LantavoRgbColorValue
    {
        /// <summary>Creates black.</summary>
        public LantavoRgbColorValue()
        {
        }

        /// <summary>Creates a colour.</summary>
        public LantavoRgbColorValue(short valueR, short valueG, short valueB)
        {
            this.ValueR = valueR;
            this.ValueG = valueG;
            this.ValueB = valueB;
        }

        [DataMember]
        public short ValueR { get; set; }

        [DataMember]
        public short ValueG { get; set; }

        [DataMember]
        public short ValueB { get; set; }

        /// <summary>True when every channel lies within 0 to 255.</summary>
        public bool IsValid()
        {
            return IsChannelValid(this.ValueR) && IsChannelValid(this.ValueG) && IsChannelValid(this.ValueB);
        }

        /// <summary>
        /// Compares the channels with another colour; with <paramref name="nullIsDifferent"/> a
        /// missing colour counts as different, else as equal.
        /// </summary>
        public bool ValueEquals(LantavoRgbColorValue other, bool nullIsDifferent)
        {
            if (other == null) return !nullIsDifferent;
            return this.ValueR == other.ValueR && this.ValueG == other.ValueG && this.ValueB == other.ValueB;
        }

        private static bool IsChannelValid(short value)
        {
            return value >= 0 && value <= 255;
        }
    }
}
