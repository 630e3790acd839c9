namespace De.DorraRo.Model
{
    /// <summary>
    /// The colour space that colour management works in. Callers spell the spaces in several
    /// ways; the aliases name the same values.
    /// </summary>
    public enum LantavoColorManagementColorSpace
    {
        /// <summary>Not defined.</summary>
        Undefined = 0,

        /// <summary>No colour management.</summary>
        None = 1,
        Off = None,

        /// <summary>RGB.</summary>
        Rgb = 2,
        RGB = Rgb,
        Srgb = Rgb,
        Display = Rgb,

        /// <summary>CMYK.</summary>
        Cmyk = 3,
        CMYK = Cmyk,
        FograSwopIso12647v2 = Cmyk,

        /// <summary>CMYK printed with black only for grey.</summary>
        CmykGray = 4,
        CMYKBlack = CmykGray,

        /// <summary>CMYK sent to the printer without conversion.</summary>
        CmykDirect = 5,
        NoneCmyk = CmykDirect,

        /// <summary>CIE L*a*b*.</summary>
        Lab = 6,
        CieLab = Lab,

        /// <summary>An ICC profile chosen by the user.</summary>
        CustomIcc = 7,
        Custom = CustomIcc,
        Icc = CustomIcc,

        /// <summary>The output profile of the printer.</summary>
        OutputProfile = 8,

        /// <summary>Chosen from the content.</summary>
        Auto = 9,
    }
}
