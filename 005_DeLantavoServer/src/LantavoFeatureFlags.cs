namespace De.Lantavo.Server
{
    /// <summary>
    /// Licence feature indexes (<see cref="ILantavoLicenseManager.IsFeatureLicensed"/>) the accounting log asks for.
    /// </summary>
    public static class LantavoFeatureFlags
    {
        /// <summary>
        /// The PostScript emulation (the feature of PostScript senders).
        /// </summary>
        public const int EmulationPostScript = 7;

        /// <summary>
        /// The job accounting.
        /// </summary>
        public const int JobAccounting = 2;
    }
}
