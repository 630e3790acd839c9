using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Up to four colour channels (e.g. R, G, B and alpha, or grey in the first channel); -1 marks
    /// a channel that is not set.
    /// </summary>
    [DataContract]
    public class LantavoColorQuad
    {
        /// <summary>The highest channel value.</summary>
        public const short MaximumValue = 255;

        /// <summary>Creates a quad with no channel set.</summary>
        public LantavoColorQuad()
            : this(-1, -1, -1, -1)
        {
        }

        /// <summary>Creates a quad.</summary>
        public LantavoColorQuad(short value0, short value1, short value2, short value3)
        {
            this.Value0 = value0;
            this.Value1 = value1;
            this.Value2 = value2;
            this.Value3 = value3;
        }

        /// <summary>Creates a copy of a quad (a missing quad gives one with no channel set).</summary>
        public LantavoColorQuad(LantavoColorQuad colorQuad)
            : this()
        {
            if (colorQuad != null)
            {
                this.Value0 = colorQuad.Value0;
                this.Value1 = colorQuad.Value1;
                this.Value2 = colorQuad.Value2;
                this.Value3 = colorQuad.Value3;
            }
        }

        [DataMember]
        public short Value0 { get; set; }

        [DataMember]
        public short Value1 { get; set; }

        [DataMember]
        public short Value2 { get; set; }

        [DataMember]
        public short Value3 { get; set; }

        /// <summary>True when the first three channels have one value (black, white or a grey).</summary>
        public bool IsAllTheSame
        {
            get { return this.Value0 == this.Value1 && this.Value0 == this.Value2; }
        }

        /// <summary>
        /// Pure white is what the graphics engine leaves out as background; a white colour is
        /// therefore moved one step off white so that it is still drawn.
        /// </summary>
        public void FixIfWhite()
        {
            if (this.Value0 == MaximumValue && this.Value1 == MaximumValue && this.Value2 == MaximumValue)
            {
                this.Value0 = this.Value1 = this.Value2 = MaximumValue - 1;
            }
        }
    }
}
