/*
 * Reads print accounting logs and totals printed area per coverage tier.
 * RetrieveAccountingTierInfo collects files from the working directory, filtered by the month in
 * their names, and from StatInfoDirectory. It keeps the .log files whose names begin with "color"
 * or "mono", parses each one's CSV rows into LantavoPrintAccountingDataEntry objects, and sums
 * area for each tier. Results are produced per file and per tier and are not merged across files.
 * Parse and IO errors are traced rather than thrown, but a bad year suffix in a file name is not
 * caught.
 */
using De.DorraRo;
using De.DalnoVel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace De.Lantavo.Server {

	public abstract class LantavoAccountingLogManagerPrintBase : LantavoAccountingLogManagerBase {

		/// <summary>
		/// Folder prefix put in front of stat-file names in the display-name half of each tuple
		/// from RetrieveRawLogFiles.
		/// </summary>
		protected const string STAT_INFO_NAME = "StatInfo";

		/// <summary>
		/// When null or empty, RetrieveRawLogFiles lists no stat files.
		/// </summary>
		protected String StatInfoDirectory { get; set; }

		protected LantavoAccountingLogManagerPrintBase(ILantavoUserAccountingManager userAccountingManager)
			:
			base(userAccountingManager) {
		}

		/// <summary>
		/// An empty tiers sequence returns an empty list without touching the file system.
		/// Otherwise the list holds one LantavoAccountingTierInfo per tier for each file that
		/// yields at least one row, in file order.
		/// </summary>
		public IEnumerable<LantavoAccountingTierInfo> RetrieveAccountingTierInfo(DateTime startDate, IEnumerable<LantavoAccountingTierEntry> tiers) {

			List<LantavoAccountingTierInfo> retVal = new List<LantavoAccountingTierInfo>();

			if (tiers.Any()) {
					// The filter tests Item2, the display name, case-insensitively. "Color.LOG"
					// passes, while "color.txt" and "report.log" do not.
					IEnumerable<string> files = RetrieveRawLogFiles(startDate)
					.Where(x => Path.GetExtension(x.Item2).ToLowerInvariant() == ".log"
						&& (x.Item2.ToLowerInvariant().StartsWith("color") || x.Item2.ToLowerInvariant().StartsWith("mono")))
						.Select(x => x.Item1);

				foreach (string s in files) {
					IEnumerable<LantavoPrintAccountingDataEntry> accountingData = ReadAccountingFile(s);
					var accountingTierInfo = CreateTieredAccountingData(accountingData, tiers);
					
					retVal.AddRange(accountingTierInfo);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns (full path, display name) pairs. Working-directory files are date-filtered,
		/// while stat files are listed without a date check. Directory.GetFiles lists only the top
		/// level and throws if the directory does not exist.
		/// </summary>
		[LantavoTraceEntryExit()]
		protected IEnumerable<Tuple<string, string>> RetrieveRawLogFiles(DateTime startDate) {
			List<Tuple<string, string>> retVal = new List<Tuple<string, string>>();
			
			List<string> files = null;

			//grab files in working dir
			if (!string.IsNullOrEmpty(WorkingDirectory)) {
				files = Directory.GetFiles(WorkingDirectory).ToList();

				files = FilterFilesByDate(files, startDate);

				files.ForEach(x => retVal.Add(new Tuple<string, string>(x, Path.GetFileName(x))));
			}
			
			//retrieve stat files
			if (!String.IsNullOrEmpty(StatInfoDirectory)) {
				files = Directory.GetFiles(StatInfoDirectory).ToList();

				// Display names of stat files become "StatInfo" joined with the file name by the
				// platform's path separator.
				files.ForEach(x => retVal.Add(new Tuple<string, string>(x, Path.Combine(STAT_INFO_NAME, Path.GetFileName(x)))));
			}

			return retVal;
		}

		/// <summary>
		/// reads the print accounting file, and returns the parsed accounting data
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		private static IEnumerable<LantavoPrintAccountingDataEntry> ReadAccountingFile(string filename) {

			List<LantavoPrintAccountingDataEntry> resultList = new List<LantavoPrintAccountingDataEntry>();

			try {
				// CsvHelper reads the file without a header row here, so every column is taken by
				// its fixed position; a row with too few fields or an unparsable number is skipped.
				using (CsvHelper.CsvReader csvReader = new CsvHelper.CsvReader(new StreamReader(filename))) {
					// Fields are split on commas, with a double quote as the escape character.
					csvReader.Parser.Configuration.Delimiter = ",";
					csvReader.Parser.Configuration.Escape = '"';

					while (csvReader.Read()) {
						try {
							LantavoPrintAccountingDataEntry result = new LantavoPrintAccountingDataEntry() {
								JobName = csvReader.GetField(0),
								PageNumber = csvReader.GetField<int>(1),
								TotalPageNumber = csvReader.GetField<int>(2),
								SetNumber = csvReader.GetField<int>(3),
								TotalSetNumber = csvReader.GetField<int>(4),
								UserName = csvReader.GetField(5),
								JobNumber = csvReader.GetField(6),
								Description = csvReader.GetField(7),
								FileName = csvReader.GetField(8),
								MediaName = csvReader.GetField(16),
								MediaType = csvReader.GetField<int>(17),
								SubMediaType = csvReader.GetField<int>(18),
								PageSize = csvReader.GetField(20),
								GraphicsMode = csvReader.GetField(31),
								QualityMode = csvReader.GetField(32),
								Sender = csvReader.GetField(35),
								PresetName = csvReader.GetField(36)
							};

							//Create the original size
							result.OriginalSize = new DorraRo.Model.LantavoPixelSize();
							// These conversions use the invariant culture, so decimals must use
							// '.' whatever the server locale is. A failure here skips the whole
							// row through the inner catch.
							result.OriginalSize.Width = Convert.ToInt64(csvReader.GetField(9), System.Globalization.CultureInfo.InvariantCulture);
							result.OriginalSize.Height = Convert.ToInt64(csvReader.GetField(10), System.Globalization.CultureInfo.InvariantCulture);
							result.OriginalResolution = new DorraRo.Model.LantavoResolution(Convert.ToDouble(csvReader.GetField(11), System.Globalization.CultureInfo.InvariantCulture));

							//Creat the print size
							result.PrintSize = new DorraRo.Model.LantavoPixelSize();
							result.PrintSize.Width = Convert.ToInt64(csvReader.GetField(12), System.Globalization.CultureInfo.InvariantCulture);
							result.PrintSize.Height = Convert.ToInt64(csvReader.GetField(13), System.Globalization.CultureInfo.InvariantCulture);
							result.PrintResolution = new DorraRo.Model.LantavoResolution(Convert.ToDouble(csvReader.GetField(14), System.Globalization.CultureInfo.InvariantCulture));

							result.Area = Convert.ToDouble(csvReader.GetField(15), System.Globalization.CultureInfo.InvariantCulture);
							result.RollSize = Convert.ToDouble(csvReader.GetField(19), System.Globalization.CultureInfo.InvariantCulture);
							// Field 22, FinishedAt, is what CreateTieredAccountingData later sorts
							// on to find each file's first and last job.
							result.StartedAt = DateTime.Parse(csvReader.GetField(21), System.Globalization.CultureInfo.InvariantCulture);
							result.FinishedAt = DateTime.Parse(csvReader.GetField(22), System.Globalization.CultureInfo.InvariantCulture);
							result.CoverageCyan = Convert.ToDouble(csvReader.GetField(23), System.Globalization.CultureInfo.InvariantCulture);
							result.CoverageMagenta = Convert.ToDouble(csvReader.GetField(24), System.Globalization.CultureInfo.InvariantCulture);
							result.CoverageYellow = Convert.ToDouble(csvReader.GetField(25), System.Globalization.CultureInfo.InvariantCulture);
							result.CoverageBlack = Convert.ToDouble(csvReader.GetField(26), System.Globalization.CultureInfo.InvariantCulture);
							result.CoverageTotal = Convert.ToDouble(csvReader.GetField(27), System.Globalization.CultureInfo.InvariantCulture);

							// Any positive integer counts as true; zero or a negative value counts
							// as false.
							result.Rotation = csvReader.GetField<int>(28) > 0;
							result.Folding = csvReader.GetField<int>(29) > 0;

							// A code other than "P" or "C" leaves JobType at whatever the new
							// entry already holds.
							switch (csvReader.GetField(30)) {
								case "P":
									result.JobType = DorraRo.LantavoJobTypes.Print;
									break;

								case "C":
									result.JobType = DorraRo.LantavoJobTypes.Copy;
									break;
							}

							switch (csvReader.GetField(33)) {
								case "E":
									result.UnitSystem = DorraRo.LantavoUnitSystem.Imperial;
									break;

								case "M":
									result.UnitSystem = DorraRo.LantavoUnitSystem.Metrical;
									break;
							}

							// An unlisted colour code leaves IsColor and MonochromeColorant
							// untouched. "MONO" maps to black, and the other single-colorant codes
							// map to their own colorant.
							switch (csvReader.GetField(34)) {
								case "COLOR":
									result.IsColor = true;
									break;

								case "MONO":
									result.IsColor = false;
									result.MonochromeColorant = DorraRo.Model.LantavoColorantColor.Black;
									break;

								case "CYAN":
									result.IsColor = false;
									result.MonochromeColorant = DorraRo.Model.LantavoColorantColor.Cyan;
									break;

								case "MAGENTA":
									result.MonochromeColorant = DorraRo.Model.LantavoColorantColor.Magenta;
									result.IsColor = false;
									break;

								case "YELLOW":
									result.IsColor = false;
									result.MonochromeColorant = DorraRo.Model.LantavoColorantColor.Yellow;
									break;
							}
							resultList.Add(result);
						} catch (Exception ex) {
							// A row that cannot be parsed is traced and skipped; the rows after it are still read.
							LantavoTracer.TraceException(ex);
						}
					}
				}
			} catch (Exception ex) {
				// An IO failure is only traced; the rows read before the failure are still returned.
				LantavoTracer.TraceException(ex);
			}
			return resultList;
		}

		/// <summary>
		/// An empty accountingData produces no tier infos at all, so the caller gets nothing for
		/// that file, not zero sums.
		/// </summary>
		private static IEnumerable<LantavoAccountingTierInfo> CreateTieredAccountingData(IEnumerable<LantavoPrintAccountingDataEntry> accountingData, IEnumerable<LantavoAccountingTierEntry> tiers) {
			List<LantavoAccountingTierInfo> retVal = new List<LantavoAccountingTierInfo>();
			
			if (accountingData.Any()) {
				foreach (LantavoAccountingTierEntry tier in tiers) {
					double sum = 0;
					// The date range is taken from all entries, not just matching ones, so every
					// tier of one file carries the same first and last date.
					var sortedData = accountingData.OrderBy(x => x.FinishedAt);
					DateTime firstEntry = sortedData.First().FinishedAt;
					DateTime lastEntry = sortedData.Last().FinishedAt;


					// Each tier scans the full data again, and an entry may count toward more than
					// one tier if the tiers overlap.
					foreach (LantavoPrintAccountingDataEntry entry in accountingData.Where(x => AccountingDataFitsToTier(x, tier))) {

						//convert area to square meter always.
						double multiplier = 1;
						// The divisor is AreaToUnitSystem applied to 1 for the entry's unit
						// system. Each area is divided by it, so entries in different unit systems
						// are summed in one unit.
						multiplier = LantavoAccountingLogManagerBase.AreaToUnitSystem(multiplier, entry.UnitSystem);

						sum += (entry.Area / multiplier);
					}
					retVal.Add(new LantavoAccountingTierInfo(tier, sum, firstEntry, lastEntry));
				}
			}
			return retVal;
		}

		/// <summary>
		/// The lower coverage bound is exclusive and the upper one inclusive. With MinimumCoverage
		/// 0.1 and MaximumCoverage 0.5, a job at 0.1 is excluded and one at 0.5 is included. Jobs
		/// of type None never match.
		/// </summary>
		private static bool AccountingDataFitsToTier(LantavoPrintAccountingDataEntry value, LantavoAccountingTierEntry tier) {
			return value.JobType != DorraRo.LantavoJobTypes.None &&
				value.IsColor == tier.IsColor &&
				value.CoverageTotal > tier.MinimumCoverage &&
				value.CoverageTotal <= tier.MaximumCoverage;
		}

		private List<string> FilterFilesByDate(IEnumerable<string> files, DateTime startDate) {
			List<string> retVal = new List<string>();

			// DateTime.MinValue means no date restriction, and every file is kept.
			if (startDate == DateTime.MinValue) {
				retVal.AddRange(files);
			} else {
				// The cutoff is the first day of startDate's month, so any file stamped with that
				// month or later is kept.
				DateTime startDateMinusOneMonth = new DateTime(startDate.Year, startDate.Month, 1);

				foreach (string s in files) {
					bool addFile = true;
					string fileName = Path.GetFileNameWithoutExtension(s);
					// Names of five characters or fewer cannot hold the month-and-year suffix and
					// are always kept.
					if (fileName.Length > 5) {
						// The last two characters are read as the year and the three before them
						// as a month name matched against MonthNames. A name ending in "Mar"
						// followed by two digits matches only if MonthNames contains the value
						// "Mar".
						string yearString = fileName.Substring(fileName.Length - 2);
						string monthString = fileName.Substring(fileName.Length - 5, 3);
						KeyValuePair<int, string> monthPair = MonthNames.FirstOrDefault(x => x.Value == monthString);

						// A suffix whose month text is not in MonthNames keeps the file.
						if (!monthPair.Equals(default(KeyValuePair<int, string>))) {
							// The two-digit year is added to 2000. A non-numeric year suffix with
							// a recognized month makes Convert.ToInt32 throw, and that exception
							// is not caught here.
							DateTime fileTime = new DateTime(2000 + Convert.ToInt32(yearString), monthPair.Key, 1);

							addFile = fileTime >= startDateMinusOneMonth;
						}
					}

					if (addFile) {
						retVal.Add(s);
					}
				}
			}
			return retVal;
		}

	}
}
