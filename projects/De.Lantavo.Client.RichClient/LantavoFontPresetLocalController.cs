/*
 * Keeps a list of the fonts installed in Windows so that a font name can be checked against it,
 * and makes this instance the font preset provider. The constructor fills LocalFonts
 * synchronously. For each system font family it builds a property string from the family's
 * typefaces and adds an entry, unless an entry with the same display name already exists.
 * CheckIfGSRelatedFontIsInstalledLocally may only be called after that fill has finished. It
 * parses the requested name, then looks for a match among active entries sourced from GettingStar
 * or among local entries sourced from Windows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient
{
    public class LantavoFontPresetLocalController : LantavoFontPresetController
    {
        /// <summary>
        /// True only once the system font loop has finished; the async fill clears it first, so a
        /// check made while the list is being refilled throws instead of reading a partial list.
        /// </summary>
        private bool _isLocalFontsInitialized;

        public List<LantavoFontEntry> LocalFonts { get; } = new List<LantavoFontEntry>();

        public LantavoFontPresetLocalController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController, providers)
        {
            if (providers == null)
            {
                throw new ArgumentNullException("providers");
            }

            // Makes this instance the font preset provider on the shared providers object; the
            // null check above guards this dereference.
            providers.FontPresetProvider = this;
            // Runs synchronously, so construction waits until every installed family has been
            // enumerated; the bool result is discarded here.
            AddSystemFontFamiliesToLocalFonts();
        }

        /// <summary>
        /// Throws if the local list is not filled yet, or if the name is null or blank. Returns
        /// false when the name cannot be parsed. Otherwise returns true if either list holds an
        /// entry that IsFontIdentical matches with the two parsed parts.
        /// </summary>
        public override bool CheckIfGSRelatedFontIsInstalledLocally(string fontName)
        {
            if (_isLocalFontsInitialized == false)
            {
                throw new InvalidOperationException("Local font list not initialized");
            }
            if (fontName == null)
            {
                throw new ArgumentNullException("fontName");
            }
            if (string.IsNullOrWhiteSpace(fontName))
            {
                throw new ArgumentException("Unexpected empty font name!", "fontName");
            }

            var parseFontStringResult = LantavoFontEntry.ParseFontString(fontName);
            if (parseFontStringResult.Item1)
            {
                return
                    ActiveListEntries.FirstOrDefault(
                        x =>
                            (x.FontSource == LantavoFontSource.GettingStar)
                            && LantavoFontEntry.IsFontIdentical(x, parseFontStringResult.Item2, parseFontStringResult.Item3)) != null
                    || LocalFonts.FirstOrDefault(
                        x =>
                            (x.FontSource == LantavoFontSource.Windows)
                            && LantavoFontEntry.IsFontIdentical(x, parseFontStringResult.Item2, parseFontStringResult.Item3)) != null;
            }
            return false;
        }

        private Task AddSystemFontFamiliesToLocalFontsAsync()
        {
            // Cleared before the background fill starts, so checks throw until the fill sets it
            // again at its end.
            _isLocalFontsInitialized = false;
            return Task.Run(() => AddSystemFontFamiliesToLocalFonts());
        }

        /// <summary>
        /// Returns true only if every family produced a newly added entry; a blank or duplicate
        /// display name makes AddFontToLocalFonts return null, so the result becomes false while
        /// the loop carries on.
        /// </summary>
        private bool AddSystemFontFamiliesToLocalFonts()
        {
            bool result = true;

            string fontDisplayName;
            string fontProperties;
            foreach (var systemFontFamily in Fonts.SystemFontFamilies)
            {
                // The family's Source serves as both the display name and the name of the entry.
                fontDisplayName = systemFontFamily.Source;
                fontProperties = GetFontProperties(systemFontFamily);
                result &= AddFontToLocalFonts(fontDisplayName, systemFontFamily.Source, fontProperties) != null;
            }

            _isLocalFontsInitialized = true;
            return result;
        }

        /// <summary>
        /// For each typeface it appends its weight, style and stretch text, separated by tabs,
        /// followed by the delimiter. It then cuts off the final delimiter. For two typefaces this
        /// gives "Normal\tNormal\tNormal" + delimiter + "Bold\tItalic\tNormal".
        /// </summary>
        private static string GetFontProperties(FontFamily fontFamily)
        {
            string fontPropertiesResult;
            var fontPropertiesBuilder = new StringBuilder();
            foreach (var familyTypeface in fontFamily.FamilyTypefaces)
            {
                fontPropertiesBuilder.Append(string.Format(CultureInfo.InvariantCulture, "{0}{3}{1}{3}{2}{4}",
                                                           familyTypeface.Weight.ToString(), familyTypeface.Style.ToString(),
                                                           familyTypeface.Stretch.ToString(), '\t',
                                                           LantavoFontEntry.FONT_PROPERTIES_DELIMITER));
            }
            fontPropertiesResult = fontPropertiesBuilder.ToString();
            // An empty builder, meaning a family with no typefaces, yields an empty string;
            // otherwise the Substring removes exactly one trailing delimiter.
            return !string.IsNullOrWhiteSpace(fontPropertiesResult) ? fontPropertiesResult.Substring(0, fontPropertiesResult.Length - LantavoFontEntry.FONT_PROPERTIES_DELIMITER.Length) : string.Empty;
        }



        /// <summary>
        /// Returns the new entry only when it was added. Returns null for a blank display name or
        /// when an entry with the same display name already exists. In that case the first entry is
        /// kept, and a warning is traced if its content differs.
        /// </summary>
        private LantavoFontEntry AddFontToLocalFonts(string fontDisplayName, string name, string fontProperties)
        {
            LantavoFontEntry result = null;
            LantavoFontEntry oldEntry = null;

            if (string.IsNullOrWhiteSpace(fontDisplayName) == false)
            {
                var fontEntry = new LantavoFontEntry
                {
                    Id = 0,
                    DisplayName = fontDisplayName,
                    IsActive = true,
                    TagType = LantavoTagType.System,
                    Name = name,
                    FontProperties = fontProperties,
                    FontSource = LantavoFontSource.Windows
                };
                // Display names are compared ordinally and ignoring case, so "Arial" and "ARIAL"
                // count as the same font.
                oldEntry = LocalFonts.FirstOrDefault(item => string.Compare(fontEntry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) == 0);
                if (oldEntry == null)
                {
                    LocalFonts.Add(fontEntry);
                    result = fontEntry;
                }
                else if (!oldEntry.ContentEquals(fontEntry))
                {
                    LantavoTracer.TraceWarning("Font list-entry with same DisplayName " + fontEntry.DisplayName + " does not match font info!");
                }
            }

            return result;
        }
    }
}
