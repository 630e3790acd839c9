using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A rectangle in pixels: its position (left, top) and its size.
    /// </summary>
    [DataContract]
    public class LantavoPixelRectangle
    {
        /// <summary>Creates an empty rectangle at 0, 0.</summary>
        public LantavoPixelRectangle()
            : this(0, 0, 0, 0)
        {
        }

        /// <summary>Creates a rectangle.</summary>
        public LantavoPixelRectangle(long left, long top, long width, long height)
        {
            this.Position = new LantavoPixelPosition(left, top);
            this.Size = new LantavoPixelSize(width, height);
        }

        [DataMember]
        public LantavoPixelPosition Position { get; set; }

        [DataMember]
        public LantavoPixelSize Size { get; set; }

        /// <summary>Converts the rectangle into millimetres at the given resolution.</summary>
        public LantavoMillimeterRectangle ToMillimeterRectangle(LantavoResolution resolution)
        {
            if (resolution == null) throw new ArgumentNullException(nameof(resolution));
            return new LantavoMillimeterRectangle(
                this.Position.Left.FromPixelToMillimeter(resolution.HorizontalDpi),
                this.Position.Top.FromPixelToMillimeter(resolution.VerticalDpi),
                this.Size.Width.FromPixelToMillimeter(resolution.HorizontalDpi),
                this.Size.Height.FromPixelToMillimeter(resolution.VerticalDpi));
        }
    }
}
