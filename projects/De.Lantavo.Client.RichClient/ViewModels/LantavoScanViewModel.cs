/*
 * A scan-to-file view model that computes when scanning is allowed and adds a rescan command that
 * repeats the last submitted job under the same file number. Property changes on the view model
 * and on its current scan setting go through two handlers, which recompute the button state and
 * whether the rescan command can run. Just before submission, a deep copy of the working template
 * is saved. A rescan restores that copy, moves the naming counter back once and marks a rescan as
 * pending. A later submission, or a new scan on an empty job, moves the counter forward again and
 * clears the pending mark.
 */
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.DorraRo;
using De.DorraRo.Localization;
using De.DorraRo.Model;
using GalaSoft.MvvmLight.Command;
using Ninject;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    [LantavoFeaturePart("MonoScan", "ColorScan")]
    public class LantavoScanViewModel : LantavoScanViewModelBase
    {
        /// <summary>
        /// Snapshot taken in DoWorkBeforeJobSubmission and cleared by DoResetJob; while it is null
        /// the rescan command cannot execute.
        /// </summary>
        private LantavoJobFile _lastWorkingFileTemplate;

        /// <summary>
        /// Set between a rescan's counter decrement and the step that gives the number back, so
        /// repeated rescans decrement only once.
        /// </summary>
        private bool _rescanPending;

        private RelayCommand _doRescanCommand;

        /// <summary>
        /// Created on first access; exceptions from the rescan are traced, not rethrown, and
        /// CanExecute is re-queried when IsActive or ScanButtonEnabled change.
        /// </summary>
        public RelayCommand DoRescanCommand => _doRescanCommand ?? (_doRescanCommand = new RelayCommand(
            delegate
            {
                try
                {
                    DoRescan();
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }, () => IsActive && ScanButtonEnabled && _lastWorkingFileTemplate != null));

        [Inject]
        public LantavoScanViewModel(ILantavoJobItemsController jobItemsController, ILantavoScanController scanController, ILantavoScanPreviewManager<BitmapSource> scanPreviewManager, ILantavoScannerController scannerController, ILantavoAuthenticationProvider authenticationProvider, ILantavoClientSettingController<LantavoImageProClientSetting> clientSettingController, ILantavoJobQueuesController jobQueuesController, ILantavoConnectionController connectionController, ILantavoProviders providers)
            : base(jobItemsController, scanController, scanPreviewManager, scannerController, authenticationProvider, clientSettingController, jobQueuesController, connectionController, providers)
        {
            base.JobType = LantavoJobTypes.IpScanJob;
            base.JobKey = Guid.NewGuid();
            base.ShowEnhancedPreviewSpecifier = "Scan";
            // Removed again in Cleanup so the view model does not keep handling its own events
            // after teardown.
            base.PropertyChanged += This_PropertyChanged;
        }

        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "WorkingFileTemplate":
                        // The remove button is shown only while the working template is set to
                        // multipage.
                        base.RemoveButtonIsVisible = JobIsMultiplePaged();
                        break;
                    case "IsActive":
                    case ScanButtonEnabledPropertyName:
                        DoRescanCommand.RaiseCanExecuteChanged();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Attached only to the scan setting that RegisterScanSetting installs, so it reacts to
        /// edits of the current setting.
        /// </summary>
        private void ScanSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Toggling multipage changes whether the preview-before-submit rule limits the
                    // scan button, so enabled state, visibility and the remove button are all
                    // recomputed.
                    case "DoMultipage":
                        CalculateScanButtonEnabled();
                        CalculateScanButtonIsVisible();
                        base.RemoveButtonIsVisible = JobIsMultiplePaged();
                        break;
                    case "FileName":
                    case "FileDestinationFolder":
                        CalculateScanButtonEnabled();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public override string GetDirtyIssuesHeader()
        {
            return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForButton(LantavoLocalizationButton.IpScan, LantavoLocalizationPurpose.Filter);
        }

        protected override void UpdateIsActive()
        {
            // Active only when the scan tab is visible and the print, copy and rename tabs are all
            // hidden; for example, a visible scan tab together with a visible copy tab gives
            // false.
            base.IsActive = !(LantavoViewModelLocator.ImageProUiViewModelStatic.IsPrintTabVisible || !LantavoViewModelLocator.ImageProUiViewModelStatic.IsScanTabVisible || LantavoViewModelLocator.ImageProUiViewModelStatic.IsCopyTabVisible || LantavoViewModelLocator.ImageProUiViewModelStatic.IsRenameTabVisible);
        }

        protected override void RegisterScanSetting(LantavoScanSetting newScanSetting)
        {
            // Detaching before the base replaces the setting stops the old setting from still
            // recomputing this view model's buttons.
            if (base.CurrentScanSetting != null)
            {
                base.CurrentScanSetting.PropertyChanged -= ScanSetting_PropertyChanged;
            }

            base.RegisterScanSetting(newScanSetting);
            if (base.CurrentScanSetting != null)
            {
                base.CurrentScanSetting.PropertyChanged += ScanSetting_PropertyChanged;
            }
        }

        protected override double GetResolutionFactor()
        {
            return 1.0;
        }

        protected override void DoResetJob()
        {
            base.DoResetJob();
            // Dropping the snapshot disables the rescan command until the next submission.
            _lastWorkingFileTemplate = null;
        }

        protected override string GenerateNewJobTitle()
        {
            return null;
        }

        protected override bool CheckScanAllowed()
        {
            // Folder and overwrite checks run only for a single-page job without
            // preview-before-submit; a missing folder returns false before any overwrite prompt
            // appears.
            if (!PreviewScanBeforeSubmit && !JobIsMultiplePaged())
            {
                if (CheckFolderExists())
                {
                    return CheckOverwrite();
                }

                return false;
            }

            return true;
        }

        protected override void DoScan()
        {
            // A rescan that never reached submission and left no page in the job gives back the
            // file number it borrowed; further pages of the rescanned job keep its number.
            if (_rescanPending && (CurrentJobItem == null || !CurrentJobItem.JobFiles.Any()))
            {
                // For example, if a submission moved the counter from 4 to 5 and a rescan set it
                // back to 4, this restores 5.
                NamingSchemaCounter++;
                _rescanPending = false;
            }

            base.DoScan();
        }

        protected override bool JobIsMultiplePaged()
        {
            if (base.WorkingFileTemplate != null && base.WorkingFileTemplate.ScanSetting != null)
            {
                return base.WorkingFileTemplate.ScanSetting.DoMultipage;
            }

            return false;
        }

        protected override void DoWorkAfterJobSubmission()
        {
            base.DoWorkAfterJobSubmission();
            // Moves the counter past the number just used and ends any rescan. For example, a
            // rescan brought the counter back from 5 to 4; this puts it at 5 again, so the
            // rescanned job used 4.
            NamingSchemaCounter++;
            _rescanPending = false;
        }

        protected override void ExpandScanFilenames()
        {
            // One name is expanded from the current counter and given to every file in the job.
            // The extension is removed, and FileNameForTemplate keeps the unexpanded template
            // name.
            string expandedFilename = ExpandToFullFilename(base.WorkingFileTemplate.ScanSetting, NamingSchemaCounter);
            foreach (LantavoJobFile jobFile in base.CurrentJobItem.JobFiles)
            {
                jobFile.ScanSetting.FileName = Path.GetFileNameWithoutExtension(expandedFilename);
                jobFile.ScanSetting.FileNameForTemplate = base.WorkingFileTemplate.ScanSetting.FileName;
                jobFile.ScanSetting.FileDestinationFolder = base.WorkingFileTemplate.ScanSetting.FileDestinationFolder;
            }
        }

        protected override void DoWorkBeforeJobSubmission()
        {
            base.DoWorkBeforeJobSubmission();
            // The deep clone keeps the snapshot unchanged when the working template is edited
            // afterwards.
            _lastWorkingFileTemplate = base.WorkingFileTemplate.DeepClone();
        }

        protected override void CalculateScanButtonEnabled()
        {
            // The scanner and scan process must be idle and ready, a job must exist, and the
            // template needs a non-blank file name and destination folder.
            bool isEnabled = !ScanInProgress && !WaitingForSubmissionToComplete && ScannerReadyToScan && !WaitingForScanResult && ScanProcessFinished
                && base.CurrentJobItem != null
                && !string.IsNullOrWhiteSpace(base.WorkingFileTemplate?.ScanSetting?.FileName)
                && !string.IsNullOrWhiteSpace(base.WorkingFileTemplate?.ScanSetting?.FileDestinationFolder);
            // With preview-before-submit on a single-page job, scanning is allowed only while the
            // job has no files yet, which limits it to one page per job.
            if (isEnabled && PreviewScanBeforeSubmit && !JobIsMultiplePaged())
            {
                isEnabled = base.CurrentJobItem != null && !base.CurrentJobItem.JobFiles.Any();
            }

            // Manually sized dimensions must be positive; a dimension set to automatic is not
            // checked.
            if (base.WorkingFileTemplate != null)
            {
                if (!base.WorkingFileTemplate.ScanSetting.AutomaticHeight)
                {
                    isEnabled = isEnabled && base.WorkingFileTemplate.ScanSetting.ScanSize.Height > 0.0;
                }

                if (!base.WorkingFileTemplate.ScanSetting.AutomaticWidth)
                {
                    isEnabled = isEnabled && base.WorkingFileTemplate.ScanSetting.ScanSize.Width > 0.0;
                }
            }

            ScanButtonEnabled = isEnabled;
            // Cancel is enabled only while a scan is running, whatever the scan button state.
            CancelButtonEnabled = ScanInProgress;
        }

        public override void Cleanup()
        {
            base.PropertyChanged -= This_PropertyChanged;
            base.Cleanup();
        }

        private void DoRescan()
        {
            // Overwrites the working template's contents with the snapshot of the last submitted
            // template.
            base.WorkingFileTemplate.CopyContentFrom(_lastWorkingFileTemplate);
            // Only the first rescan since the last submission steps the counter back, so the
            // rescan reuses the submitted job's number.
            if (!_rescanPending)
            {
                NamingSchemaCounter--;
                _rescanPending = true;
            }

            // Calls the base scan directly, bypassing this class's DoScan override, so the
            // pending-rescan check does not run for the rescan itself.
            base.DoScan();
        }

        protected override void FixupTemplateBeforeScan(bool incrementCounter)
        {
            base.FixupTemplateBeforeScan(incrementCounter);
            if (base.WorkingFileTemplate.ScanSetting != null)
            {
                // Marks the setting as not scanned before each scan.
                base.WorkingFileTemplate.ScanSetting.ScanStatus = LantavoProcessingStatuses.NotScanned;
            }
        }

        protected override bool CheckOverwrite()
        {
            bool result = true;
            if (ShowOverwriteWarning)
            {
                // Only the first job file's full path is checked for an existing file.
                string fullFilename = base.CurrentJobItem.JobFiles.First().ScanSetting.FullFilename;
                bool fileExists = false;
                try
                {
                    fileExists = File.Exists(fullFilename);
                }
                catch (Exception)
                {
                    MessageBox.Show(string.Format(LantavoLocalization.CurrentCulture.Culture, LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_InvalidFilename_Message"), Path.GetFileName(fullFilename)), LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_Error_Header"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    result = false;
                }

                // When the check above threw, fileExists stays false, so the result stays false and no
                // overwrite prompt follows.
                if (fileExists)
                {
                    // Answering Yes allows the scan; No blocks it.
                    result = MessageBox.Show(string.Format(LantavoLocalization.CurrentCulture.Culture, LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_FileOverwrite_Message"), Path.GetFileName(fullFilename)) + "\n" + LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_ContinueQuestion_Message"), LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_Warning_Header"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes;
                }
            }

            return result;
        }
    }
}
