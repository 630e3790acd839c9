namespace De.DorraRo.Model
{
    /// <summary>
    /// The colour space a filter chain runs in. Callers spell the spaces in several ways; the
    /// aliases name the same values.
    /// </summary>
    public enum LantavoFilterChainColorSpace
    {
        /// <summary>RGB.</summary>
        Rgb = 0,
        ColorRgb = Rgb,
        ScannerRgb = Rgb,

        /// <summary>Grey levels.</summary>
        Grey = 1,
        Gray = Grey,
        Grayscale = Grey,
        Luminance = Grey,

        /// <summary>One bit per pixel.</summary>
        BlackWhite = 2,
        Monochrome = BlackWhite,
        UvMonochrome = BlackWhite,

        /// <summary>CIE L*a*b*.</summary>
        Lab = 3,

        /// <summary>CMYK.</summary>
        Cmyk = 4,
        ColorCmyk = Cmyk,
    }
}
