using System.Globalization;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A resolution in dots per inch, horizontal and vertical.
    /// </summary>
    [DataContract]
    public class LantavoResolution
    {
        #region Ctor

        /// <summary>Creates a resolution of 0 dpi.</summary>
        public LantavoResolution()
        {
        }

        /// <summary>Creates a resolution with the same dpi in both directions.</summary>
        public LantavoResolution(double dpi)
            : this(dpi, dpi)
        {
        }

        /// <summary>Creates a resolution.</summary>
        public LantavoResolution(double horizontalDpi, double verticalDpi)
        {
            this.HorizontalDpi = horizontalDpi;
            this.VerticalDpi = verticalDpi;
        }

        /// <summary>Creates a copy of a resolution.</summary>
        public LantavoResolution(LantavoResolution resolution)
            : this(resolution.HorizontalDpi, resolution.VerticalDpi)
        {
        }

        #endregion

        #region Properties

        /// <summary>The horizontal resolution in dpi.</summary>
        [DataMember]
        public double HorizontalDpi { get; set; }

        /// <summary>The vertical resolution in dpi.</summary>
        [DataMember]
        public double VerticalDpi { get; set; }

        /// <summary>Horizontal divided by vertical resolution; 0 when the vertical resolution is 0.</summary>
        public double AspectRatio
        {
            get { return this.VerticalDpi == 0 ? 0 : this.HorizontalDpi / this.VerticalDpi; }
        }

        #endregion

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}x{1} dpi", this.HorizontalDpi, this.VerticalDpi);
        }
    }
}
