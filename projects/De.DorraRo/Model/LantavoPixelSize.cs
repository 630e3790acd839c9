using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A size in pixels.
    /// </summary>
    [DataContract]
    public class LantavoPixelSize
    {
        /// <summary>Creates the size 0 x 0.</summary>
        public LantavoPixelSize()
        {
        }

        /// <summary>Creates a size.</summary>
        public LantavoPixelSize(long width, long height)
        {
            this.Width = width;
            this.Height = height;
        }

        [DataMember]
        public long Width { get; set; }

        [DataMember]
        public long Height { get; set; }

        /// <summary>
        /// The number of pixels (width times height).
        /// </summary>
        public long Area
        {
            get { return this.Width * this.Height; }
        }

        /// <summary>
        /// Exchanges width and height (the size turned by 90°).
        /// </summary>
        public void Swap()
        {
            var width = this.Width;
            this.Width = this.Height;
            this.Height = width;
        }

        /// <summary>Converts the size into millimetres at the given resolution.</summary>
        public LantavoMillimeterSize ToMillimeterSize(LantavoResolution resolution)
        {
            if (resolution == null) throw new ArgumentNullException(nameof(resolution));
            return new LantavoMillimeterSize(this.Width.FromPixelToMillimeter(resolution.HorizontalDpi), this.Height.FromPixelToMillimeter(resolution.VerticalDpi));
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}x{1} px", this.Width, this.Height);
        }
    }
}
