using System;
using System.Globalization;
using System.IO;

namespace De.DalnoVel
{
    using De.DorraRo;
    using De.DorraRo.Model;
    using De.Lantavo.Printer;

    /// <summary>
    /// Expands the placeholders of a stamp text: the common ones and those of the stamped page (page number, source page
    /// number, file name).
    /// </summary>
    public class LantavoStampPlaceholderExpander : LantavoBasePlaceholderExpander
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoStampPlaceholderExpander"/> class for a page of a job.
        /// </summary>
        /// <param name="printer">The printer (may be null).</param>
        /// <param name="networkSetting">The printer's network setting (may be null).</param>
        /// <param name="jobPage">The stamped page (may be null).</param>
        /// <param name="jobData">The job data (may be null).</param>
        /// <param name="scanCounter">The scan counter (may be null).</param>
        /// <param name="currentCulture">The current culture.</param>
        public LantavoStampPlaceholderExpander(LantavoInstalledPrinter printer, LantavoNetworkSetting networkSetting, LantavoJobPage jobPage, ILantavoBasicJobData jobData, LantavoScanCounter scanCounter, CultureInfo currentCulture)
            : base(printer, networkSetting, jobData, scanCounter, currentCulture)
        {
            this.JobPage = jobPage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoStampPlaceholderExpander"/> class for a scanned page
        /// (no job data).
        /// </summary>
        public LantavoStampPlaceholderExpander(LantavoInstalledPrinter printer, LantavoNetworkSetting networkSetting, LantavoJobPage jobPage, LantavoScanCounter scanCounter, CultureInfo currentCulture)
            : this(printer, networkSetting, jobPage, null, scanCounter, currentCulture)
        {
        }

        /// <summary>
        /// Gets the stamped page.
        /// </summary>
        protected LantavoJobPage JobPage
        {
            get;
            private set;
        }

        /// <summary>
        /// Adds the page placeholders to the common ones.
        /// </summary>
        protected override void FillPlaceholderExpansion(DateTime dateTimeNow)
        {
            base.FillPlaceholderExpansion(dateTimeNow);
            if (this.JobPage != null)
            {
                this.ExpandedPlaceholders[DorraRoResource.StampPlaceholder_PageNumber_Name] = this.JobPage.DisplayNumber.ToString(this.CurrentCulture);
                this.ExpandedPlaceholders[DorraRoResource.StampPlaceholder_SourcePageNumber_Name] = (this.JobPage.PageIndex + 1).ToString(this.CurrentCulture);
                var jobFile = this.JobPage.JobFile;
                this.ExpandedPlaceholders[DorraRoResource.StampPlaceholder_FileName_Name] = jobFile == null ? string.Empty : Path.GetFileName(jobFile.OriginalFileName ?? jobFile.DisplayName ?? string.Empty);
            }
        }
    }
}
