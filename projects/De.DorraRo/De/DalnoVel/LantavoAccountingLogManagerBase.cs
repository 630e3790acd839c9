namespace De.DalnoVel
{
    using De.DorraRo;
    using De.DorraRo.Model;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    ///     Base of the accounting logs: the monthly log files of the working folder ("ScanLog-Jan24.Log" for scans),
    ///     the user and accounting values of a job and the areas in the current unit system.
    /// </summary>
    public abstract class LantavoAccountingLogManagerBase
    {
    #region Constants

        private const double SquareFeetPerSquareMeter = 10.7639104167097;

        /// <summary>
        ///     The month names of the log file names, by month number.
        /// </summary>
        protected static readonly IReadOnlyDictionary<int, string> MonthNames = new Dictionary<int, string>
        {
            { 1, "Jan" }, { 2, "Feb" }, { 3, "Mar" }, { 4, "Apr" }, { 5, "May" }, { 6, "Jun" },
            { 7, "Jul" }, { 8, "Aug" }, { 9, "Sep" }, { 10, "Oct" }, { 11, "Nov" }, { 12, "Dec" },
        };

    #endregion

    #region Private Fields

        private readonly ILantavoUserAccountingProvider _userAccountingProvider;
        private readonly object _scanLogLock = new object();

    #endregion

    #region Constructors

        protected LantavoAccountingLogManagerBase(ILantavoUserAccountingProvider userAccountingProvider)
        {
            this._userAccountingProvider = userAccountingProvider;
        }

    #endregion

    #region Properties

        /// <summary>
        ///     The folder of the log files.
        /// </summary>
        protected string WorkingDirectory { get; set; }

        /// <summary>
        ///     The unit system areas are logged in.
        /// </summary>
        protected LantavoUnitSystem CurrentUnitSystem { get; set; }

    #endregion

    #region Public Methods

        /// <summary>
        ///     An area in square metres in the given unit system (square feet for imperial).
        /// </summary>
        public static double AreaToUnitSystem(double area, LantavoUnitSystem unitSystem)
        {
            return unitSystem == LantavoUnitSystem.Imperial ? area * SquareFeetPerSquareMeter : area;
        }

        /// <summary>
        ///     Writes one line per scanned file of the job to this month's scan log: user, job number, description,
        ///     file, scan size, area, resolution, colour, destination group and times.
        /// </summary>
        [LantavoTraceEntryExit]
        public void DoScanAccounting(LantavoJobItem jobItem)
        {
            if (jobItem == null) throw new ArgumentNullException("jobItem");

            if (string.IsNullOrEmpty(this.WorkingDirectory))
            {
                LantavoTracer.TraceWarning("No accounting log folder; scan job {0} is not logged.", jobItem.Id);
                return;
            }

            var lines = new List<string>();
            foreach (var jobFile in jobItem.JobFiles.Where(x => x.ScanSetting != null))
            {
                var scanSetting = jobFile.ScanSetting;
                var entry = new LantavoScanAccountingDataEntry();
                this.FillBaseAccountingDataEntry(entry, jobItem);
                var scanSize = scanSetting.ScanSize;
                entry.Area = scanSize != null ? scanSize.Width * scanSize.Height / 1000000.0 : 0.0;
                entry.IsColor = scanSetting.ColorMode == LantavoColorMode.Color;
                entry.FinishedAt = scanSetting.FinishedAt ?? DateTime.Now;
                lines.Add(string.Join(";", new[]
                {
                    jobItem.Id.ToString(CultureInfo.InvariantCulture),
                    entry.UserName,
                    entry.JobNumber,
                    entry.Description,
                    scanSetting.FullFilename,
                    scanSize != null ? scanSize.Width.ToString("F1", CultureInfo.InvariantCulture) : "0",
                    scanSize != null ? scanSize.Height.ToString("F1", CultureInfo.InvariantCulture) : "0",
                    AreaToUnitSystem(entry.Area, entry.UnitSystem).ToString("F7", CultureInfo.InvariantCulture),
                    scanSetting.OutputResolution.ToString(CultureInfo.InvariantCulture),
                    entry.IsColor ? "1" : "0",
                    this.GetMailboxGroup(scanSetting.FileMailboxId).ToString(),
                    entry.StartedAt.ToString("MM/dd/yy HH:mm:ss", CultureInfo.InvariantCulture),
                    entry.FinishedAt.ToString("MM/dd/yy HH:mm:ss", CultureInfo.InvariantCulture),
                }.Select(x => (x ?? string.Empty).Replace(";", ","))));
            }

            if (lines.Count > 0)
            {
                var now = DateTime.Now;
                var filePath = Path.Combine(this.WorkingDirectory, string.Format(CultureInfo.InvariantCulture, "ScanLog-{0}{1:00}.Log", MonthNames[now.Month], now.Year % 100));
                lock (this._scanLogLock)
                {
                    Directory.CreateDirectory(this.WorkingDirectory);
                    File.AppendAllLines(filePath, lines);
                }
            }
        }

    #endregion

    #region Protected Methods

        /// <summary>
        ///     The group of the mailbox a scan was sent to.
        /// </summary>
        protected abstract MidaNorGroup GetMailboxGroup(int mailboxId);

        /// <summary>
        ///     Fills the job's part of an accounting entry: the user (display name, else the sid), the accounting
        ///     values of the first two tags as job number and description, the job type, the submit time and the
        ///     current unit system.
        /// </summary>
        protected void FillBaseAccountingDataEntry(LantavoBaseAccountingDataEntry entry, LantavoJobItem jobItem)
        {
            if (entry == null) throw new ArgumentNullException("entry");
            if (jobItem == null) throw new ArgumentNullException("jobItem");

            var accountingSetting = jobItem.AccountingSetting;
            var userSid = accountingSetting?.UserSid;
            var user = !string.IsNullOrEmpty(userSid) ? this._userAccountingProvider?.GetUserBySid(userSid) : null;
            entry.UserName = user?.DisplayName ?? userSid ?? string.Empty;

            var values = accountingSetting?.AccountingValues ?? new List<LantavoAccountingValue>();
            var tags = this._userAccountingProvider?.Tags?.OrderBy(x => x.Id).ToList() ?? new List<LantavoAccountingTag>();
            entry.JobNumber = tags.Count > 0 ? values.FirstOrDefault(x => x.TagId == tags[0].Id)?.Value : values.ElementAtOrDefault(0)?.Value;
            entry.Description = tags.Count > 1 ? values.FirstOrDefault(x => x.TagId == tags[1].Id)?.Value : values.ElementAtOrDefault(1)?.Value;
            entry.JobType = jobItem.JobType;
            entry.StartedAt = jobItem.LastSubmittedAt;
            entry.UnitSystem = this.CurrentUnitSystem;
        }

    #endregion

    #region Nested Types

        private sealed class LantavoScanAccountingDataEntry : LantavoBaseAccountingDataEntry
        {
        }

    #endregion
    }
}
