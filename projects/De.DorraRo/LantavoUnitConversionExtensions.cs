namespace De.DorraRo
{
    using System;
    using De.DorraRo.Model;

    /// <summary>
    /// Conversions between millimetres, pixels, resolutions and rotation angles.
    /// </summary>
    public static class LantavoUnitConversionExtensions
    {
        /// <summary>Millimetres per inch.</summary>
        public const double MillimetersPerInch = 25.4;

        /// <summary>
        /// Converts a length in millimetres into pixels at the given resolution, rounded to the
        /// nearest pixel.
        /// </summary>
        public static long FromMillimeterToPixel(this double millimeter, double dpi)
        {
            return (long)Math.Round(millimeter * dpi / MillimetersPerInch, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Converts a length in pixels into millimetres at the given resolution; 0 at a resolution of 0.
        /// </summary>
        public static double FromPixelToMillimeter(this long pixel, double dpi)
        {
            return dpi == 0 ? 0 : pixel * MillimetersPerInch / dpi;
        }

        /// <summary>
        /// The resolution at which a length in millimetres spans the given number of pixels; 0 for
        /// a length of 0 or less.
        /// </summary>
        public static double FromMillimeterToDpi(this double millimeter, long pixel)
        {
            return millimeter <= 0 ? 0 : pixel * MillimetersPerInch / millimeter;
        }

        /// <summary>
        /// The clockwise angle in degrees of a rotation; 0 for the modes that are no angle.
        /// </summary>
        public static double ToAngle(this LantavoRotation rotation)
        {
            return rotation >= LantavoRotation.None && rotation <= LantavoRotation.Rotate270 ? 90 * (int)rotation : 0;
        }
    }
}
