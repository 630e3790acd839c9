namespace De.DorraRo.Localization
{
    using System;
    using System.Globalization;

    /// <summary>
    /// A culture that the program offers (one entry of the language choice).
    /// </summary>
    public sealed class LantavoCultureWrapper
    {
        public LantavoCultureWrapper(CultureInfo culture)
        {
            this.Culture = culture ?? throw new ArgumentNullException(nameof(culture));
        }

        /// <summary>
        /// The wrapped culture.
        /// </summary>
        public CultureInfo Culture { get; }

        public override string ToString()
        {
            return this.Culture.NativeName;
        }
    }
}
