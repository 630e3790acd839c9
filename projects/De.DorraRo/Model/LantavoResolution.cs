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
        private double _aspectRatio;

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

        /// <summary>Vertical divided by horizontal resolution, as a file reported it when set; else computed, 0 when the horizontal resolution is 0.</summary>
        [DataMember]
        public double AspectRatio
        {
            get { return this._aspectRatio != 0 ? this._aspectRatio : (this.HorizontalDpi == 0 ? 0 : this.VerticalDpi / this.HorizontalDpi); }
            set { this._aspectRatio = value; }
        }

        #endregion

        /// <summary>
        /// The resolution as shown to a user: "300 dpi", or "300x600 dpi" when both directions differ.
        /// </summary>
        public string ToInformation()
        {
            return this.HorizontalDpi == this.VerticalDpi
                ? string.Format(CultureInfo.InvariantCulture, "{0} dpi", this.HorizontalDpi)
                : this.ToString();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}x{1} dpi", this.HorizontalDpi, this.VerticalDpi);
        }
    }
}
