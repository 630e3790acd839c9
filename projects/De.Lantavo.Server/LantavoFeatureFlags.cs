namespace De.Lantavo.Server
{
    /// <summary>
    /// Numbers of licensed features, as <see cref="ILantavoLicenseManager.IsFeatureLicensed"/> takes them.
    /// </summary>
    public static class LantavoFeatureFlags
    {
        /// <summary> PostScript emulation (the feature PostScript senders need). </summary>
        public const int EmulationPostScript = 7;

        /// <summary> Writing jobs to the accounting log. </summary>
        public const int JobAccounting = 2;
    }
}
