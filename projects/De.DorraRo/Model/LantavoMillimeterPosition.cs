using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A position in millimetres, measured from the left and top edge.
    /// </summary>
    [DataContract]
    public class LantavoMillimeterPosition
    {
        /// <summary>Creates the position 0, 0.</summary>
        public LantavoMillimeterPosition()
        {
        }

        /// <summary>Creates a position.</summary>
        public LantavoMillimeterPosition(double left, double top)
        {
            this.Left = left;
            this.Top = top;
        }

        /// <summary>Distance from the left edge in millimetres.</summary>
        [DataMember]
        public double Left { get; set; }

        /// <summary>Distance from the top edge in millimetres.</summary>
        [DataMember]
        public double Top { get; set; }

        /// <summary>Converts the position into pixels at the given resolution.</summary>
        public LantavoPixelPosition ToPixelPosition(LantavoResolution resolution)
        {
            if (resolution == null) throw new System.ArgumentNullException(nameof(resolution));
            return new LantavoPixelPosition(this.Left.FromMillimeterToPixel(resolution.HorizontalDpi), this.Top.FromMillimeterToPixel(resolution.VerticalDpi));
        }
    }
}
