using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A position in pixels, measured from the left and top edge.
    /// </summary>
    [DataContract]
    public class LantavoPixelPosition
    {
        /// <summary>Creates the position 0, 0.</summary>
        public LantavoPixelPosition()
        {
        }

        /// <summary>Creates a position.</summary>
        public LantavoPixelPosition(long left, long top)
        {
            this.Left = left;
            this.Top = top;
        }

        [DataMember]
        public long Left { get; set; }

        [DataMember]
        public long Top { get; set; }
    }
}
