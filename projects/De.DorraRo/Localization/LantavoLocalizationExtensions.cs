namespace De.DorraRo.Localization
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Localized texts of a culture: by resource key, by format key, for enum values and buttons.
    /// A key without resource gives the key (an enum value its name), so a missing text stays visible.
    /// </summary>
    public static class LantavoLocalizationExtensions
    {
        /// <summary>
        /// The localized string of the key, or the key itself when there is none.
        /// </summary>
        public static string GetLocalizedStringForKey(this CultureInfo culture, string resourceKey)
        {
            var text = LantavoLocalization.GetLocalizedObject(culture, resourceKey, null) as string;
            if (text == null)
            {
                LantavoTracer.TraceDebug("No localized string for key '{0}'.", resourceKey ?? "null");
                return resourceKey ?? string.Empty;
            }

            return text;
        }

        /// <summary>
        /// The localized format string of the key, formatted with the culture and the arguments.
        /// </summary>
        public static string GetLocalizedStringForFormatKey(this CultureInfo culture, string resourceKey, params object[] args)
        {
            return culture.Format(culture.GetLocalizedStringForKey(resourceKey), args);
        }

        /// <summary>
        /// The localized text of an enum value; its key is "EnumType_Value_Purpose", followed by
        /// "_Context" unless the context is Default.
        /// </summary>
        public static string GetLocalizedStringForEnum(this CultureInfo culture, Enum value, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context = LantavoLocalizationContext.Default)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            string resourceKey = value.GetType().Name + "_" + value + "_" + purpose;
            if (context != LantavoLocalizationContext.Default)
            {
                resourceKey += "_" + context;
            }

            return LantavoLocalization.GetLocalizedObject(culture, resourceKey, null) as string ?? value.ToString();
        }

        /// <summary>
        /// The localized labels of all single flags set in a flags value, joined by ", " (empty for none).
        /// </summary>
        public static string GetLocalizedStringForFlagsEnum(this CultureInfo culture, Enum flags)
        {
            if (flags == null)
            {
                return string.Empty;
            }

            IEnumerable<Enum> setFlags = Enum.GetValues(flags.GetType()).Cast<Enum>()
                .Where(flag => IsSingleFlag(Convert.ToInt64(flag, CultureInfo.InvariantCulture)) && flags.HasFlag(flag));
            return string.Join(", ", setFlags.Select(flag => culture.GetLocalizedStringForEnum(flag, LantavoLocalizationPurpose.Label)));
        }

        /// <summary>
        /// The localized text of a button for the purpose (and context).
        /// </summary>
        public static string GetLocalizedStringForButton(this CultureInfo culture, LantavoLocalizationButton button, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context = LantavoLocalizationContext.Default)
        {
            return culture.GetLocalizedStringForEnum(button, purpose, context);
        }

        private static bool IsSingleFlag(long bits)
        {
            return bits != 0 && (bits & (bits - 1)) == 0;
        }

        /// <summary>
        /// string.Format with the culture.
        /// </summary>
        public static string Format(this CultureInfo culture, string format, params object[] args)
        {
            return string.Format(culture, format ?? string.Empty, args);
        }
    }
}
