/*
 * Extension methods that decide which waiting-reason flags a print job carries and which feeders
 * or media sizes of a printer can take the job's output rectangle. CheckWaitingReasons looks at
 * change-type flags and either re-derives printer readiness through CheckIsReadyForPrinting or
 * clears the flags that have gone stale. CheckIsPrintable clears its own flags and then adds them
 * back through the feeder path or the media-size path, followed by an image-length check and a
 * folding check. Every size test subtracts the printer's paper margins and adds a tolerance
 * threshold. The wastage ratio is 1 minus the job width divided by the paper width, and a
 * maximumWastage of 0 or less means no limit. A RequestedFeederMediaSizeId of -1 means the job
 * requested no media size.
 */
using De.DorraRo;
using De.DorraRo.Localization;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Stateless helper class: every method works only on its arguments, and the only side effect
    /// is tracer output.
    /// </summary>
    public static class SelbeVikExtensions
    {
        /// <summary>
        /// Sets the localized DisplayName
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        /// <param name="resourceKey"></param>
        /// <param name="fallbackDisplayName"></param>
        /// <returns></returns>
        public static T SetLocalizedDisplayName<T>(this T instance, string resourceKey, string fallbackDisplayName) where T : ILantavoLocalizedDisplayName
        {
            // T is only constrained to an interface, so for a value-type T this comparison is
            // always false and the check never fires.
            if (instance == null)
                throw new ArgumentNullException("instance");
            
            // The lookup uses the invariant culture, not the caller's UI culture. The `as string`
            // cast turns a resource of any other type into null, which is then handled like a
            // missing resource.
            string displayName = LantavoLocalization.GetLocalizedObject(System.Globalization.CultureInfo.InvariantCulture, resourceKey, fallbackDisplayName) as string;

            // The key is stored even when the lookup gave no string, so the instance records the
            // key it was localized from.
            instance.LocalizationKey = resourceKey;
            // Falls back to the supplied name whenever the lookup result was null or not a string.
            instance.DisplayName = displayName == null ? fallbackDisplayName : displayName;
            // Returns the same instance so the call can be chained after construction.
            return instance;
        }

        /// <summary>
        /// Flags unrelated to the given change types pass through unchanged. Flags tied to a change
        /// are either re-derived, for printer changes, or cleared. This method never re-adds media,
        /// folder, image-length or wastage flags; CheckIsPrintable is what sets them.
        /// </summary>
        public static LantavoWaitingReasons CheckWaitingReasons(this LantavoWaitingReasons initialReasons, LantavoInstalledPrinter printer, LantavoTargetChangeTypes changeType)
        {
            // Assigned on both branches below before any of the clearing steps run.
            LantavoWaitingReasons retVal;

            // States that need to be checked if printer changes
            if (changeType.HasFlag(LantavoTargetChangeTypes.PrinterChanged) ||
                changeType.HasFlag(LantavoTargetChangeTypes.PrinterInformationChanged) ||
                changeType.HasFlag(LantavoTargetChangeTypes.PrinterStatusChanged) ||
                changeType.HasFlag(LantavoTargetChangeTypes.PrinterErrorChanged) ||
                changeType.HasFlag(LantavoTargetChangeTypes.DbPropertyChanged))
            {
                // When DbPropertyChanged is set, a null printer is passed in, so
                // CheckIsReadyForPrinting clears the four printer flags, adds
                // PrinterErrorOrUnavailable and returns. For example, PrinterStatusChanged
                // combined with DbPropertyChanged always yields PrinterErrorOrUnavailable,
                // whatever the printer's real state.
                retVal = initialReasons.CheckIsReadyForPrinting(changeType.HasFlag(LantavoTargetChangeTypes.DbPropertyChanged) ? (LantavoInstalledPrinter)null : printer );

                // While the printer is in error or unavailable, the three media flags are removed,
                // so the job shows the printer reason instead of media reasons.
                // RequestedMediaNotAvailable is dropped here but is kept by the selection-change
                // step below.
                if (retVal.HasFlag(LantavoWaitingReasons.PrinterErrorOrUnavailable))
                    retVal &= ~(LantavoWaitingReasons.RequestedMediaNotAvailable | LantavoWaitingReasons.NoMatchingMediaLoaded | LantavoWaitingReasons.RequestedMediaNotLoaded);
            }
            else 
                retVal = initialReasons;

            // States that need to be checked if printer selection changes
            if (changeType.HasFlag(LantavoTargetChangeTypes.PrinterSelectionChanged))
            {
                // A new printer selection invalidates whether the requested media is present or
                // loaded. NoMatchingMediaLoaded is left as it was.
                retVal &= ~(LantavoWaitingReasons.RequestedMediaNotAvailable | LantavoWaitingReasons.RequestedMediaNotLoaded);
            }
            // States that need to be checked if printerObject state changes
            if (changeType.HasFlag(LantavoTargetChangeTypes.PrinterObjectStateChanged))
            {
                // A change to the job object invalidates the loaded-media flags.
                // RequestedMediaNotAvailable is left as it was.
                retVal &= ~(LantavoWaitingReasons.NoMatchingMediaLoaded | LantavoWaitingReasons.RequestedMediaNotLoaded);
            }

            // Folder state is cleared on a folder change and only comes back when the folding
            // check in CheckIsPrintable runs again.
            if (changeType.HasFlag(LantavoTargetChangeTypes.FolderChanged))
                retVal &= ~LantavoWaitingReasons.PrinterHasNoFolder;

            // The image-length limit comes from the host printer setting, so a change to that
            // setting clears the flag.
            if (changeType.HasFlag(LantavoTargetChangeTypes.HostPrinterSettingChanged))
                retVal &= ~LantavoWaitingReasons.PrinterImageLengthExceeded;

            // A placement change can alter MaximumWastage and the output size, so both
            // size-related flags are cleared.
            if (changeType.HasFlag(LantavoTargetChangeTypes.PlacementChanged))
                retVal &= ~(LantavoWaitingReasons.BeyondWastageLimit | LantavoWaitingReasons.NoMediaSizeFound);

            return retVal;
        }

        /// <summary>
        /// Clears exactly the four printer-state flags and then re-derives each one from the
        /// printer. All other flags in initialReasons are preserved.
        /// </summary>
        public static LantavoWaitingReasons CheckIsReadyForPrinting(this LantavoWaitingReasons initialReasons, LantavoInstalledPrinter printer )
        {
            LantavoWaitingReasons retVal = initialReasons;

            // Show the correct status for job in spooling
            retVal &= ~LantavoWaitingReasons.PrinterErrorOrUnavailable;
            // Clearing first means that a printer which has recovered loses its old flags, since
            // the checks below only ever add flags.
            retVal &= ~LantavoWaitingReasons.PrinterPaused;
            retVal &= ~LantavoWaitingReasons.PrinterInConfiguration;
            retVal &= ~LantavoWaitingReasons.PrinterHoldsJob;

            // A null printer counts as unavailable. Paused, in-configuration and holds-job stay
            // cleared because nothing about them can be known.
            if (printer == null)
            {
                retVal |= LantavoWaitingReasons.PrinterErrorOrUnavailable;
                return retVal;
            }

            // The checks below are independent, so a printer that is unavailable and paused gets
            // both flags.
            if (!printer.IsAvailable)
                retVal |= LantavoWaitingReasons.PrinterErrorOrUnavailable;

            if (printer.IsPaused)
                retVal |= LantavoWaitingReasons.PrinterPaused;

            if (printer.IsInConfiguration)
                retVal |= LantavoWaitingReasons.PrinterInConfiguration;

            // Any printer error, or a request for user interaction, means the printer is holding
            // the job. This reads PrinterStateInfo without a null check.
            if (printer.PrinterStateInfo.State.Errors != LantavoPrinterErrors.None || printer.PrinterStateInfo.State.Activities.HasFlag(LantavoPrinterActivities.UserInteractionRequested))
                retVal |= LantavoWaitingReasons.PrinterHoldsJob;

            return retVal;
        }

        // Check for Folding support, Image length support
        public static LantavoWaitingReasons CheckIsPrintable(this LantavoWaitingReasons initialReasons, LantavoInstalledPrinter printer, LantavoJobObject jobObject, 
            double sizingThresholdInMM, LantavoHostPrinterSetting hostPrinterSetting )
        {
            // Both arguments are dereferenced on every path that has a printer, so they are
            // validated before anything else.
            if (jobObject == null)
                throw new ArgumentNullException("jobObject");

            if (hostPrinterSetting == null)
                throw new ArgumentNullException("hostPrinterSetting");

            // Work starts from the caller's reasons, so flags this method does not own are carried
            // through.
            LantavoWaitingReasons retVal = initialReasons;

            // Show the correct status for job in spooling
            retVal &= ~LantavoWaitingReasons.NoMediaSizeFound;
            // Together with the surrounding lines, clears all seven flags this method can set, so
            // the result reflects only the current check.
            retVal &= ~LantavoWaitingReasons.RequestedMediaNotAvailable;
            retVal &= ~LantavoWaitingReasons.RequestedMediaNotLoaded;
            retVal &= ~LantavoWaitingReasons.NoMatchingMediaLoaded;
            retVal &= ~LantavoWaitingReasons.PrinterHasNoFolder;
            retVal &= ~LantavoWaitingReasons.PrinterImageLengthExceeded;
            retVal &= ~LantavoWaitingReasons.BeyondWastageLimit;

            // With no printer the cleared flags are returned, so the job carries none of the
            // media, folder or image-length reasons.
            if (printer == null)
            {
                LantavoTracer.TraceWarning("There is no printer, so the method will return.");
                return retVal;
            }

            // Without a panel neither the size check nor the folding check can run, and the
            // cleared reasons are returned.
            if (jobObject.JobPanel != null)
            {
                // Check AutoMedia
                LantavoMillimeterRectangle rect = jobObject.JobPanel.ScaledAbsoluteOutputRectangle;
                // jobArea is used both for the request checks and for the folding check further
                // down.
                LantavoJobArea jobArea = jobObject.JobPanel.JobArea;

                // A null or zero-area rectangle skips the size and image-length checks, but the
                // folding check below still runs.
                if (rect != null && rect.Area != 0)
                {
                    // Regard margins
                    LantavoMargin margin = printer.PrinterMargin(LantavoMarginType.PaperMargins) ?? new LantavoMargin();

                    // Only a host printer that transfers jobs to the cluster and buffers on the
                    // client chooses its size check by MediaSizeMode. Every other printer uses the
                    // feeder check.
                    if (printer.IsHostPrinter && hostPrinterSetting.QueueingMode == LantavoJobQueueingMode.TransferToClusterAndBufferOnClient)
                    {                        
                        //Printjob is not in fitting mode. If no Media size is set in job, the job can not be printed
                        if (jobArea.RequestedFeederMediaSizeId == -1)
                        {
                            // Check Host Printer Media Size Mode
                            switch (hostPrinterSetting.MediaSizeMode)
                            {
                                // AutoFeeder and FittingMedia both check against the media
                                // currently loaded in the feeders.
                                case LantavoHostPrinterMediaSizeMode.AutoFeeder:
                                case LantavoHostPrinterMediaSizeMode.FittingMedia:
                                    // The helper starts from None and returns only the flags it
                                    // found, so OR-ing them in keeps the earlier flags intact.
                                    retVal |= CheckIsPrintableByFeeders(printer, jobObject, sizingThresholdInMM, rect, jobArea, margin);
                                    break;

                                // Manual selection checks against the printer's known media sizes
                                // rather than the media that is loaded.
                                case LantavoHostPrinterMediaSizeMode.ManualSelection:
                                    // Returns NoMediaSizeFound or BeyondWastageLimit at most.
                                    // Media-loaded flags are not produced on this path.
                                    retVal |= CheckIsPrintableByMediaSize(printer, jobObject, sizingThresholdInMM, rect, jobArea, margin);
                                    break;

                                // An unknown mode adds no flag, so the job is not held back for
                                // media reasons.
                                default:
                                    LantavoTracer.TraceError("Undefined media size mode {0}", hostPrinterSetting.MediaSizeMode);
                                    break;
                            }
                        }
                        else
                        {
                            // A job with an explicit media size skips every media check on this
                            // path, so its media flags stay cleared.
                            LantavoTracer.TraceInfo("The job object {0} has its media size set, so it will be queued to openAPI. The status will be set to {1}.", jobObject.Id, retVal);
                        }                       
                    }
                    else
                    {                        
                        // In this path a requested media size id does not skip the check; the
                        // helper applies it as a filter on the feeders.
                        retVal |= CheckIsPrintableByFeeders(printer, jobObject, sizingThresholdInMM, rect, jobArea, margin);
                        LantavoTracer.TraceInfo("The job object {0} has status set to {1} by checking available feeders.", jobObject.Id, retVal);
                    }

                    // Check ImageLength support
                    if (printer.IsHostPrinter && hostPrinterSetting.MaximumImageLength > 0 && hostPrinterSetting.MaximumImageLengthBehavior == LantavoMaximumImageLengthBehavior.DisableByJobStatus)
                    {
                        // A 90-degree rotation turns the job's width into its length on the
                        // printer. For example, a 600 by 2000 mm rectangle is compared as 600 with
                        // Right90 and as 2000 with Rotation0. The check only applies when
                        // MaximumImageLength is positive and the behavior is DisableByJobStatus.
                        if ((jobArea.EffectiveScalingPlacement.OutputRotation == LantavoRotation.Right90 ||
                            jobArea.EffectiveScalingPlacement.OutputRotation == LantavoRotation.Left90 ? rect.Size.Width : rect.Size.Height) > hostPrinterSetting.MaximumImageLength )
                        {
                            // Exceeding the length holds the job through its status rather than
                            // rejecting it.
                            retVal |= LantavoWaitingReasons.PrinterImageLengthExceeded;
                            LantavoTracer.TraceWarning("The size of job object {0} is exceeding the maximum image length of {1}. The status will be set to {2}.", jobObject.Id, hostPrinterSetting.MaximumImageLength, retVal);
                        }
                    }
                }
                else
                {
                    // The size-based flags stay cleared for such a job.
                    LantavoTracer.TraceWarning("The jobObject seems to be broken, as the rectangle is null or empty.");
                }

                // Check Folding support
                if (jobArea != null && jobArea.Finishing.Folding != null && jobArea.Finishing.Folding.DoFolding)
                {
                    // The folder is only inspected when the job asks for folding. A missing
                    // folder, an uninstalled folder and a folder error all map to the same flag.
                    LantavoFolder folder = printer.PrinterStateInfo.Folder;

                    if (folder == null)
                    {
                        // PrinterStateInfo is read here without a null check.
                        retVal |= LantavoWaitingReasons.PrinterHasNoFolder;
                        LantavoTracer.TraceWarning("The folder is null for printer {0}. The status will be set to {1}.", printer.DisplayName, retVal);
                    }
                    else if (!folder.Installed.Installed)
                    {
                        retVal |= LantavoWaitingReasons.PrinterHasNoFolder;
                        LantavoTracer.TraceWarning("The folder is not installed for printer {0}. The status will be set to {1}.", printer.DisplayName, retVal);
                    }
                    else if (folder.State.Errors != LantavoFinishingDeviceErrors.None)
                    {
                        retVal |= LantavoWaitingReasons.PrinterHasNoFolder;
                        LantavoTracer.TraceWarning("The folder for printer {0} has error {1}. The status will be set to {2}.", printer.DisplayName, folder.State.Errors, retVal);
                    }
                }
            }
            else
            {
                // Without a panel there is nothing to measure, so the cleared reasons are returned
                // unchanged.
                LantavoTracer.TraceWarning("The jobObject seems to be broken, as the jobPanel is null.");
            }

            return retVal;
        }
        
        /// <summary>
        /// returns the sizes of a given printer that fit a given <see cref="LantavoMillimeterRectangle"/>
        /// </summary>
        /// <param name="rect">the given rect</param>
        /// <param name="jobObject">the given jobobject</param>
        /// <param name="mediaSizes">the given LantavoMediaSize instances</param>
        /// <param name="margin">the given margin</param>
        /// <param name="sizingThresholdInMM">A threshold that is used for min. sizes on some printers. Feeders may not be detected as possible, even when the size is just a little too small. Now they will be considered similar.</param>
        /// <returns></returns>
        public static IEnumerable<LantavoMediaSize> MediaSizesFittingBySize(this LantavoMillimeterRectangle rect, LantavoJobObject jobObject, IEnumerable<LantavoMediaSize> mediaSizes, LantavoMargin margin, double sizingThresholdInMM, double maximumWastage)
        {
            // Stays empty when the job, panel or area is null, and also for any rotation value
            // that has no case below.
            List<LantavoMediaSize> result = new List<LantavoMediaSize>();

            if (jobObject != null && jobObject.JobPanel != null && jobObject.JobPanel.JobArea != null)
            {
                // The rotation decides which job dimension is compared against the paper width (X)
                // and which against its height (Y).
                switch (jobObject.JobPanel.JobArea.EffectiveScalingPlacement.OutputRotation)
                {
                    // For these three rotations either orientation is accepted and the paper
                    // height is not checked. The wastage is measured on whichever job side lies
                    // across the width. For example, with a 500 by 800 job, X of 914, no margins,
                    // no threshold and a limit of 0.3, upright gives 1 minus 500/914, about 0.45,
                    // which fails. Swapped gives 1 minus 800/914, about 0.12, which passes, so the
                    // size is included.
                    case LantavoRotation.OmniPortSimpleRotation90:
                    case LantavoRotation.OmniPortSimpleRotation0:
                    case LantavoRotation.OmniPortSimpleRotation180:
                        // The `X > 0.0` test rejects sizes with X of -1, even though CheckWidth on
                        // its own accepts them.
                        result.AddRange(
                            mediaSizes.Where(x => 
                                (CheckWidth(x, rect.Size, false, margin, sizingThresholdInMM) && x.X > 0.0 && (maximumWastage <= 0.0 || 1.0 - rect.Size.Width / x.X < maximumWastage)) ||
                                (CheckWidth(x, rect.Size, true, margin, sizingThresholdInMM) && x.X > 0.0 && (maximumWastage <= 0.0 || 1.0 - rect.Size.Height / x.X < maximumWastage))));
                        // A media size that passes in both orientations is added only once,
                        // because the two tests are OR-ed inside a single Where.
                        break;

                    // Upright or upside down: the job width goes across the paper and the job
                    // height along it, and the wastage uses the job width.
                    case LantavoRotation.Rotation0:
                    case LantavoRotation.Rotation180:
                        result.AddRange(
                            mediaSizes.Where(x => CheckWidth(x, rect.Size, false, margin, sizingThresholdInMM) && CheckHeight(x, rect.Size, false, margin, sizingThresholdInMM) && x.X > 0.0 && 
                                (maximumWastage <= 0.0 || 1.0 - rect.Size.Width / x.X < maximumWastage)));
                    // The condition is evaluated here, because AddRange enumerates the filtered
                    // sequence at once.
                    break;

                    // Quarter turns swap the sides: the job height is compared with the paper
                    // width and used for the wastage, and the job width is compared with the paper
                    // height.
                    case LantavoRotation.Right90:
                    case LantavoRotation.Left90:
                        result.AddRange(
                            mediaSizes.Where(x => CheckWidth(x, rect.Size, true, margin, sizingThresholdInMM) && CheckHeight(x, rect.Size, true, margin, sizingThresholdInMM) && x.X > 0.0 &&
                                (maximumWastage <= 0.0 || 1.0 - rect.Size.Height / x.X < maximumWastage)));
                        break;
                }
            }

            // Returned as a list already built, so callers can enumerate it repeatedly without
            // re-running the filter.
            return result;
        }

        /// <summary>
        /// Returns installed, error-free feeders that hold the job's used media. When the panel has
        /// an output rectangle, they are also filtered by size and by the job's request.
        /// </summary>
        [LantavoTraceEntryExit]
        public static IEnumerable<LantavoFeeder> PossibleFeeders(this LantavoJobObject jobObject, LantavoPrinterInfo printer, double sizingThresholdInMM)
        {
            // Both arguments are dereferenced before any other work, so they are validated up
            // front.
            if (jobObject == null)
                throw new ArgumentNullException("jobObject");

            if (printer == null)
                throw new ArgumentNullException("printer");

            List<LantavoFeeder> result = new List<LantavoFeeder>();
            // Starts empty so that a printer without state info or feeders yields no result
            // instead of a null dereference.
            IEnumerable<LantavoFeeder> feeders = Enumerable.Empty<LantavoFeeder>();

            if (jobObject.JobPanel != null)
            {
                if (printer.PrinterStateInfo != null && printer.PrinterStateInfo.Feeders != null)
                {
                    // Unlike CheckIsPrintableByFeeders, feeders with a media-size warning are not
                    // excluded here.
                    feeders = printer.PrinterStateInfo.Feeders.Where(x => x.Installed.Installed && x.State.Errors == LantavoFeederErrors.None);
                }

                // When this rectangle is null, the size and request filters are skipped and only
                // the media-id filter below applies.
                LantavoMillimeterRectangle rect = jobObject.JobPanel.ScaledAbsoluteOutputRectangle;

                // The block below uses JobPanel.JobArea without a null check.
                if (rect != null)
                {
                    // Regard margins
                    LantavoMargin margin = printer.PrinterMargin(LantavoMarginType.PaperMargins);
                    
                    // A printer without paper margins is treated as having a default
                    // LantavoMargin.
                    if (margin == null)
                        margin = new LantavoMargin();
                    
                    // Check possible feeders
                    if (jobObject.JobPanel.JobArea.RequestedFeederMediaSizeId == -1)
                    {
                        // A wastage of -1 turns off the wastage limit inside FeedersFittingBySize,
                        // leaving only the size test.
                        if (jobObject.JobPanel.JobArea.IgnoreWastage)
                        {
                            feeders = FeedersFittingBySize(rect, jobObject, feeders, margin, sizingThresholdInMM, -1);
                        }
                        else
                        {
                            // Otherwise the printer's placement limit is applied, so a feeder that
                            // fits but wastes too much is dropped.
                            feeders = FeedersFittingBySize(rect, jobObject, feeders, margin, sizingThresholdInMM, printer.Placement.MaximumWastage);
                        }

                    }

                    // The type and media-size request filter applies whether or not a size id was
                    // requested. When an id was requested, it replaces the size check.
                    feeders = FeedersSatisfyingRequest(jobObject, feeders);
                }
                
                // Captured for the media-id lambda, which runs when AddRange enumerates the
                // sequence below.
                LantavoJobArea jobArea = jobObject.JobPanel.JobArea;

                // When PrinterStateInfo or its Feeders is null, feeders is still empty here and
                // no feeder is returned.
                feeders = feeders.Where(x => String.Equals(x.LoadedMedia.MediaIdBidi.MediaId, jobArea.UsedMediaIdentifier.GetMediaIdAsString()));

                // Enumerating here runs the whole chain once and stores the result, so the
                // returned list no longer depends on the printer's state.
                result.AddRange(feeders);
            }

            // Never null: an empty list when the panel is missing or no feeder qualifies.
            return result;
        }

        /// <summary>
        /// True when the two values share at least one flag. HasFlag needs all of them: if current
        /// holds UserInteractionRequested and other holds that plus one more flag, this returns
        /// true while HasFlag returns false. An empty other always gives false.
        /// </summary>
        public static bool HasAny(this LantavoPrinterActivities current, LantavoPrinterActivities other)
        {            
            return (current & other) != LantavoPrinterActivities.None;            
        }

        /// <summary>
        /// Same any-flag test for change types, used to react to any of several changes at once.
        /// </summary>
        public static bool HasAny(this LantavoTargetChangeTypes current, LantavoTargetChangeTypes other)
        {
            return (current & other) != LantavoTargetChangeTypes.None;
        }


        /// <summary>
        /// sets the LantavoJobTypes.DocumentRestricted flag (if isPrivate parameter is true) or removes it.
        /// </summary>
        /// <param name="jobType">the value to change</param>
        /// <param name="isPrivate">determines whether, the flag is set or removed</param>
        /// <returns>the changed (or not) value</returns>
        public static LantavoJobTypes ConvertPrivacy(this LantavoJobTypes jobType, bool isPrivate)
        {
            // All other job-type flags are left untouched, and calling it twice with the same
            // isPrivate gives the same result.
            if (isPrivate)
                return jobType | LantavoJobTypes.DocumentRestricted;
            else
                return jobType & ~LantavoJobTypes.DocumentRestricted;
        }

        /// <summary>
        /// Derives the three media flags and the wastage flag from the printer's feeders. It starts
        /// from None, and the caller ORs the result into its own value.
        /// </summary>
        private static LantavoWaitingReasons CheckIsPrintableByFeeders(LantavoInstalledPrinter printer, LantavoJobObject jobObject, double sizingThresholdInMM, LantavoMillimeterRectangle rect, LantavoJobArea jobArea, LantavoMargin margin)
        {
            LantavoWaitingReasons retVal = LantavoWaitingReasons.None;
            List<LantavoFeeder> feeders = new List<LantavoFeeder>();

            if (printer.PrinterStateInfo != null && printer.PrinterStateInfo.Feeders != null)
            {
                // Feeders whose media size cannot be calculated are left out as well, because the
                // size tests below depend on that size.
                feeders.AddRange(printer.PrinterStateInfo.Feeders.Where(x => x.Installed.Installed && x.State.Errors == LantavoFeederErrors.None && !x.State.Warnings.HasFlag(LantavoFeederWarnings.MediaSizeCanNotBeCalculated)));
            }
            
            // When the job requested a specific media size id, no size filtering happens, so both
            // sets start as all usable feeders.
            IEnumerable<LantavoFeeder> fittingFeeders = feeders;
            IEnumerable<LantavoFeeder> fittingFeedersWastage = feeders;

            if (jobObject.JobPanel.JobArea.RequestedFeederMediaSizeId == -1)
            {
                // The first set ignores wastage (-1), so it answers whether anything fits at all.
                // The second set applies the limit.
                fittingFeeders = FeedersFittingBySize(rect, jobObject, feeders, margin, sizingThresholdInMM, -1);

                if (jobObject.JobPanel.JobArea.IgnoreWastage)
                {
                    // With IgnoreWastage both sets are the same, so BeyondWastageLimit cannot be
                    // raised later.
                    fittingFeedersWastage = fittingFeeders;
                }
                else
                {
                    fittingFeedersWastage = FeedersFittingBySize(rect, jobObject, feeders, margin, sizingThresholdInMM, printer.Placement.MaximumWastage);
                }
            }

            // The type and size-id request applies to both sets, so they stay comparable for the
            // intersection below.
            fittingFeeders = FeedersSatisfyingRequest(jobObject, fittingFeeders);
            fittingFeedersWastage = FeedersSatisfyingRequest(jobObject, fittingFeedersWastage);

            // The outcomes are checked in order and are exclusive: no fitting feeder, then no
            // fitting feeder with the requested media, then none of those within the wastage
            // limit.
            if (!fittingFeeders.Any())
            {
                retVal |=  LantavoWaitingReasons.NoMatchingMediaLoaded;

                LantavoTracer.TraceWarning("There is no feeder satisfying the request for job object {0}. The status will be set to {1}.", jobObject.Id, retVal);
            }
            else
            {
                // Matches by media id with an ordinal string comparison against the job's used
                // media identifier.
                IEnumerable<LantavoFeeder> feedersWithRequestedMedia = fittingFeeders.Where(x => String.Equals(x.LoadedMedia.MediaIdBidi.MediaId, jobArea.UsedMediaIdentifier.GetMediaIdAsString()));

                if (!feedersWithRequestedMedia.Any())
                {
                    retVal |= LantavoWaitingReasons.RequestedMediaNotLoaded;

                    LantavoTracer.TraceWarning("There is no feeder satisfying the media request for job object {0}. The status will be set to {1}.", jobObject.Id, retVal);
                }
                else
                {
                    // Both sets come from the same feeder list, so the same feeder objects appear
                    // in each and the intersection finds them. It is empty when every fitting
                    // feeder with the requested media wastes too much.
                    if (!fittingFeedersWastage.Intersect(feedersWithRequestedMedia).Any())
                    {
                        retVal |= LantavoWaitingReasons.BeyondWastageLimit;

                        LantavoTracer.TraceWarning("There is no feeder satisfying the wastage request ({2}) for job object {0}. The status will be set to {1}.", jobObject.Id, retVal, printer.Placement.MaximumWastage);
                    }
                }
            }

            // Checked against all usable feeders regardless of size or request. A feeder holding
            // the media but too narrow for the job yields NoMatchingMediaLoaded without this flag.
            if (!feeders.Any(x => String.Equals(x.LoadedMedia.MediaIdBidi.MediaId, jobArea.UsedMediaIdentifier.GetMediaIdAsString())))
            {
                retVal |= LantavoWaitingReasons.RequestedMediaNotAvailable;

                LantavoTracer.TraceWarning("The requested media \"{0}\" for job object {1} is not loaded in any feeder. The status will be set to {2}.", jobArea.UsedMediaIdentifier.GetMediaIdAsString(), jobObject.Id, retVal);
            }

            return retVal;
        }
        
        /// <summary>
        /// Gets the LantavoMediaCutType corresponding to the LantavoFeederType
        /// </summary>
        /// <param name="feederType"></param>
        /// <returns></returns>
        public static LantavoMediaCutType CorrespondingMediaCutType(this LantavoFeederType feederType)
        {
            // Feeder types without a case, such as None, map to Undefined, which callers treat as
            // no cut-type filter.
            LantavoMediaCutType retVal = LantavoMediaCutType.Undefined;

            switch (feederType)
            {
                // A cutter feeder corresponds to continuous media.
                case LantavoFeederType.Cutter:
                    retVal = LantavoMediaCutType.Continuous;
                    break;

                // Sheet and Mixed feeders both correspond to cut media.
                case LantavoFeederType.Sheet:
                case LantavoFeederType.Mixed:
                    retVal = LantavoMediaCutType.Cut;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Checks the job against the printer's known media sizes rather than loaded media. It
        /// returns at most NoMediaSizeFound or BeyondWastageLimit, which never occur together.
        /// </summary>
        private static LantavoWaitingReasons CheckIsPrintableByMediaSize(LantavoInstalledPrinter printer, LantavoJobObject jobObject, double sizingThresholdInMM, LantavoMillimeterRectangle rect, LantavoJobArea jobArea, LantavoMargin margin)
        {
            LantavoWaitingReasons retVal = LantavoWaitingReasons.None;

            // Check AutoMedia
            if (jobObject != null && jobObject.JobPanel != null && jobObject.JobPanel.JobArea != null)
            {
                // PrinterStateInfo and its MediaSizes are dereferenced without a null check.
                IEnumerable<LantavoMediaSize> possibleMediaSizes = printer.PrinterStateInfo.MediaSizes.PossibleMediaSizes(printer.PrinterStateInfo.Feeders, jobObject.JobPanel.JobArea.RequestedFeederType);
                // Undefined here means every media size passes the cut-type filter in the queries
                // below.
                LantavoMediaCutType cutType = jobObject.JobPanel.JobArea.RequestedFeederType.CorrespondingMediaCutType();

                // A feeder type with no cut type, such as None, is checked against media sizes of
                // every cut type.
                // Check if there is a fitting MediaSize, if the output rotation isn't auto
                IEnumerable<LantavoMediaSize> fittingMedia = MediaSizesFittingBySize(rect, jobObject, possibleMediaSizes, margin, sizingThresholdInMM, -1).Where(x => cutType == LantavoMediaCutType.Undefined || x.CutType == cutType);

                // Check if there is a MediaSize withing the accepted wastage rate, regard "IgnoreWastage"
                double maximumWastage = printer.Placement.MaximumWastage;

                // IgnoreWastage disables the limit by setting it to -1. That makes the second
                // query equal to the first, so BeyondWastageLimit cannot be raised.
                if (jobObject.JobPanel.JobArea.IgnoreWastage)
                {
                    maximumWastage = -1;
                }

                // Both queries are deferred, so the size tests run when Any() is called below.
                IEnumerable<LantavoMediaSize> acceptedWastageMedia = MediaSizesFittingBySize(rect, jobObject, possibleMediaSizes, margin, sizingThresholdInMM, maximumWastage).Where(x => cutType == LantavoMediaCutType.Undefined || x.CutType == cutType);

                // No fitting size at all takes precedence, and the wastage query is then not
                // evaluated.
                if (!fittingMedia.Any())
                {
                    retVal |= LantavoWaitingReasons.NoMediaSizeFound;

                    LantavoTracer.TraceWarning("There is no media size for job object {0}. The status will be set to {1}.", jobObject.Id, retVal);
                }
                else if (!acceptedWastageMedia.Any())
                {
                    retVal |= LantavoWaitingReasons.BeyondWastageLimit;

                    LantavoTracer.TraceWarning("There is no media size satisfying the wastage request ({2}) for job object {0}. The status will be set to {1}.", jobObject.Id, retVal, maximumWastage);
                }
            }

            return retVal;
        }

        /// <summary>
        /// returns the feeders of a given printer that fit a given <see cref="LantavoMillimeterRectangle"/>
        /// </summary>
        /// <param name="rect">the given rect</param>
        /// <param name="jobObject">the given jobobject</param>
        /// <param name="feeders">the given feeders</param>
        /// <param name="margin">the given margin</param>
        /// <param name="sizingThresholdInMM">A threshold that is used for min. sizes on some printers. Feeders may not be detected as possible, even when the size is just a little too small. Now they will be considered similar.</param>
        /// <returns></returns>
        private static IEnumerable<LantavoFeeder> FeedersFittingBySize(LantavoMillimeterRectangle rect, LantavoJobObject jobObject, IEnumerable<LantavoFeeder> feeders, LantavoMargin margin, double sizingThresholdInMM, double maximumWastage)
        {
            // All four arguments are dereferenced inside the lambdas, so they are validated before
            // filtering begins.
            if (rect == null)
                throw new ArgumentNullException("rect");

            if (jobObject == null)
                throw new ArgumentNullException("jobObject");

            if (feeders == null)
                throw new ArgumentNullException("feeders");

            if (margin == null)
                throw new ArgumentNullException("margin");

            // Stays empty for any rotation value that has no case below.
            List<LantavoFeeder> result = new List<LantavoFeeder>();

            if (jobObject != null && jobObject.JobPanel != null && jobObject.JobPanel.JobArea != null)
            {
                // Every case also tests the remaining paper in the feeder, so a roll that is too
                // short is rejected even when its width fits.
                switch (jobObject.JobPanel.JobArea.EffectiveScalingPlacement.OutputRotation)
                {
                    // Either orientation is accepted, but only width and remaining length are
                    // checked; the fixed sheet height (CheckHeight) is not.
                    case LantavoRotation.OmniPortSimpleRotation0:
                    case LantavoRotation.OmniPortSimpleRotation180:
                        result.AddRange( feeders.Where(x => 
                            (CheckWidth(x.LoadedMedia.MediaSize, rect.Size, false, margin, sizingThresholdInMM) && 
                             CheckRemainingHeight(x.LoadedMedia.RemainingPaper, rect.Size, false, x.LoadedMedia.MediaSize, margin, sizingThresholdInMM) &&
                             x.LoadedMedia.MediaSize.X > 0.0 && (maximumWastage <= 0.0 || 1.0 - rect.Size.Width / x.LoadedMedia.MediaSize.X < maximumWastage)) ||
                            (CheckWidth(x.LoadedMedia.MediaSize, rect.Size, true, margin, sizingThresholdInMM) && 
                             CheckRemainingHeight(x.LoadedMedia.RemainingPaper, rect.Size, true, x.LoadedMedia.MediaSize, margin, sizingThresholdInMM) &&
                             x.LoadedMedia.MediaSize.X > 0.0 && (maximumWastage <= 0.0 || 1.0 - rect.Size.Height / x.LoadedMedia.MediaSize.X < maximumWastage))));
                        break;
                    // The 90-degree simple rotation tests each orientation with full width and
                    // height checks. A feeder that fits both ways is added twice.
                    case LantavoRotation.OmniPortSimpleRotation90:
                        result.AddRange( feeders.Where(x => 
                            (CheckWidth(x.LoadedMedia.MediaSize, rect.Size, false, margin, sizingThresholdInMM) && 
                             CheckHeight(x.LoadedMedia.MediaSize, rect.Size, false, margin, sizingThresholdInMM) &&
                             x.LoadedMedia.MediaSize.X > 0.0 && (maximumWastage <= 0.0 || 1.0 - rect.Size.Width / x.LoadedMedia.MediaSize.X < maximumWastage) &&
                             CheckRemainingHeight(x.LoadedMedia.RemainingPaper, rect.Size, false, x.LoadedMedia.MediaSize, margin, sizingThresholdInMM))));

                        result.AddRange(feeders.Where(x =>                             
                            (CheckWidth(x.LoadedMedia.MediaSize, rect.Size, true, margin, sizingThresholdInMM) && 
                             CheckHeight(x.LoadedMedia.MediaSize, rect.Size, true, margin, sizingThresholdInMM) &&
                             x.LoadedMedia.MediaSize.X > 0.0 && (maximumWastage <= 0.0 || 1.0 - rect.Size.Height / x.LoadedMedia.MediaSize.X < maximumWastage) &&
                             CheckRemainingHeight(x.LoadedMedia.RemainingPaper, rect.Size, true, x.LoadedMedia.MediaSize, margin, sizingThresholdInMM))));
                        // Distinct removes the feeders added by both queries, so each feeder
                        // appears once.
                        result = result.Distinct().ToList();
                            break;

                    // Upright: the job width is compared with the paper width and is used for the
                    // wastage.
                    case LantavoRotation.Rotation0:
                    case LantavoRotation.Rotation180:
                        result.AddRange(feeders.Where(x => 
                            (CheckWidth(x.LoadedMedia.MediaSize , rect.Size, false, margin, sizingThresholdInMM) && 
                             CheckHeight(x.LoadedMedia.MediaSize , rect.Size, false, margin, sizingThresholdInMM) && 
                             x.LoadedMedia.MediaSize.X > 0.0 && (maximumWastage <= 0.0 || 1.0 - rect.Size.Width / x.LoadedMedia.MediaSize.X < maximumWastage) &&
                             CheckRemainingHeight(x.LoadedMedia.RemainingPaper, rect.Size, false, x.LoadedMedia.MediaSize, margin, sizingThresholdInMM))));
                        break;
                    // Quarter turns swap the job sides for every test, including the wastage,
                    // which then uses the job height.
                    case LantavoRotation.Right90:
                    case LantavoRotation.Left90:
                    result.AddRange(feeders.Where(x => 
                        (CheckWidth(x.LoadedMedia.MediaSize , rect.Size, true, margin, sizingThresholdInMM) && 
                         CheckHeight(x.LoadedMedia.MediaSize , rect.Size, true, margin, sizingThresholdInMM) && 
                         x.LoadedMedia.MediaSize.X > 0.0 && (maximumWastage <= 0.0 || 1.0 - rect.Size.Height / x.LoadedMedia.MediaSize.X < maximumWastage) &&
                         CheckRemainingHeight(x.LoadedMedia.RemainingPaper, rect.Size, true, x.LoadedMedia.MediaSize, margin, sizingThresholdInMM))));
                        break;
                }
            }

            // Evaluated eagerly through AddRange, so later filters work on a fixed list.
            return result;
        }

        /// <summary>
        /// returns the feeders that fulfill the feeder type and media size request (if any) of a given job object
        /// </summary>
        /// <param name="jobObject">the given jobobject</param>
        /// <param name="feederList">the given feeders</param>
        /// <returns></returns>
        private static IEnumerable<LantavoFeeder> FeedersSatisfyingRequest(LantavoJobObject jobObject, IEnumerable<LantavoFeeder> feederList)
        {
            if (jobObject == null)
                throw new ArgumentNullException("jobObject");

            if (feederList == null)
                throw new ArgumentNullException("feederList");

            // Copies the input so that RemoveAll below never changes the caller's sequence.
            List<LantavoFeeder> result = new List<LantavoFeeder>();

            result.AddRange(feederList);

            if (jobObject != null && jobObject.JobPanel != null && jobObject.JobPanel.JobArea != null)
            {
                LantavoJobArea jobArea = jobObject.JobPanel.JobArea;

                // Check type request
                if (jobArea.RequestedFeederType != LantavoFeederType.None)
                {
                    // A specific requested type keeps only feeders of exactly that type.
                    result.RemoveAll(x => !(x.Type == jobArea.RequestedFeederType));
                }

                // Mixed feeders are only ok if they are requested explicitly
                if (jobArea.RequestedFeederType != LantavoFeederType.Mixed)
                {
                    // Mixed feeders are also removed when no type is requested (None). For
                    // example, with type None and size id -1, only mixed feeders are removed.
                    result.RemoveAll(x => x.Type == LantavoFeederType.Mixed);
                }

                if (jobArea.RequestedFeederMediaSizeId != -1)
                {
                    // A requested media size id keeps only feeders whose loaded media has that id.
                    result.RemoveAll(x => !(x.LoadedMedia.MediaSize.Id == jobArea.RequestedFeederMediaSizeId));
                }
            }

            return result;
        }

        /// <summary>
        /// Checks, if paper is wide enough for job. Regards margins and a threshold
        /// </summary>
        /// <param name="paperSize"></param>
        /// <param name="jobObjectSize"></param>
        /// <param name="margin"></param>
        /// <param name="sizingThresholdInMM"></param>
        /// <returns></returns>
        private static bool CheckWidth(LantavoSizeTuple paperSize, LantavoMillimeterSize jobObjectSize, bool switchAspectRatio, LantavoMargin margin, double sizingThresholdInMM)
        {
            if (jobObjectSize == null)
                throw new ArgumentNullException("jobObjectSize");

            if (paperSize == null)
                throw new ArgumentNullException("paperSize");

            if (margin == null)
                throw new ArgumentNullException("margin");

            // With switchAspectRatio the job's height must fit across the paper. For example, an X
            // of 914 with margins of 5 and 5 and a threshold of 2 gives 914 minus 10 plus 2, which
            // is 906, so any compared side up to 906 passes.
            if (switchAspectRatio)
            {
                // An X of -1 is accepted as fitting any width.
                if ((paperSize.X - (margin.Left + margin.Right)) + sizingThresholdInMM >= jobObjectSize.Height || paperSize.X == -1)
                    return true;
            }
            else
            {
                // Unswapped, the job's width is compared with the same usable width.
                if ((paperSize.X - (margin.Left + margin.Right)) + sizingThresholdInMM >= jobObjectSize.Width || paperSize.X == -1)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks, if paper is high enough for job. Regards margins and a threshold
        /// </summary>
        /// <param name="paperSize"></param>
        /// <param name="jobObjectSize"></param>
        /// <param name="margin"></param>
        /// <param name="sizingThresholdInMM"></param>
        /// <returns></returns>
        private static bool CheckHeight(LantavoSizeTuple paperSize, LantavoMillimeterSize jobObjectSize, bool switchAspectRatio, LantavoMargin margin, double sizingThresholdInMM)
        {
            if (jobObjectSize == null)
                throw new ArgumentNullException("jobObjectSize");

            if (paperSize == null)
                throw new ArgumentNullException("paperSize");

            if (margin == null)
                throw new ArgumentNullException("margin");

            // A paper height of 0 or less passes at once, so sizes without a positive height are
            // never rejected by height.
            if (paperSize.Y <= 0 )
                return true;
            else if (switchAspectRatio)
            {
                // Swapped, the job's width must fit along the paper's height after subtracting the
                // top and bottom margins and adding the threshold.
                if ((paperSize.Y - (margin.Top + margin.Bottom)) + sizingThresholdInMM >= jobObjectSize.Width || paperSize.Y == -1)
                    return true;
            }
            else
            {
                // For example, a Y of 1189 with margins of 10 and 10 and no threshold accepts a
                // job height up to 1169.
                if ((paperSize.Y - (margin.Top + margin.Bottom)) + sizingThresholdInMM >= jobObjectSize.Height || paperSize.Y == -1)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks, if paper is high enough for job. Regards margins and a threshold
        /// </summary>
        /// <param name="paperSize"></param>
        /// <param name="jobObjectSize"></param>
        /// <param name="margin"></param>
        /// <param name="sizingThresholdInMM"></param>
        /// <returns></returns>
        private static bool CheckRemainingHeight(LantavoRemainingPaperBidi remainingPaper, LantavoMillimeterSize jobObjectSize, bool switchAspectRatio, LantavoSizeTuple paperSize, LantavoMargin margin, double sizingThresholdInMM)
        {
            if (jobObjectSize == null)
                throw new ArgumentNullException("jobObjectSize");

            if (paperSize == null)
                throw new ArgumentNullException("paperSize");

            if (remainingPaper == null)
                throw new ArgumentNullException("remainingPaper");

            if (margin == null)
                throw new ArgumentNullException("margin");

            // Remaining paper given in any unit other than length always passes, because it cannot
            // be compared in millimetres.
            if (remainingPaper.Unit == LantavoFeederUnit.Length)
            {
                if (switchAspectRatio)
                {
                    // Either the remaining length or the sheet height Y is enough, each after
                    // margins and threshold, measured against the job's width in the swapped
                    // orientation.
                    if (remainingPaper.Value - (margin.Top + margin.Bottom) + sizingThresholdInMM >= jobObjectSize.Width || paperSize.Y - (margin.Top + margin.Bottom) + sizingThresholdInMM >= jobObjectSize.Width)
                        return true;
                }
                else
                {
                    // For example, with a Y of 1189, margins of 10 and 10 and no threshold, a job
                    // 1100 high passes through the sheet height even when the remaining value is
                    // 0. A Y of 0 or less also passes here.
                    if (remainingPaper.Value - (margin.Top + margin.Bottom) + sizingThresholdInMM >= jobObjectSize.Height || paperSize.Y - (margin.Top + margin.Bottom) + sizingThresholdInMM >= jobObjectSize.Height || paperSize.Y <= 0)
                        return true;
                }
            }
            else
                return true;

            return false;
        }

        /// <summary>
        /// Lists the printer's favorite media sizes that fit the panel's output rectangle, applying
        /// the caller's wastage limit and the cut type of the requested feeder type.
        /// </summary>
        [LantavoTraceEntryExit]
        public static IEnumerable<LantavoMediaSize> PossibleMediaSizes(this LantavoJobPanel jobPanel, LantavoPrinterInfo printer, double sizingThresholdInMM, double maximumWastage)
        {
            // Both arguments are dereferenced below, so they are validated first.
            if (jobPanel == null)
                throw new ArgumentNullException("jobPanel");

            if (printer == null)
                throw new ArgumentNullException("printer");

            // Stays empty when the panel has no job area or no output rectangle.
            List<LantavoMediaSize> result = new List<LantavoMediaSize>();
            
            if (jobPanel.JobArea != null)
            {
                LantavoMillimeterRectangle rect = jobPanel.ScaledAbsoluteOutputRectangle;

                if (rect != null)
                {
                    // Regard margins
                    LantavoMargin margin = printer.PrinterMargin(LantavoMarginType.PaperMargins);
                    
                    // A missing paper margin becomes a default LantavoMargin, as in
                    // PossibleFeeders.
                    if (margin == null)
                        margin = new LantavoMargin();

                    // PrinterStateInfo and MediaSizes are dereferenced without a null check.
                    IEnumerable<LantavoMediaSize> possibleMediaSizes = printer.PrinterStateInfo.MediaSizes.PossibleMediaSizes(printer.PrinterStateInfo.Feeders, jobPanel.JobArea.RequestedFeederType);

                    // The rotation is read from the panel's first job object, and First throws
                    // InvalidOperationException on a panel with no job objects. maximumWastage is
                    // used as given; IgnoreWastage is not consulted here.
                    result.AddRange(MediaSizesFittingBySize(rect, jobPanel.JobObjects.First(), possibleMediaSizes, margin, sizingThresholdInMM, maximumWastage));

                    // Sheet and Mixed requests keep only cut media and Cutter keeps only
                    // continuous media. Any other type keeps every cut type.
                    LantavoMediaCutType cutType = jobPanel.JobArea.RequestedFeederType.CorrespondingMediaCutType();

                    if (cutType != LantavoMediaCutType.Undefined)
                    {
                        // Runs after the size filter, on the list that has already been built.
                        result.RemoveAll(x => x.CutType != cutType);
                    }
                    
                    // Check for favorites
                    result.RemoveAll(x => !x.IsFavorite);
                }
            }

            return result;
        }
    }
}
