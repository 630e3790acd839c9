using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A size in millimetres.
    /// </summary>
    [DataContract]
    public class LantavoMillimeterSize : INotifyPropertyChanged
    {
        #region Ctor

        /// <summary>Creates the size 0 x 0.</summary>
        public LantavoMillimeterSize()
        {
        }

        /// <summary>Creates a size.</summary>
        public LantavoMillimeterSize(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }

        #endregion

        #region Properties

        private double _width;
        private double _height;

        /// <summary>Raised when width or height change.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The width in millimetres.</summary>
        [DataMember]
        public double Width
        {
            get { return this._width; }
            set
            {
                if (this._width == value) return;
                this._width = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Width)));
            }
        }

        /// <summary>The height in millimetres.</summary>
        [DataMember]
        public double Height
        {
            get { return this._height; }
            set
            {
                if (this._height == value) return;
                this._height = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Height)));
            }
        }

        /// <summary>The area in square millimetres (width times height).</summary>
        public double Area
        {
            get { return this.Width * this.Height; }
        }

        /// <summary>Landscape when the size is wider than high, else portrait.</summary>
        public LantavoOrientation Orientation
        {
            get { return this.Width > this.Height ? LantavoOrientation.Landscape : LantavoOrientation.Portrait; }
        }

        #endregion

        #region Methods

        /// <summary>Sets width and height.</summary>
        public void Update(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }

        /// <summary>Takes over width and height of another size.</summary>
        public void UpdateFrom(LantavoMillimeterSize other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            this.Update(other.Width, other.Height);
        }

        /// <summary>Converts the size into pixels at the given resolution.</summary>
        public LantavoPixelSize ToPixelSize(LantavoResolution resolution)
        {
            if (resolution == null) throw new ArgumentNullException(nameof(resolution));
            return new LantavoPixelSize(this.Width.FromMillimeterToPixel(resolution.HorizontalDpi), this.Height.FromMillimeterToPixel(resolution.VerticalDpi));
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}x{1} mm", this.Width, this.Height);
        }

        #endregion
    }
}
