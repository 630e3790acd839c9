/*
 * Adds notification-specific placeholders to those the base expander fills: the dealer name and
 * phone, one line per accounting tier with its area, and a localized event message. Both
 * constructors end in the second one, which hands job and printer data to the base class and keeps
 * the dealer, notification and tier arguments in fields. Those fields are only read when
 * FillPlaceholderExpansion runs. That method runs the base fill first and then writes its own
 * entries into ExpandedPlaceholders. GetEventMessage turns the notification flags and the data
 * value into text.
 */
using De.DorraRo;
using De.DalnoVel;
using De.DorraRo.Localization;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace De.Lantavo.Server
{
    /// <summary>
    /// This class extends the placeholders for notification email with ones regarding
    /// the printer.
    /// </summary>
    public class LantavoNotificationPlaceholderExpander : LantavoBasePlaceholderExpander
    {
        /// <summary>
        /// Flag mask tested as mask.HasFlag(_currentNotification), which is true only when every
        /// bit of the notification lies inside the mask. A notification with bits from both masks
        /// therefore matches neither, and the dealer phone placeholder is not written here.
        /// </summary>
        private const LantavoNotificationTypes notificationsUsingDealerSuppliesNumber = LantavoNotificationTypes.PaperEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.WasteFull | LantavoNotificationTypes.WebNearEnd | LantavoNotificationTypes.TonerNearlyEmpty;
        /// <summary>
        /// Checked after the supplies mask, so if a value passed both checks the service number
        /// would be the one kept.
        /// </summary>
        private const LantavoNotificationTypes notificationsUsingDealerServiceNumber = LantavoNotificationTypes.PaperJam | LantavoNotificationTypes.GeneralError | LantavoNotificationTypes.MeterReport | LantavoNotificationTypes.MaintenanceReport;

        #region Private Fields

        /// <summary>
        /// May be null; then neither dealer placeholder is written.
        /// </summary>
        private LantavoDealerInfoSetting _dealerSetting;
        private LantavoNotificationTypes _currentNotification;
        /// <summary>
        /// Its meaning depends on the notification: a colorant cartridge index for toner events, a
        /// format argument for paper empty, and unused otherwise.
        /// </summary>
        private long _currentNotificationData;
        /// <summary>
        /// Null or empty means the tier placeholder is not written at all.
        /// </summary>
        private IEnumerable<LantavoAccountingTierInfo> _totalTieredAccountingInfo;

        #endregion
        
        #region Public Constructors

        /// <summary>
        /// INitializes a new instance of the <see cref="LantavoNotificationPlaceholderExpander"/> class.
        /// Uses a <see cref="LantavoJobItemSubset"/> as the basis for retrieving the job information.
        /// </summary>
        /// <param name="hostPrinter">The optional host printer.</param>
        /// <param name="networkSetting">networkSetting or null.</param>
        /// <param name="jobItemSubset">The job item.</param>
        /// <param name="scanCounter">The scan counter data.</param>
        /// <param name="currentCulture">The current culture.</param>
        public LantavoNotificationPlaceholderExpander(LantavoInstalledPrinter hostPrinter, LantavoNetworkSetting networkSetting, LantavoJobItemSubset jobItemSubset, LantavoScanCounter scanCounter, CultureInfo currentCulture, LantavoDealerInfoSetting dealerSetting, LantavoNotificationTypes currentNotification, IEnumerable<LantavoAccountingTierInfo> totalTieredAccountingInfo, long currentNotificationData)
            : this(hostPrinter, networkSetting, LantavoBasicJobData.Create(jobItemSubset), scanCounter, currentCulture, dealerSetting, currentNotification, totalTieredAccountingInfo, currentNotificationData)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoNotificationPlaceholderExpander"/> class.
        /// Uses a <see cref="ILantavoBasicJobData"/> item as the basis for retrieving the job information.
        /// </summary>
        /// <param name="hostPrinter">The optional host printer.</param>
        /// <param name="networkSetting">networkSetting or null.</param>
        /// <param name="jobData">The actual basic job data.</param>
        /// <param name="scanCounter">The scan counter data.</param>
        /// <param name="currentCulture">The current culture.</param>
        public LantavoNotificationPlaceholderExpander(LantavoInstalledPrinter hostPrinter, LantavoNetworkSetting networkSetting, ILantavoBasicJobData jobData, LantavoScanCounter scanCounter, CultureInfo currentCulture, LantavoDealerInfoSetting dealerSetting, LantavoNotificationTypes currentNotification, IEnumerable<LantavoAccountingTierInfo> totalTieredAccountingInfo, long currentNotificationData)
            : base(hostPrinter, networkSetting, jobData, scanCounter, currentCulture)
           
        {
            // Stored as given without checks; every null case is handled in
            // FillPlaceholderExpansion.
            _dealerSetting = dealerSetting;
            _currentNotification = currentNotification;
            _currentNotificationData = currentNotificationData;
            _totalTieredAccountingInfo = totalTieredAccountingInfo;
        }

        #endregion
        
        #region Overrides
        /// <summary>
        /// Tests the flags in a fixed order and returns on the first match, so a value holding both
        /// MeterReport and PaperJam yields only the meter report text. Returns an empty string when
        /// none of the tested flags is set.
        /// </summary>
        private string GetEventMessage(LantavoNotificationTypes notificationType, long value)
        {
           if (notificationType.HasFlag(LantavoNotificationTypes.MeterReport)) return LantavoLocalizationExtensions.GetLocalizedStringForKey(CurrentCulture, "NotificationTypes_MeterReport_Text");
            if (notificationType.HasFlag(LantavoNotificationTypes.MaintenanceReport)) return LantavoLocalizationExtensions.GetLocalizedStringForKey(CurrentCulture, "NotificationTypes_MaintenanceReport_Text");
            if (notificationType.HasFlag(LantavoNotificationTypes.JobReceived)) return LantavoLocalizationExtensions.GetLocalizedStringForKey(CurrentCulture, "NotificationTypes_JobReceived_Text");
            if (notificationType.HasFlag(LantavoNotificationTypes.JobDone)) return LantavoLocalizationExtensions.GetLocalizedStringForKey(CurrentCulture, "NotificationTypes_JobDone_Text");
            if (notificationType.HasFlag(LantavoNotificationTypes.JobError)) return LantavoLocalizationExtensions.GetLocalizedStringForKey(CurrentCulture, "NotificationTypes_JobError_Text");
            if (notificationType.HasFlag(LantavoNotificationTypes.PaperJam))  return LantavoLocalizationExtensions.GetLocalizedStringForKey(CurrentCulture, "NotificationTypes_PaperJam_Text");
            if (notificationType.HasFlag(LantavoNotificationTypes.WasteFull)) return LantavoLocalizationExtensions.GetLocalizedStringForKey(CurrentCulture, "NotificationTypes_WasteFull_Text");
            if (notificationType.HasFlag(LantavoNotificationTypes.WebNearEnd)) return LantavoLocalizationExtensions.GetLocalizedStringForKey(CurrentCulture, "NotificationTypes_WebNearEnd_Text");
            // Builds a detail text from the printer state: Open API error and door-open codes
            // first, otherwise the localized names of the State.Errors flags.
            if (notificationType.HasFlag(LantavoNotificationTypes.GeneralError))
            {
                var errorStrings = new List<string>();
                string concatenatedLocalizedErrors = string.Empty;
                var printer = Printer;
                if (printer != null)
                {
                    // Any missing level in this chain gives null, and the Open API codes are then
                    // skipped.
                    var openApiState = printer?.PrinterStateInfo?.PrinterSpecific?.PrinterStatePrinterSpecificOpenApi?.Status;
                    if (openApiState != null)
                    {
                        DorraRoExtensions.AddLocalizedOpenApiCodeMessage(CurrentCulture, errorStrings, openApiState.CodeError, 'E');
                        DorraRoExtensions.AddLocalizedOpenApiCodeMessage(CurrentCulture, errorStrings, openApiState.CodeDoorOpen, 'U', true, "_EditorString_PrinterStatus");
                    }
                    // Several Open API messages are joined with ", "; the State.Errors fallback is
                    // used only when none were added.
                    if (errorStrings.Any())
                        concatenatedLocalizedErrors = string.Join(", ", errorStrings);
                    else if (printer.PrinterStateInfo?.State != null)
                        concatenatedLocalizedErrors = LantavoLocalizationExtensions.GetLocalizedStringForFlagsEnum(CurrentCulture, printer.PrinterStateInfo.State.Errors);
                }
                if (string.IsNullOrWhiteSpace(concatenatedLocalizedErrors))
                    return LantavoLocalizationExtensions.GetLocalizedStringForFormatKey(CurrentCulture, "_EditorText_NotificationGeneralErrorDetails", concatenatedLocalizedErrors);
                else
                    return $"{LantavoLocalizationExtensions.GetLocalizedStringForKey(CurrentCulture, "NotificationTypes_GeneralError_Text")} {concatenatedLocalizedErrors}";
            }
            // Both toner flags share the lookup of the cartridge name; with no printer the name
            // stays empty.
            if (notificationType.HasFlag(LantavoNotificationTypes.TonerEmpty) || notificationType.HasFlag(LantavoNotificationTypes.TonerNearlyEmpty))
            {
                var colorName = string.Empty;
                if (Printer != null)
                {
                    // Matches the data value against the cartridge Index, e.g. value 2 picks the
                    // cartridge with Index 2; when none matches, the localized unknown-toner text
                    // is used.
                    var colorant = Printer.PrinterStateInfo.ColorantCartridges.FirstOrDefault(x => x.Index == value);
                    if (colorant != null)
                        colorName = colorant.Name;
                    else
                        colorName = LantavoLocalizationExtensions.GetLocalizedStringForKey(CurrentCulture, "NotificationTypes_TonerNameUnknown_Text");
                }

                // TonerEmpty is tested first, so when both toner flags are set the empty text
                // wins.
                if (notificationType.HasFlag(LantavoNotificationTypes.TonerEmpty))
                    return LantavoLocalizationExtensions.GetLocalizedStringForFormatKey(CurrentCulture, "NotificationTypes_TonerEmpty_Text", colorName);
                else
                    return LantavoLocalizationExtensions.GetLocalizedStringForFormatKey(CurrentCulture, "NotificationTypes_TonerNearlyEmpty_Text", colorName);
            }
            // The raw data value is passed as the format argument.
            if (notificationType.HasFlag(LantavoNotificationTypes.PaperEmpty))
                return LantavoLocalizationExtensions.GetLocalizedStringForFormatKey(CurrentCulture, "NotificationTypes_MediaEmpty_Text", value);
            return string.Empty;
        }
        /// <summary>
        /// The base fill runs first. Entries written afterwards replace any value the base stored
        /// under the same key.
        /// </summary>
        protected override void FillPlaceholderExpansion(DateTime dateTimeNow)
        {
            base.FillPlaceholderExpansion(dateTimeNow);
            if (_dealerSetting != null)
            {
                ExpandedPlaceholders[DorraRoResource.NotificationPlaceholder_DealerName_Name] = _dealerSetting.Name;

                // The phone placeholder is only set when the notification falls entirely within
                // one mask.
                if (notificationsUsingDealerSuppliesNumber.HasFlag(_currentNotification))
                    ExpandedPlaceholders[DorraRoResource.NotificationPlaceholder_DealerPhone_Name] = _dealerSetting.SuppliesNumber;
                if (notificationsUsingDealerServiceNumber.HasFlag(_currentNotification))
                    ExpandedPlaceholders[DorraRoResource.NotificationPlaceholder_DealerPhone_Name] = _dealerSetting.ServiceNumber;
            }
            if (_totalTieredAccountingInfo != null && _totalTieredAccountingInfo.Any())
            {
                var tierInfoBuilder = new StringBuilder();
                foreach (var tierInfo in _totalTieredAccountingInfo)
                {
                    // Starts from the unit system for the culture; with an installed printer it is
                    // replaced by the first available system whose IsImperial is the opposite of
                    // the printer's IsMetric.
                    var fallBackSystem = LantavoConversion.GetFallbackSystem(CurrentCulture);
                    //if the printer ist installed, we create a SPC specific system here (because it employs area unit conversion)
                    if (Printer != null)
                    {
                        fallBackSystem = LantavoConversion.AvailableSystems.FirstOrDefault(x => x.IsImperial == !Printer.IsMetric);
                    }
                    // One line per tier, "name: area". The area is multiplied by 1000 * 1000
                    // before conversion, e.g. 1.5 becomes 1,500,000 standard units.
                    tierInfoBuilder.AppendLine(string.Format(CurrentCulture, "{0}: {1}",
                                                             tierInfo.TierEntry.DisplayName,
                                                             fallBackSystem.Area.MakeValueStringFromStandard(tierInfo.Area * 1000 * 1000, false, CurrentCulture)
                                                             ));
                }
                // Each tier ends with a line break from AppendLine, including the last one.
                ExpandedPlaceholders[DorraRoResource.NotificationPlaceholder_TierInfo_Name] = tierInfoBuilder.ToString();
            }
            // Always written, even when GetEventMessage returns an empty string, so the
            // placeholder never keeps an earlier value.
            ExpandedPlaceholders[DorraRoResource.NotificationPlaceholder_EventMessage_Name] = GetEventMessage(_currentNotification, _currentNotificationData);
        }
        #endregion

    }
}
