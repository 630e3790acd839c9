namespace De.DorraRo.Model
{
    /// <summary>
    /// The colour mode of an image or of an output. Callers spell the modes in several ways; the
    /// aliases name the same values.
    /// </summary>
    public enum LantavoColorMode
    {
        /// <summary>Not defined.</summary>
        Undefined = 0,
        Unknown = Undefined,

        /// <summary>One bit per pixel.</summary>
        BlackWhite = 1,
        BlackAndWhite = BlackWhite,
        Monochrome = BlackWhite,
        Mono = BlackWhite,
        Black = BlackWhite,

        /// <summary>Grey levels.</summary>
        Gray = 2,
        GrayScale = Gray,
        Grayscale = Gray,
        GreyScale = Gray,

        /// <summary>Full colour (RGB).</summary>
        Color = 3,
        Rgb = Color,
        FullColor = Color,
        Colored = Color,

        /// <summary>Four colours (CMYK).</summary>
        Cmyk = 4,
        ColorCmyk = Cmyk,
        FourColor = Cmyk,

        /// <summary>One colorant of a colour printer.</summary>
        SingleColor = 5,

        /// <summary>Chosen from the content.</summary>
        Auto = 6,
        AutomaticColor = Auto,

        /// <summary>The colour mode of the input is kept.</summary>
        Passed = 7,
    }
}
