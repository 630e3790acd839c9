namespace De.DorraRo.Model
{
    /// <summary>
    /// The colour space of a file as the graphics engine detects it.
    /// </summary>
    public enum LantavoColorSpace
    {
        Unknown = 0,
        Grey = 1,
        Grayscale = Grey,
        Rgb = 2,
        Rgba = 3,
        Cmyk = 4,
        Cmyka = 5,
        Lab = 6,
        Photo_YCC = 7,
    }
}
