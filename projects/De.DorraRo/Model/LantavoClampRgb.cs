namespace De.DorraRo.Model
{
    /// <summary>
    /// How RGB values outside the range are brought back into it.
    /// </summary>
    public enum LantavoClampRgb
    {
        Clip = 0,
        Scale,
        Simple,
    }
}
