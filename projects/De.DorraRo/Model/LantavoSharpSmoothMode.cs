namespace De.DorraRo.Model
{
    /// <summary>
    /// What the sharp/smooth filter does.
    /// </summary>
    public enum LantavoSharpSmoothMode
    {
        None = 0,
        Sharp,
        Smooth,
        Adaptive,
    }
}
