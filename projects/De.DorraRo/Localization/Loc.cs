namespace De.DorraRo.Localization
{
    /// <summary>
    /// Short access to the localization state of the process.
    /// </summary>
    public static class Loc
    {
        /// <summary>
        /// The unit system values are currently shown in.
        /// </summary>
        public static LantavoUnitsInfo GetCurrentSystem()
        {
            return LantavoConversion.CurrentSystem;
        }
    }
}
