namespace De.DorraRo.Localization
{
    using System;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The program's localized resources (<see cref="DorraRoResource"/>) and its current culture.
    /// </summary>
    public static class LantavoLocalization
    {
        private static LantavoCultureWrapper _currentCulture;

        /// <summary>
        /// The culture of the neutral resources, used where no other culture is chosen.
        /// </summary>
        public static LantavoCultureWrapper DefaultCulture { get; } = new LantavoCultureWrapper(CultureInfo.GetCultureInfo("en-US"));

        /// <summary>
        /// The culture the program shows its texts in (at first the current UI culture).
        /// </summary>
        public static LantavoCultureWrapper CurrentCulture
        {
            get { return _currentCulture ?? (_currentCulture = new LantavoCultureWrapper(CultureInfo.CurrentUICulture)); }
            set { _currentCulture = value; }
        }

        /// <summary>
        /// The culture of the given name (e.g. "de-DE"), or, when the name is no known culture,
        /// <see cref="DefaultCulture"/> if useDefaultCulture is set, else null.
        /// </summary>
        public static LantavoCultureWrapper GetAvailableCulture(string cultureName, bool useDefaultCulture)
        {
            if (!string.IsNullOrWhiteSpace(cultureName))
            {
                try
                {
                    return new LantavoCultureWrapper(CultureInfo.GetCultureInfo(cultureName.Trim()));
                }
                catch (CultureNotFoundException)
                {
                    LantavoTracer.TraceWarning("Culture '{0}' is not known.", cultureName);
                }
            }

            return useDefaultCulture ? DefaultCulture : null;
        }

        /// <summary>
        /// The resource of the given key in the given culture (or its parents), else the fallback.
        /// </summary>
        public static object GetLocalizedObject(CultureInfo culture, string resourceKey, object fallback)
        {
            if (string.IsNullOrEmpty(resourceKey))
            {
                return fallback;
            }

            try
            {
                return DorraRoResource.ResourceManager.GetObject(resourceKey, culture ?? CurrentCulture.Culture) ?? fallback;
            }
            catch (MissingManifestResourceException ex)
            {
                LantavoTracer.TraceException(ex, "Resource '{0}' could not be read.", resourceKey);
                return fallback;
            }
        }
    }
}
