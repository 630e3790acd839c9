using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A rectangle in millimetres: its position (left, top) and its size.
    /// </summary>
    [DataContract]
    public class LantavoMillimeterRectangle
    {
        #region Ctor

        /// <summary>Creates an empty rectangle at 0, 0.</summary>
        public LantavoMillimeterRectangle()
            : this(0, 0, 0, 0)
        {
        }

        /// <summary>Creates a rectangle.</summary>
        public LantavoMillimeterRectangle(double left, double top, double width, double height)
        {
            this.Position = new LantavoMillimeterPosition(left, top);
            this.Size = new LantavoMillimeterSize(width, height);
        }

        /// <summary>Creates a copy of a rectangle.</summary>
        public LantavoMillimeterRectangle(LantavoMillimeterRectangle rectangle)
            : this(rectangle.Position.Left, rectangle.Position.Top, rectangle.Size.Width, rectangle.Size.Height)
        {
        }

        #endregion

        #region Properties

        /// <summary>The position of the left top corner.</summary>
        [DataMember]
        public LantavoMillimeterPosition Position { get; set; }

        /// <summary>The size.</summary>
        [DataMember]
        public LantavoMillimeterSize Size { get; set; }

        /// <summary>The left edge in millimetres.</summary>
        public double Left
        {
            get { return this.Position.Left; }
        }

        /// <summary>The top edge in millimetres.</summary>
        public double Top
        {
            get { return this.Position.Top; }
        }

        /// <summary>The area in square millimetres.</summary>
        public double Area
        {
            get { return this.Size.Width * this.Size.Height; }
        }

        #endregion

        #region Methods

        /// <summary>Creates an independent copy of the rectangle.</summary>
        public LantavoMillimeterRectangle DeepClone()
        {
            return new LantavoMillimeterRectangle(this);
        }

        /// <summary>Takes over the position and size of another rectangle.</summary>
        public void CopyContent(LantavoMillimeterRectangle other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            this.Position = new LantavoMillimeterPosition(other.Position.Left, other.Position.Top);
            this.Size = new LantavoMillimeterSize(other.Size.Width, other.Size.Height);
        }

        /// <summary>
        /// Scales the rectangle by a factor around the given origin: the distance of its position
        /// to the origin and its size are multiplied.
        /// </summary>
        public void Scale(double factor, LantavoMillimeterPosition origin)
        {
            if (origin == null) throw new ArgumentNullException(nameof(origin));
            double originLeft = origin.Left, originTop = origin.Top;
            this.Position = new LantavoMillimeterPosition(originLeft + (this.Position.Left - originLeft) * factor, originTop + (this.Position.Top - originTop) * factor);
            this.Size = new LantavoMillimeterSize(this.Size.Width * factor, this.Size.Height * factor);
        }

        /// <summary>
        /// Takes a border off the rectangle (a negative border widens it).
        /// </summary>
        public void SubtractBorder(LantavoMillimeterBorder border)
        {
            if (border == null) throw new ArgumentNullException(nameof(border));
            this.Position = new LantavoMillimeterPosition(this.Position.Left + border.Left, this.Position.Top + border.Top);
            this.Size = new LantavoMillimeterSize(this.Size.Width - border.Left - border.Right, this.Size.Height - border.Top - border.Bottom);
        }

        /// <summary>Converts the rectangle into pixels at the given resolution.</summary>
        public LantavoPixelRectangle ToPixelRectangle(LantavoResolution resolution)
        {
            if (resolution == null) throw new ArgumentNullException(nameof(resolution));
            return new LantavoPixelRectangle(
                this.Position.Left.FromMillimeterToPixel(resolution.HorizontalDpi),
                this.Position.Top.FromMillimeterToPixel(resolution.VerticalDpi),
                this.Size.Width.FromMillimeterToPixel(resolution.HorizontalDpi),
                this.Size.Height.FromMillimeterToPixel(resolution.VerticalDpi));
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}) {2}x{3} mm", this.Position.Left, this.Position.Top, this.Size.Width, this.Size.Height);
        }

        #endregion
    }
}
