using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A border in millimetres (top, left, bottom, right).
    /// </summary>
    [DataContract]
    public class LantavoMillimeterBorder
    {
        #region Ctor

        /// <summary>Creates a border of 0 mm.</summary>
        public LantavoMillimeterBorder()
        {
        }

        /// <summary>Creates a border with the same width on every edge.</summary>
        public LantavoMillimeterBorder(double all)
            : this(all, all, all, all)
        {
        }

        /// <summary>Creates a border.</summary>
        public LantavoMillimeterBorder(double top, double left, double bottom, double right)
        {
            this.Top = top;
            this.Left = left;
            this.Bottom = bottom;
            this.Right = right;
        }

        #endregion

        #region Properties

        [DataMember]
        public double Top { get; set; }

        [DataMember]
        public double Left { get; set; }

        [DataMember]
        public double Bottom { get; set; }

        [DataMember]
        public double Right { get; set; }

        #endregion

        #region Methods

        /// <summary>Takes over the four edges of another border.</summary>
        public void CopyContent(LantavoMillimeterBorder other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            this.Top = other.Top;
            this.Left = other.Left;
            this.Bottom = other.Bottom;
            this.Right = other.Right;
        }

        /// <summary>Takes over the four edges of another border (same as <see cref="CopyContent"/>).</summary>
        public void UpdateFrom(LantavoMillimeterBorder other)
        {
            this.CopyContent(other);
        }

        /// <summary>
        /// Turns the border counterclockwise by the given rotation, e.g. by 90 degrees the top edge
        /// becomes the left edge.
        /// </summary>
        public void RotateCounterclockwise(LantavoRotation rotation)
        {
            int steps = rotation >= LantavoRotation.None && rotation <= LantavoRotation.Rotate270 ? (int)rotation : 0;
            for (int i = 0; i < steps; i++)
            {
                double top = this.Top;
                this.Top = this.Right;
                this.Right = this.Bottom;
                this.Bottom = this.Left;
                this.Left = top;
            }
        }

        /// <summary>Converts the border into pixels at the given resolution.</summary>
        public LantavoPixelBorder ToPixelBorder(LantavoResolution resolution)
        {
            if (resolution == null) throw new ArgumentNullException(nameof(resolution));
            return new LantavoPixelBorder(
                this.Top.FromMillimeterToPixel(resolution.VerticalDpi),
                this.Left.FromMillimeterToPixel(resolution.HorizontalDpi),
                this.Bottom.FromMillimeterToPixel(resolution.VerticalDpi),
                this.Right.FromMillimeterToPixel(resolution.HorizontalDpi));
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "t={0} l={1} b={2} r={3} mm", this.Top, this.Left, this.Bottom, this.Right);
        }

        #endregion
    }
}
