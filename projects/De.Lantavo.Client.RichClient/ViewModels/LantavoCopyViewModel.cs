/*
 * Copy-tab view model built on the scan base: it sets itself up as a Copy job with a fresh key and
 * is active only when the copy tab is the sole visible tab. It hears job-opened and job-open-query
 * messages through the MVVM Light messenger, and follows the property changes of whichever job
 * item was registered last. When the base finds the job submittable, it adjusts auto-scaling on
 * the last job file and, if the job item has ConcurrentPrint set, submits that file again as its
 * own one-set print job. Before submission it lowers the set count and advances the file naming
 * counter, and Cleanup removes the subscriptions made in the constructor.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Deployment.Application;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.DorraRo;
using De.DorraRo.Localization;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Ninject;

#endregion

namespace De.Lantavo.Client.RichClient.ViewModels
{
    /// <remarks>
    /// Copy is an extension of Print: It allows for settings copy only settings. Additionally, so-called "Concurrent Print" allows
    /// for initialization a new print as soon as the FIRST page of this print has finished scanning (but not printing).
    /// This allows faster turnaround in high-speed DADF mode where most operators tend to press Print as soon as the second batch
    /// is in the DADF. In this case, LantavoCopyViewModel automatically submits a new print job for a single page from the just completed
    /// copy job.
    /// There is also a new GUI element "Concurrent Print", that allows to select this behavior. If selected, the special code mentioned
    /// above is operational, if not, pressing Print after Copy just submits a single "Copy" job.
    /// </remarks>
    ///
    [LantavoFeaturePart(new[] { "MonoCopy", "ColorCopy" })]
    public class LantavoCopyViewModel : LantavoScanViewModelBase
    {
        // Holds the job item whose PropertyChanged handler is attached, so RegisterJobItem can
        // detach it before attaching to the next one; null until the first registration.
        private LantavoJobItem _lastJobItem;

        [Inject]
        public LantavoCopyViewModel(ILantavoJobItemsController jobItemsController, ILantavoScanController scanController,
            ILantavoScanPreviewManager<BitmapSource> scanPreviewManager, ILantavoScannerController scannerController,
            ILantavoAuthenticationProvider authenticationProvider,
            ILantavoClientSettingController<LantavoImageProClientSetting> clientSettingController,
            ILantavoJobQueuesController jobQueuesController, ILantavoConnectionController connectionController,
            ILantavoProviders providers)
            : base(jobItemsController, scanController, scanPreviewManager, scannerController, authenticationProvider,
                clientSettingController, jobQueuesController, connectionController, providers)
        {
            // Both handlers are named HandleMessageObject, and the generic message type selects
            // the overload. Cleanup unregisters them with the same pairs.
            Messenger.Default.Register<LantavoJobOpenedMessageObject>(this, HandleMessageObject);
            Messenger.Default.Register<LantavoQueryJobOpenedMessageObject>(this, HandleMessageObject);
            JobType = LantavoJobTypes.Copy;
            // This key names the working job of this view model until a job-opened message of a
            // matching type replaces it.
            JobKey = Guid.NewGuid();
            ShowEnhancedPreviewSpecifier = "Copy";
            // A subscription to a static view model; Cleanup removes it again.
            LantavoViewModelLocator.ImageProUiViewModelStatic.PropertyChanged += ImageProUiViewModelStatic_PropertyChanged;
            // The same rule is used in the property handler and in UpdateIsActive: active only
            // when copy is visible and print, scan and rename are all hidden. For example, copy
            // and scan both visible gives false.
            IsActive = !LantavoViewModelLocator.ImageProUiViewModelStatic.IsPrintTabVisible &&
                       !LantavoViewModelLocator.ImageProUiViewModelStatic.IsScanTabVisible &&
                       LantavoViewModelLocator.ImageProUiViewModelStatic.IsCopyTabVisible &&
                       !LantavoViewModelLocator.ImageProUiViewModelStatic.IsRenameTabVisible;
        }

        private void HandleMessageObject(LantavoJobOpenedMessageObject obj)
        {
            try
            {
                // Only messages whose job type passes HasAny against this view model's JobType are
                // handled; all others are ignored.
                if (obj.JobType.HasAny(JobType))
                {
                    // The job item stored under the old key is removed before the key switches to
                    // the opened job's key, so the controller does not keep the replaced one.
                    JobItemsController.RemoveJobItemByKey(JobKey);
                    JobKey = obj.JobKey;
                }
            }
            catch (Exception x)
            {
                // Exceptions are traced and swallowed, so a failing handler does not reach the
                // code that sent the message.
                LantavoTracer.TraceException(x);
            }
        }

        private void HandleMessageObject(LantavoQueryJobOpenedMessageObject obj)
        {
            try
            {
                if (obj.JobType.HasAny(JobType))
                {
                    // The answer travels back inside the message object: QueryDoReset decides
                    // whether the job may be opened.
                    obj.AllowJobOpen = QueryDoReset();
                }
            }
            catch (Exception x)
            {
                LantavoTracer.TraceException(x);
            }
        }

        private void ImageProUiViewModelStatic_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only the four tab-visibility properties cause a recomputation; any other
                // property name changes nothing.
                switch (e.PropertyName)
                {
                    case "IsPrintTabVisible":
                    case "IsScanTabVisible":
                    case "IsCopyTabVisible":
                    case "IsRenameTabVisible":
                        IsActive = !LantavoViewModelLocator.ImageProUiViewModelStatic.IsPrintTabVisible &&
                                   !LantavoViewModelLocator.ImageProUiViewModelStatic.IsScanTabVisible &&
                                   LantavoViewModelLocator.ImageProUiViewModelStatic.IsCopyTabVisible &&
                                   !LantavoViewModelLocator.ImageProUiViewModelStatic.IsRenameTabVisible;
                        break;
                }
            }
            catch (Exception x)
            {
                LantavoTracer.TraceException(x);
            }
        }

        private void CurrentJobItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Set count and collation decide JobIsMultiplePaged, so the scan button state
                    // and the remove button visibility are recomputed from them.
                    case "SetCount":
                    case "SetCollate":
                        CalculateScanButtonEnabled();
                        CalculateScanButtonIsVisible();
                        RemoveButtonIsVisible = JobIsMultiplePaged();
                        break;
                    case "MediaSizeGroup":
                        // Keeps the working template's media size group equal to the current job
                        // item's value.
                        WorkingFileTemplate.JobItem.MediaSizeGroup = CurrentJobItem.MediaSizeGroup;
                        break;
                }
            }
            catch (Exception x)
            {
                LantavoTracer.TraceException(x);
            }
        }

        public override string GetDirtyIssuesHeader()
        {
            // Header for the unsaved-changes warning, localized for the copy button in the
            // saving-warning context.
            return
                LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForButton(
                    LantavoLocalizationButton.ButtonCopy,
                    LantavoLocalizationPurpose.HeaderText, LantavoLocalizationContext.SavingWarning);
        }

        protected override void UpdateIsActive()
        {
            IsActive = !LantavoViewModelLocator.ImageProUiViewModelStatic.IsPrintTabVisible &&
                       !LantavoViewModelLocator.ImageProUiViewModelStatic.IsScanTabVisible &&
                       LantavoViewModelLocator.ImageProUiViewModelStatic.IsCopyTabVisible &&
                       !LantavoViewModelLocator.ImageProUiViewModelStatic.IsRenameTabVisible;
        }

        // Returns the percentage factor only when scaling is by percentage and the factor is not
        // NonUnitaryFactor; any other case gives 1. Example: ScaleByPercentage with Factor 2
        // returns 2, and ScaleToFit returns 1 whatever Factor holds.
        protected override double GetResolutionFactor()
        {
            var setting = WorkingFileTemplate.UnitaryScalingSetting;
            if (setting.ScaleBy != LantavoScaleBy.ScaleByPercentage ||
                setting.Factor == LantavoUnitaryScalingSetting.NonUnitaryFactor)
            {
                return 1d;
            }
            return setting.Factor;
        }

        protected override async Task HandleJobIsSubmittable()
        {
            // The base runs first, and CurrentJobInfo is read only after it finishes.
            await base.HandleJobIsSubmittable();
            if (CurrentJobInfo != null && CurrentJobInfo.IsSubmittable)
            {
                // Takes the last file of the job item; Last throws if JobFiles is empty.
                // FixupAutoScaling runs whether or not concurrent print is on.
                LantavoJobFile smf = CurrentJobInfo.JobItem.JobFiles.Last();
                FixupAutoScaling(smf);
                if (CurrentJobItem.ConcurrentPrint)
                {
                    // The same file is then submitted again as a separate single-set print job.
                    await SubmitSingleFileJob(smf);
                }
            }
        }

        protected override string GenerateNewJobTitle()
        {
            // CopyCounter is pre-incremented, so each new title uses up a number. If the counter
            // is 4, the title gets 5 and the counter is stored as 5.
            string cj = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_CopyJobTitle");
            return LantavoLocalization.CurrentCulture.Culture.Format(cj,
                new object[] {++ClientSettingController.ClientSetting.CopyCounter});
        }

        protected override void ExpandScanFilenames()
        {
            // Numbering starts at NamingSchemaCounter, and Filtered files use up no numbers. In
            // multipage mode every file shares the same number. Otherwise each file takes the next
            // one: with counter 7 and three unfiltered files the numbers are 7, 8 and 9.
            int i = NamingSchemaCounter;
            foreach (var jobFile in CurrentJobItem.JobFiles.Where(x => x.ScanSetting.ScanStatus != LantavoProcessingStatuses.Filtered))
            {
                string fname = ExpandToFullFilename(WorkingFileTemplate.ScanSetting, i);
                // The extension is stripped from the expanded name, and only the base name is
                // stored.
                jobFile.ScanSetting.FileName = Path.GetFileNameWithoutExtension(fname);
                //Note: Template can get destroyed (fname with special character)
                jobFile.ScanSetting.FileNameForTemplate = WorkingFileTemplate.ScanSetting.FileName;
                jobFile.ScanSetting.FileDestinationFolder = WorkingFileTemplate.ScanSetting.FileDestinationFolder;
                if (!WorkingFileTemplate.ScanSetting.DoMultipage)
                    ++i;
            }
        }

        // Returns true when the overwrite warning is off. Otherwise it returns false after an
        // invalid-filename error or when the user declines to overwrite.
        protected override bool CheckOverwrite()
        {
            bool doContinueWithPrint = true;

            if (ShowOverwriteWarning)
            {
                // Distinct full filenames of the unfiltered files. The query is lazy, so it first
                // runs inside the try below.
                IEnumerable<string> fileList =
                    CurrentJobItem.JobFiles.Where(x => x.ScanSetting.ScanStatus != LantavoProcessingStatuses.Filtered).
                        Select(x => x.ScanSetting.FullFilename).Distinct();

                var existingFiles = new List<string>();
                try
                {
                    // An exception while listing or checking the paths is shown as an
                    // invalid-filename error naming the first listed file, and the method then
                    // returns false.
                    existingFiles.AddRange(from file in fileList where File.Exists(file) select file);
                }
                catch (Exception)
                {
                    MessageBox.Show(
                        String.Format(LantavoLocalization.CurrentCulture.Culture,
                            LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(
                                "_DialogBox_InvalidFilename_Message"),
                            (Path.GetFileName(fileList.First()))),
                        LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(
                            "_DialogBox_Error_Header"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                    doContinueWithPrint = false;
                }
                if (existingFiles.Any())
                {
                    // Only the first existing file is named in the prompt; Yes continues and No
                    // returns false.
                    doContinueWithPrint = MessageBox.Show(
                                              String.Format(LantavoLocalization.CurrentCulture.Culture,
                                                  LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(
                                                      "_DialogBox_FileOverwrite_Message"),
                                                  Path.GetFileName(existingFiles.First())) +
                                              "\n" +
                                              LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(
                                                  "_DialogBox_ContinueQuestion_Message"),
                                              LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(
                                                  "_DialogBox_Warning_Header"),
                                              MessageBoxButton.YesNo,
                                              MessageBoxImage.Exclamation
                        ) == MessageBoxResult.Yes;
                }
            }
            return doContinueWithPrint;
        }

        // Uses CopyCounter + 1 without storing it, which is the number the next
        // GenerateNewJobTitle will assign. With counter 4 and pageNumber 2, the arguments are 5
        // and 2.
        private string GetJobTitleForConcurrentPrint(int pageNumber)
        {
            string caption =
                LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_ConcurrentCopyJobTitle");
            return LantavoLocalization.CurrentCulture.Culture.Format(caption, new object[]
            {
                ClientSettingController.ClientSetting.CopyCounter + 1,
                pageNumber
            });
        }

        protected override bool JobIsMultiplePaged()
        {
            // A null job item counts as not multi-paged; otherwise more than one set, or collation
            // on, makes it multi-paged.
            return CurrentJobItem != null && ((CurrentJobItem.SetCount > 1) || CurrentJobItem.SetCollate);
        }

        protected override void DoWorkBeforeJobSubmission()
        {
            // With concurrent print, the single-page job from SubmitSingleFileJob already prints
            // one set with SetCount 1, so the copy job loses one set. For example, 3 sets become
            // 2, and a count of 1 stays 1.
            if (CurrentJobItem.ConcurrentPrint && CurrentJobItem.SetCount > 1)
            {
                CurrentJobItem.SetCount--;
            }
            // Advances the counter by the numbers used in ExpandScanFilenames: one in multipage
            // mode, otherwise one per unfiltered file. It does not change when every file is
            // Filtered.
            if (CurrentJobItem.JobFiles.Any(x => x.ScanSetting.ScanStatus != LantavoProcessingStatuses.Filtered))
            {
                if (WorkingFileTemplate.ScanSetting.DoMultipage)
                    NamingSchemaCounter++;
                else
                    NamingSchemaCounter += CurrentJobItem.JobFiles.Count(x => x.ScanSetting.ScanStatus != LantavoProcessingStatuses.Filtered);
            }
            // The base submission work runs after these adjustments.
            base.DoWorkBeforeJobSubmission();
        }

        protected override void RegisterJobItem(LantavoJobItem jobItem)
        {
            // The old handler is detached first so that only the newest job item drives
            // CurrentJobItem_PropertyChanged. Passing null just clears the tracking.
            base.RegisterJobItem(jobItem);
            if (_lastJobItem != null)
                _lastJobItem.PropertyChanged -= CurrentJobItem_PropertyChanged;
            _lastJobItem = jobItem;
            if (jobItem != null)
                jobItem.PropertyChanged += CurrentJobItem_PropertyChanged;
        }

        public override void Cleanup()
        {
            // Reverses the three subscriptions made in the constructor before the base cleanup
            // runs.
            LantavoViewModelLocator.ImageProUiViewModelStatic.PropertyChanged -= ImageProUiViewModelStatic_PropertyChanged;
            Messenger.Default.Unregister<LantavoJobOpenedMessageObject>(this, HandleMessageObject);
            Messenger.Default.Unregister<LantavoQueryJobOpenedMessageObject>(this, HandleMessageObject);
            base.Cleanup();
        }

        protected async Task SubmitSingleFileJob(LantavoJobFile jobFile)
        {
            // Without authentication nothing is submitted; the method only traces an error.
            LantavoAuthenticationContainer authentication = AuthenticationProvider.Authentication;
            if (authentication != null)
            {
                // A separate key, so the concurrent print job is stored apart from the copy job it
                // comes from.
                Guid guidForConcurrentPrint = Guid.NewGuid();
                const LantavoSubmissionMode mode = LantavoSubmissionMode.PrintPreferActive;
                LantavoJobItem jobItem = await JobItemsController.ConstructNewJobItemAsync(guidForConcurrentPrint, JobType);
                // Content comes from the source job item, and the set count is then forced to 1.
                jobItem.CopyContentFrom(jobFile.JobItem);
                jobItem.SetCount = 1;
                LantavoJobFile newJobFile =
                    LantavoJobItemHelperStatic.CreateJobFileStructureWithInitialization(jobFile, Providers);
                newJobFile.FileIndex = 0;
                // Files marked Filtered are skipped by the filename expansion, counter and
                // overwrite checks in this class.
                newJobFile.ScanSetting.ScanStatus = LantavoProcessingStatuses.Filtered;
                // Copies the first area rectangle of the first page from the copied file; First
                // throws if either list is empty. Placement is then recalculated for the copied
                // rectangle.
                LantavoJobArea printJobArea = newJobFile.JobPages.First().JobAreas.First();
                LantavoJobArea copyJobArea = jobFile.JobPages.First().JobAreas.First();
                printJobArea.Rectangle.CopyContentFrom(copyJobArea.Rectangle);
                printJobArea.CalculateEffectiveScalingPlacement(true);
                // Adds the ConcurrentPrint flag to the job type instead of replacing it, so the
                // Copy type is kept.
                jobItem.JobType |= LantavoJobTypes.ConcurrentPrint;
                jobItem.JobFiles.Add(newJobFile);
                jobItem.JobPages.ClearAndAdd(newJobFile.JobPages);
                // The page number is the source job item's file count at this moment, so it
                // includes the file that was just scanned.
                jobItem.JobTitle = GetJobTitleForConcurrentPrint(jobFile.JobItem.JobFiles.Count);

                // must be started as a task: the events is called from inside this service itself and needs to 
                // complete BEFORE this service can be called to take the lock!
                await Task.Factory.StartNew(() => JobItemsController.SubmitJobItem(guidForConcurrentPrint, mode, authentication.AuthenticationToken));
            }
            else
            {
                LantavoTracer.TraceError("No authentication, job submission not done");
            }
        }

        // Acts only when scaling is ScaleToFit or ScaleToPrinter and the target is an installed
        // printer; all other cases leave the file unchanged.
        private static void FixupAutoScaling(LantavoJobFile jobFile)
        {
            if (jobFile.UnitaryScalingSetting.ScaleBy == LantavoScaleBy.ScaleToFit ||
                jobFile.UnitaryScalingSetting.ScaleBy == LantavoScaleBy.ScaleToPrinter)
            {
                // Stays 0 when the printer has no media size matching the feeder media size id.
                double paperWidth = 0.0;

                // The following feature is only supported for printers (e.g. not Hotfolder etc.)
                var printer = jobFile.UnitaryTarget as LantavoInstalledPrinter;
                if (printer != null)
                {
                    // (*) scale to fit/printer: "landscape"/"portrait" always takes the paper width
                    //     into account, i.e. if landscape or portrait are chosen explicitly. Also, the scaling is
                    //     explicitly set to either percentage or mm/inch. This is done to match the scaling 
                    //     after scan with the scaling of Print.

                    // Find paper width for this printer/paper size.
                    LantavoMediaSize paperSize =
                        printer.PrinterStateInfo.MediaSizes.MediaSizes.FirstOrDefault(
                            x => x.Id == jobFile.UnitaryFeederMediaSizeId);
                    if (paperSize != null)
                    {
                        paperWidth = paperSize.X;
                    }

                    // A rotation of ±90 sets ScaleToFit; every other rotation sets ScaleToPrinter.
                    switch (jobFile.UnitaryUserRotation)
                    {
                        case LantavoRotation.Minus90:
                        case LantavoRotation.Plus90:
                        {
                            jobFile.UnitaryScalingSetting.ScaleBy = LantavoScaleBy.ScaleToFit;
                            break;
                        }
                        default:
                        {
                            jobFile.UnitaryScalingSetting.ScaleBy = LantavoScaleBy.ScaleToPrinter;
                            break;
                        }
                    }

                    // Set scaling dimension to the longer/shorter direction. This is done independend of which
                    // rotation is selected from the ribbon from the user: Because the actual scaling is done after scan
                    // in the finishing area, the finishing area may have different values from the UnitaryScalingSetting.
                    jobFile.UnitaryScalingSetting.Width = paperWidth;
                    // Width and height both get the paper width. For example, a media size with X
                    // = 210 sets both to 210, and an unmatched size sets both to 0.
                    jobFile.UnitaryScalingSetting.Height = paperWidth;
                }
            }
        }
    }
}
