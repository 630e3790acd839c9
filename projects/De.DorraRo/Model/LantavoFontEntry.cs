using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A font that stamps can use. A font string names the font and may add its typeface
    /// properties after <see cref="FONT_PROPERTIES_DELIMITER"/>.
    /// </summary>
    [DataContract]
    public class LantavoFontEntry : LantavoListEntry
    {
        /// <summary>
        /// Separates the name from the properties in a font string, and the typefaces in
        /// <see cref="FontProperties"/>.
        /// </summary>
        public const string FONT_PROPERTIES_DELIMITER = "|";

        private string _name;
        private string _fontProperties;
        private LantavoFontSource _fontSource;

        [DataMember]
        public string Name
        {
            get { return this._name; }
            set { this.SetField(ref this._name, value); }
        }

        /// <summary>
        /// The typefaces of the font (weight, style and stretch each), separated by
        /// <see cref="FONT_PROPERTIES_DELIMITER"/>.
        /// </summary>
        [DataMember]
        public string FontProperties
        {
            get { return this._fontProperties; }
            set { this.SetField(ref this._fontProperties, value); }
        }

        [DataMember]
        public LantavoFontSource FontSource
        {
            get { return this._fontSource; }
            set { this.SetField(ref this._fontSource, value); }
        }

        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var font = other as LantavoFontEntry;
            if (font != null)
            {
                this.Name = font.Name;
                this.FontProperties = font.FontProperties;
                this.FontSource = font.FontSource;
            }
        }

        /// <summary>
        /// True when the other entry describes the same font under the same display name.
        /// </summary>
        public bool ContentEquals(LantavoFontEntry other)
        {
            return other != null
                && string.Equals(this.DisplayName, other.DisplayName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(this.FontProperties ?? string.Empty, other.FontProperties ?? string.Empty, StringComparison.Ordinal)
                && this.FontSource == other.FontSource;
        }

        /// <summary>
        /// Splits a font string into its name (Item2) and properties (Item3); Item1 is false for a
        /// string without a name.
        /// </summary>
        public static Tuple<bool, string, string> ParseFontString(string fontString)
        {
            if (string.IsNullOrWhiteSpace(fontString))
                return Tuple.Create(false, (string)null, (string)null);
            int index = fontString.IndexOf(FONT_PROPERTIES_DELIMITER, StringComparison.Ordinal);
            string name = (index < 0 ? fontString : fontString.Substring(0, index)).Trim();
            string properties = index < 0 ? string.Empty : fontString.Substring(index + FONT_PROPERTIES_DELIMITER.Length).Trim();
            return Tuple.Create(name.Length > 0, name, properties);
        }

        /// <summary>
        /// True when the entry is the font of that name (case ignored) and, where properties are
        /// given, has a typeface with them.
        /// </summary>
        public static bool IsFontIdentical(LantavoFontEntry fontEntry, string name, string properties)
        {
            if (fontEntry == null || string.IsNullOrWhiteSpace(name))
                return false;
            if (!string.Equals(fontEntry.Name ?? fontEntry.DisplayName, name, StringComparison.OrdinalIgnoreCase))
                return false;
            if (string.IsNullOrEmpty(properties))
                return true;
            return Array.IndexOf((fontEntry.FontProperties ?? string.Empty).Split(new[] { FONT_PROPERTIES_DELIMITER }, StringSplitOptions.None), properties) >= 0;
        }
    }
}
