namespace De.Lantavo.Server
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The localized strings of the server (LantavoServerResource.resx).
    /// </summary>
    public static class LantavoServerResource
    {
        private static ResourceManager _resourceManager;

        /// <summary>
        /// The resource manager of the strings.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get { return _resourceManager ?? (_resourceManager = new ResourceManager("De.Lantavo.Server.LantavoServerResource", typeof(LantavoServerResource).Assembly)); }
        }

        /// <summary>
        /// The culture of the strings (null: the current UI culture).
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string ScanQualityPreset_Line_Name
        {
            get { return ResourceManager.GetString("ScanQualityPreset_Line_Name", Culture); }
        }

        public static string ScanQualityPreset_LinePhoto_Name
        {
            get { return ResourceManager.GetString("ScanQualityPreset_LinePhoto_Name", Culture); }
        }

        public static string ScanQualityPreset_Photo_Name
        {
            get { return ResourceManager.GetString("ScanQualityPreset_Photo_Name", Culture); }
        }
    }
}
