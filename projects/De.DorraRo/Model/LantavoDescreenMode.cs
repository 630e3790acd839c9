namespace De.DorraRo.Model
{
    /// <summary>
    /// How the descreen filter of the graphics engine works.
    /// </summary>
    public enum LantavoDescreenMode
    {
        Default = 0,
        LSteered,
        LOnly,
        Mixed,
        SnapToGrey,
        RgbLSteered,
        RgbLOnly,
        RgbMixed,
        RgbSnapToGrey,
        LabLSteered,
        LabLOnly,
        LabMixed,
        LabSnapToGrey,
    }
}
