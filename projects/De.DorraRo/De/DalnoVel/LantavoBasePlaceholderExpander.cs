using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace De.DalnoVel
{
    using De.DorraRo;
    using De.DorraRo.Localization;
    using De.DorraRo.Model;
    using De.Lantavo.Printer;

    /// <summary>
    /// Implements base capabilities of an placeholder expander.
    /// </summary>
    public abstract class LantavoBasePlaceholderExpander
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoBasePlaceholderExpander" /> class.
        /// </summary>
        /// <param name="printer">The printer.</param>
        /// <param name="networkSetting">The printer's network setting.</param>
        /// <param name="jobData">The job data.</param>
        /// <param name="scanCounter">The scan counter.</param>
        /// <param name="currentCulture">The current culture.</param>
        protected LantavoBasePlaceholderExpander(LantavoInstalledPrinter printer, LantavoNetworkSetting networkSetting, ILantavoBasicJobData jobData, LantavoScanCounter scanCounter, CultureInfo currentCulture)
        {
            // Only the culture is required; printer, network setting, job data and scan counter
            // may be null, and the placeholders that depend on them are then left out.
            if (currentCulture == null)
            {
                throw new ArgumentNullException("currentCulture");
            }

            this.Printer = printer;
            this.NetworkSetting = networkSetting;
            this.JobData = jobData;
            this.CurrentCulture = currentCulture;
            this.ScanCounter = scanCounter;

            // This dictionary is filled lazily on the first ExpandText call and then reused, so
            // its values reflect that first call.
            this.ExpandedPlaceholders = new System.Collections.Generic.Dictionary<String, String>();
        }

        /// <summary>
        /// Gets the printer used by the expander.
        /// </summary>
        /// <value>The printer.</value>
        protected LantavoInstalledPrinter Printer
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets basic information about the job. This includes the id and the job owner.
        /// </summary>
        /// <value>The job data.</value>
        protected ILantavoBasicJobData JobData
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the network setting.
        /// </summary>
        /// <value>The network setting.</value>
        protected LantavoNetworkSetting NetworkSetting
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the expanded placeholders. This includes all expanded placeholders of this instance.
        /// </summary>
        /// <value>The expanded placeholders.</value>
        protected Dictionary<String, String> ExpandedPlaceholders
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the culture the expander uses to expand the placeholders.
        /// </summary>
        /// <value>The current culture.</value>
        protected CultureInfo CurrentCulture
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the scan counter used by the expander.
        /// </summary>
        /// <value>The scan counter.</value>
        /// <remarks>
        /// If this value is <c>null</c>, the LantavoScanCounter part of this expander is disabled.
        /// </remarks>
        protected LantavoScanCounter ScanCounter
        {
            get;
            private set;
        }

        /// <summary>
        /// Converts a meter unit constant to its string representation
        /// </summary>
        /// <param name="value">The value to be converted.</param>
        /// <returns>The <see cref="String"/> representation of the <paramref name="value"/> </returns>
        private static String MeterUnitToString(Int64 value)
        {
            // A unit code not handled below maps to an empty symbol, never an exception; codes 5
            // to 7 and above 9 give empty.
            var returnValue = String.Empty;
            switch (value)
            {
                case 0:
                    {
                        returnValue = DorraRoResource.Units_Meter_UnitSymbol;
                    }

                    break;
                case 1:
                    {
                        returnValue = DorraRoResource.Units_Decimeter_UnitSymbol;
                    }

                    break;
                case 2:
                    {
                        returnValue = DorraRoResource.Units_SquareMeter_UnitSymbol;
                    }

                    break;
                case 3:
                    {
                        returnValue = DorraRoResource.Units_SquareDecimeter_UnitSymbol;
                    }

                    break;
                case 4:
                    {
                        returnValue = DorraRoResource.Units_NumberOf_UnitSymbol;
                    }

                    break;
                case 8:
                    {
                        returnValue = DorraRoResource.Units_Feet_UnitSymbol;
                    }

                    break;
                case 9:
                    {
                        returnValue = DorraRoResource.Units_SquareFeet_UnitSymbol;
                    }

                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Performs a special replacement of the given text by searching for given variable and 
        /// parameter options to generate a DateTime formatted string.
        /// </summary>
        /// <param name="text">The text to search in.</param>
        /// <param name="variable">The variable name.</param>
        /// <param name="value">The value.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The formatted text.</returns>
        private static String FormattedDateTimeReplacement(String text, String variable, DateTime value, IFormatProvider culture)
        {
            String result = text;

            // The variable is not regex-escaped, so placeholder names are expected to contain no
            // regex metacharacters. This matches "{Name:format}", where the format runs up to the
            // first closing brace.
            var regex = new Regex("{" + variable + ":[^}]*}");
            var matches = regex.Matches(text);
            foreach (var match in matches)
            {
                // The prefix and trailing brace are stripped to get the format. Example:
                // "{Date:yyyy-MM}" gives the format "yyyy-MM".
                var format = match.ToString().Replace("{" + variable + ":", string.Empty);
                format = format.Remove(format.Length - 1); // remove "}"
                // An invalid custom format string throws FormatException out of ExpandText.
                result = result.Replace(match.ToString(), value.ToString(format, culture));
            }

            return result;
        }

        /// <summary>
        /// Fills the placeholder expansion dictionary.
        /// </summary>
        /// <remarks>
        /// This method was designed to be overridable to allow inherited classes to add more specialized placeholders.
        /// But the overriding method should call this method independent of its additions. 
        /// </remarks>
        /// <param name="dateTimeNow">The date time now.</param>
        protected virtual void FillPlaceholderExpansion(DateTime dateTimeNow)
        {
            if (this.Printer != null)
            {
                // PrinterStateInfo and PrinterSpecific are dereferenced without null checks; only
                // ProductInfo and the open API object are checked.
                var printerOpenApi = this.Printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi;

                this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_PrinterName_Name] = this.Printer.DisplayName;
                if (this.Printer.PrinterStateInfo.ProductInfo != null)
                {
                    this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_PrinterSerialNumber_Name] = this.Printer.PrinterStateInfo.ProductInfo.SerialNumber;
                }

                if (printerOpenApi != null)
                {
                    // Counter values are formatted with the expander's culture, so digit grouping
                    // follows the user's regional setting.
                    this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_CounterA_Name] = printerOpenApi.Counter.CounterA.Value.ToString(this.CurrentCulture);
                    this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_CounterB_Name] = printerOpenApi.Counter.CounterB.Value.ToString(this.CurrentCulture);
                    this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_CounterC_Name] = printerOpenApi.Counter.CounterC.Value.ToString(this.CurrentCulture);
                    this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_CounterD_Name] = printerOpenApi.Counter.CounterD.Value.ToString(this.CurrentCulture);
                    this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_CounterE_Name] = printerOpenApi.Counter.CounterE.Value.ToString(this.CurrentCulture);
                    this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_CounterF_Name] = printerOpenApi.Counter.CounterF.Value.ToString(this.CurrentCulture);
                    this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_CounterG_Name] = printerOpenApi.Counter.CounterG.Value.ToString(this.CurrentCulture);

                    this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_CounterAUnit_Name] = MeterUnitToString(printerOpenApi.Counter.CounterA.Unit);
                    this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_CounterBUnit_Name] = MeterUnitToString(printerOpenApi.Counter.CounterB.Unit);
                    this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_CounterCUnit_Name] = MeterUnitToString(printerOpenApi.Counter.CounterC.Unit);
                    this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_CounterDUnit_Name] = MeterUnitToString(printerOpenApi.Counter.CounterD.Unit);
                    this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_CounterEUnit_Name] = MeterUnitToString(printerOpenApi.Counter.CounterE.Unit);
                    this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_CounterFUnit_Name] = MeterUnitToString(printerOpenApi.Counter.CounterF.Unit);
                    this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_CounterGUnit_Name] = MeterUnitToString(printerOpenApi.Counter.CounterG.Unit);

                    this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_TotalRun_Name] = printerOpenApi.Counter.TotalCounter.ToString(this.CurrentCulture);
                }
            }

            if (this.NetworkSetting != null)
            {
                this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_PrinterIp_Name] = this.NetworkSetting.IpAddress;
            }

            if (this.ScanCounter != null)
            {
                this.ExpandedPlaceholders[DorraRoResource.NotificationPlaceholder_ScanCount_Name] = this.ScanCounter.Count.ToString(this.CurrentCulture);

                // The scan length is shown in the culture's fallback unit system and converted
                // from the standard unit of RunLength.
                var us = LantavoConversion.GetFallbackSystem(this.CurrentCulture);
                this.ExpandedPlaceholders[DorraRoResource.NotificationPlaceholder_ScanLength_Name] = us.Length.MakeValueStringFromStandard(this.ScanCounter.RunLength, false, this.CurrentCulture);
            }

            // These three entries cover the plain placeholder forms; the forms with a format are
            // handled after replacement in ExpandText.
            this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_DateTime_Name] = dateTimeNow.ToString(this.CurrentCulture.DateTimeFormat.FullDateTimePattern, this.CurrentCulture);
            this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_CurrentDate_Name] = dateTimeNow.ToString(this.CurrentCulture.DateTimeFormat.ShortDatePattern, this.CurrentCulture);
            this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_CurrentTime_Name] = dateTimeNow.ToString(this.CurrentCulture.DateTimeFormat.ShortTimePattern, this.CurrentCulture);

            if (this.JobData != null)
            {
                this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_JobTicket_Name] = this.JobData.Id.ToString(this.CurrentCulture);
                this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_JobUser_Name] = this.JobData.JobOwner;
                this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_AccountingTagOne_Name] = this.JobData.AccountingProject;
                this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_AccountingTagTwo_Name] = this.JobData.AccountingDepartment;

                // add some backup values for the sake of migrating old data
                this.ExpandedPlaceholders[DorraRoResource.LegacyPlaceholder_UserName_Name] = this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_JobUser_Name];
                // Legacy names take their values from the current entries, so they must be filled
                // after those entries are.
                this.ExpandedPlaceholders[DorraRoResource.LegacyPlaceholder_JobNumber_Name] = this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_AccountingTagOne_Name];
                this.ExpandedPlaceholders[DorraRoResource.LegacyPlaceholder_JobDescription_Name] = this.ExpandedPlaceholders[DorraRoResource.CommonPlaceholder_AccountingTagTwo_Name];
                this.ExpandedPlaceholders[DorraRoResource.LegacyPlaceholder_Debug_Name] = string.Empty;
            }
        }

        /// <summary>
        /// Expands the text by replacing placeholders with its values.
        /// </summary>
        /// <param name="text">The text to be expanded.</param>
        /// <returns>The expanded text.</returns>
        public String ExpandText(String text)
        {
            // A single timestamp is used for both the dictionary fill and the formatted
            // replacements, so all date values in one call agree. Later calls reuse the stored
            // plain values but format the new time.
            var dateTimeNow = DateTime.Now;

            // check if the expanded placeholders dictionary needs to be filled
            if (!this.ExpandedPlaceholders.Any())
            {
                // The fill happens only while the dictionary is empty, so an override that adds
                // entries without calling the base method still stops the base values from ever
                // being added.
                this.FillPlaceholderExpansion(dateTimeNow);
            }

            var result = text;
            foreach (var placeholder in this.ExpandedPlaceholders)
            {
                // A null text throws here, and a null placeholder value replaces its placeholder
                // with an empty string.
                result = result.Replace("{" + placeholder.Key + "}", placeholder.Value);
            }

            // replace global placeholder for current date with user's regional setting
            result = FormattedDateTimeReplacement(result, DorraRoResource.CommonPlaceholder_DateTime_Name, dateTimeNow, this.CurrentCulture);
            // Formatted replacements run after plain ones because "{Name}" would not match
            // "{Name:format}" anyway, and this way the plain values are never parsed as format
            // patterns.
            result = FormattedDateTimeReplacement(result, DorraRoResource.CommonPlaceholder_CurrentDate_Name, dateTimeNow, this.CurrentCulture);
            result = FormattedDateTimeReplacement(result, DorraRoResource.CommonPlaceholder_CurrentTime_Name, dateTimeNow, this.CurrentCulture);

            return result;
        }
    }
}
