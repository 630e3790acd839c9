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

        /// <summary>
        /// Vertical to horizontal dpi (1 for square pixels); a ratio the engine reports is kept as given.
        /// </summary>
        [DataMember]
        public double AspectRatio
        {
            get { return _aspectRatio ?? (this.HorizontalDpi > 0 ? this.VerticalDpi / this.HorizontalDpi : 0); }
            set { _aspectRatio = value; }
        }

        private double? _aspectRatio;

        #endregion

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}x{1} dpi", this.HorizontalDpi, this.VerticalDpi);
        }
    }
}
