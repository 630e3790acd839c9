using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A plain border in millimetres, e.g. the unprintable margin of a printer.
    /// </summary>
    [DataContract]
    public class LantavoMillimeterBorderPlain
    {
        /// <summary>Creates a border of 0 mm.</summary>
        public LantavoMillimeterBorderPlain()
        {
        }

        /// <summary>Creates a border with the same width on every edge.</summary>
        public LantavoMillimeterBorderPlain(double all)
            : this(all, all, all, all)
        {
        }

        /// <summary>Creates a border.</summary>
        public LantavoMillimeterBorderPlain(double top, double left, double bottom, double right)
        {
            this.Top = top;
            this.Left = left;
            this.Bottom = bottom;
            this.Right = right;
        }

        /// <summary>A plain copy of a border (null stays null).</summary>
        public static implicit operator LantavoMillimeterBorderPlain(LantavoMillimeterBorder border)
        {
            return border == null ? null : new LantavoMillimeterBorderPlain(border.Top, border.Left, border.Bottom, border.Right);
        }

        [DataMember]
        public double Top { get; set; }

        [DataMember]
        public double Left { get; set; }

        [DataMember]
        public double Bottom { get; set; }

        [DataMember]
        public double Right { get; set; }
    }
}
