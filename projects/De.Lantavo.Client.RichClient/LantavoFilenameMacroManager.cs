using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Localization;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Provides all variables that can be used additionally in the FTP, SMB and local scanning file names.
    /// </summary>
    public class LantavoFilenameMacroManager : ILantavoListEntryProvider<LantavoFilenameMacro>
    {
        /// <summary>
        /// Each placeholder takes the next id, so ids follow insertion order starting at 0.
        /// </summary>
        private int _id;
        private readonly ObservableCollection<LantavoFilenameMacro> _filenameMacros;

        public LantavoFilenameMacroManager()
        {
            // The order of the calls below sets the order of the list and the id of each macro.
            // Inserting a new one in the middle shifts the ids of every later entry.
            _filenameMacros = new ObservableCollection<LantavoFilenameMacro>();

            //day of the week (Monday through Sunday)
            AddFilenamePlaceholder("FilenameMacro_DayOfWeek_Label", "<dddd>");
            //day of the month 01 through 31
            AddFilenamePlaceholder("FilenameMacro_DayTwoDigits_Label", "<dd>");
            //day of the month 1 through 31
            AddFilenamePlaceholder("FilenameMacro_Day_Label", "<%d>");
            //month 01 through 12
            AddFilenamePlaceholder("FilenameMacro_MonthTwoDigits_Label", "<MM>");
            //month 1 through 12
            AddFilenamePlaceholder("FilenameMacro_Month_Label", "<%M>");
            //month as full name (January through December)
            AddFilenamePlaceholder("FilenameMacro_MonthName_Label", "<MMMM>");
            //month as an abbreviation (Jan through Dec)
            AddFilenamePlaceholder("FilenameMacro_MonthNameAbbreviated_Label", "<MMM>");
            //year from 00 through 99
            AddFilenamePlaceholder("FilenameMacro_YearShort_Label", "<yy>");
            //year as four-digit number
            AddFilenamePlaceholder("FilenameMacro_Year_Label", "<yyyy>");
            //hour 00 through 23
            AddFilenamePlaceholder("FilenameMacro_HourTwoDigits_Label", "<HH>");
            //hour 0 through 23
            AddFilenamePlaceholder("FilenameMacro_Hour_Label", "<%H>");
            //minute 00 through 59
            AddFilenamePlaceholder("FilenameMacro_MinuteTwoDigits_Label", "<mm>");
            //designator for before or afternoon
            AddFilenamePlaceholder("FilenameMacro_DayPartDesignator_Label", "<tt>");
        }

        /// <summary>
        /// The tag strings are .NET custom date format specifiers inside angle brackets. A single
        /// specifier such as d carries a "%" so it is read as a custom format rather than a
        /// standard one.
        /// </summary>
        private void AddFilenamePlaceholder(string localizationKey, string macro)
        {
            _filenameMacros.Add(new LantavoFilenameMacro
            {
                Id = this._id,
                IsActive = true,
                TagType = LantavoTagType.Label,
                Macro = macro,
                LocalizationKey = localizationKey,
                DisplayName = LantavoLocalization.GetLocalizedObject(CultureInfo.InvariantCulture, localizationKey, localizationKey) as string
            });
            _id++;
        }

        public ObservableCollection<LantavoFilenameMacro> ActiveListEntries
        {
            get
            {
                return this._filenameMacros;
            }
        }

        public LantavoFilenameMacro FindActiveListEntryById(int id)
        {
            // Every entry is created active, so this currently returns the same result as
            // FindAllListEntryById.
            return this._filenameMacros.FirstOrDefault(x => x.Id == id && x.IsActive);
        }

        public LantavoFilenameMacro FindAllListEntryById(int id)
        {
            return this._filenameMacros.FirstOrDefault(x => x.Id == id);
        }
    }
}
