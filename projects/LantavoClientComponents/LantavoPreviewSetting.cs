namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Program-wide preview options, read from the client's configuration at its start.
    /// </summary>
    public static class LantavoPreviewSetting
    {
        /// <summary>
        /// Gets or sets whether previews are rendered scaled up or down to the requested size.
        /// </summary>
        public static bool EnableUpscaleDownscalePreviewMode { get; set; }
    }
}
