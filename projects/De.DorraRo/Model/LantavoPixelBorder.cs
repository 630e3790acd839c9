using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A border in pixels (top, left, bottom, right).
    /// </summary>
    [DataContract]
    public class LantavoPixelBorder
    {
        /// <summary>Creates a border of 0 pixels.</summary>
        public LantavoPixelBorder()
        {
        }

        /// <summary>Creates a border.</summary>
        public LantavoPixelBorder(long top, long left, long bottom, long right)
        {
            this.Top = top;
            this.Left = left;
            this.Bottom = bottom;
            this.Right = right;
        }

        [DataMember]
        public long Top { get; set; }

        [DataMember]
        public long Left { get; set; }

        [DataMember]
        public long Bottom { get; set; }

        [DataMember]
        public long Right { get; set; }
    }
}
