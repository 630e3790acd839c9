using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A rectangle in fractions (0 to 1) of a page: its position and its size.
    /// </summary>
    [DataContract]
    public class LantavoRelativeRectangle
    {
        /// <summary>Creates the whole page.</summary>
        public LantavoRelativeRectangle()
            : this(0, 0, 1, 1)
        {
        }

        /// <summary>Creates a rectangle.</summary>
        public LantavoRelativeRectangle(double left, double top, double width, double height)
        {
            this.Position = new LantavoMillimeterPosition(left, top);
            this.Size = new LantavoMillimeterSize(width, height);
        }

        /// <summary>The left top corner, as fractions of the page.</summary>
        [DataMember]
        public LantavoMillimeterPosition Position { get; set; }

        /// <summary>The size, as fractions of the page.</summary>
        [DataMember]
        public LantavoMillimeterSize Size { get; set; }

        /// <summary>Takes over position and size of another rectangle (as copies).</summary>
        public void CopyContentFrom(LantavoRelativeRectangle other)
        {
            if (other == null) throw new System.ArgumentNullException(nameof(other));
            this.Position = new LantavoMillimeterPosition(other.Position?.Left ?? 0, other.Position?.Top ?? 0);
            this.Size = new LantavoMillimeterSize(other.Size?.Width ?? 0, other.Size?.Height ?? 0);
        }
    }
}
