using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo;
using De.DorraRo.Model;
using GalaSoft.MvvmLight.Command;
using Ninject;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using De.DorraRo.Localization;
using De.Lantavo.Client.XamlTools;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Forms;
using System.Collections.Specialized;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    /// <summary>
    ///     ViewModel representing the data of the ribbon group for the file settings.
    /// </summary>
    /// <remarks>
    ///     Used together with the <see cref="RibbonGroupFileSetting"/> WPF control within the main ribbon of the
    ///     DORRELOR ImagePro application.
    /// </remarks>
    /// <seealso cref="LantavoJobAwareViewModelBase" />
    public class LantavoRibbonGroupFileSettingViewModel : LantavoJobAwareViewModelBase
    {
        /// <summary>
        ///     The controller used for the collection of available <see cref="LantavoFilenameMacro"/>s.
        /// </summary>
        private ILantavoListEntryProvider<LantavoFilenameMacro> _filenameMacroProvider;

        /// <summary>
        ///     The controller used for the collection of available <see cref="LantavoFileFormatOutputPreset"/>s.
        /// </summary>
        private readonly ILantavoListEntryProvider<LantavoFileFormatOutputPreset> _fileFormatOutputPresetProvider;

        /// <summary>
        ///     Is adjusting the <see cref="LantavoCheckableValue{T}.IsChecked"/> properties of the instances within
        ///     <see cref="OutputResolutionWrapper"/> or <see cref="OutputFileTypesWrapper"/> currently going on?
        /// </summary>
        /// <remarks>
        ///     If this field is <c>true</c>, property changes of the instances within
        ///     <see cref="OutputResolutionWrapper"/> or <see cref="OutputFileTypesWrapper"/> are ignored.
        ///     Instead the respective instances will be reset to have a chance to be identified by users again.
        /// </remarks>
        private bool _isAdjustingIsChecked;

        /// <summary>
        ///     Flag for setting the
        ///     <see cref="LantavoFileFormatOutputPresetViewModel"/>'s
        ///     <see cref="LantavoFileFormatOutputPresetViewModel.CopyDataToViewModelFromSetting"/> method.
        /// </summary>
        private bool _fileFormatOutputPresetViewModelCopyDataToViewModelFromSettingIsActive;

        /// <summary>
        ///     The property name for the <see cref="ScanSetting"/> property.
        /// </summary>
        public const string ScanSettingPropertyName = "ScanSetting";

        /// <summary>
        ///     The scan setting, that contains the file related settings.
        /// </summary>
        private LantavoScanSetting _scanSetting;

        /// <summary>
        ///     The property name for the <see cref="FileNameSelectionStart"/> property.
        /// </summary>
        public const string FileNameSelectionStartPropertyName = "FileNameSelectionStart";

        /// <summary>
        ///     The selection start within the text of the file name property of the <see cref="ScanSetting"/>.
        /// </summary>
        private int _fileNameSelectionStart;

        /// <summary>
        ///     The property name for the <see cref="FileNameSelectionLength"/> property.
        /// </summary>
        public const string FileNameSelectionLengthPropertyName = "FileNameSelectionLength";

        /// <summary>
        ///     The selection length within the text of the file name property of the <see cref="ScanSetting"/>.
        /// </summary>
        private int _fileNameSelectionLength;

        /// <summary>
        ///     Gets the view model holding the data of the selected file format output preset.
        /// </summary>
        public LantavoFileFormatOutputPresetAdministrationViewModel FileFormatOutputPresetViewModel { get; }

        /// <summary>
        ///     This command refreshes the views of the file destination folder if available.
        /// </summary>
        private RelayCommand _fileDestinationFolderCommand;

        /// <summary>
        ///     This command processes a click onto the setDoMultipage menu item.
        /// </summary>
        private RelayCommand<bool> _setDoMultipageCommand;

        /// <summary>
        ///     This command toggles the <see cref="LantavoScanSetting.DoScanToFile"/> property.
        /// </summary>
        private RelayCommand _toggleDoScanToFileCommand;

        /// <summary>
        ///     This command processes a click onto a placeholder menu item.
        /// </summary>
        private RelayCommand<LantavoFilenameMacro> _placeholderClickCommand;

        /// <summary>
        ///     The output file types that are selectable for the current color depth.
        /// </summary>
        private readonly ObservableCollection<LantavoFileFormatOutputPreset> _outputFileTypes = new ObservableCollection<LantavoFileFormatOutputPreset>();

        /// <summary>
        ///     The lock used while adjusting the checked states.
        /// </summary>
        private readonly object _lockAdjustingIsChecked = new object();

        /// <summary>
        ///     Gets or sets the scan setting, that contains the file related settings.
        /// </summary>
        /// <value>
        ///     The scan setting, that contains the file related settings.
        /// </value>
        public LantavoScanSetting ScanSetting
        {
            get { return _scanSetting; }

            set
            {
                if (_scanSetting != value)
                {
                    if (_scanSetting != null)
                    {
                        // Handlers are moved from the old setting to the new one so that edits to
                        // a setting no longer shown do not drive this ribbon group.
                        _scanSetting.PropertyChanged -= ScanSetting_PropertyChanged;
                        // Assumes FileFormatOutputSetting is not null on any setting assigned
                        // here.
                        _scanSetting.FileFormatOutputSetting.PropertyChanged -= FileFormatOutputSetting_PropertyChanged;
                    }

                    _scanSetting = value;

                    if (_scanSetting != null)
                    {
                        _scanSetting.PropertyChanged += ScanSetting_PropertyChanged;
                        _scanSetting.FileFormatOutputSetting.PropertyChanged += FileFormatOutputSetting_PropertyChanged;
                    }

                    // Raising this also runs This_PropertyChanged, which refilters the file types
                    // and re-syncs both checked groups.
                    RaisePropertyChanged(ScanSettingPropertyName);
                }
            }
        }

        /// <summary>
        ///     The possible output file types along with their selections states for controls.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         This array is synchronized with the <see cref="_outputFileTypes"/> array.
        ///     </para>
        /// </remarks>
        public LantavoSynchronizedCollectionHolder<LantavoFileFormatOutputPreset, LantavoCheckablePreset<LantavoFileFormatOutputPreset>> OutputFileTypesWrapper { get; }

        /// <summary>
        ///     The possible output resolutions along with their selections states for controls.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         This array is synchronized with the <see cref="LantavoScanSetting.SelectableOutputResolutions"/>
        ///         array.
        ///     </para>
        /// </remarks>
        public LantavoSynchronizedCollectionHolder<double, LantavoCheckablePreset<double>> OutputResolutionWrapper { get; }

        /// <summary>
        ///     Gets or sets the beginning of the selection within text of the file name property of the
        ///     <see cref="ScanSetting"/>.
        /// </summary>
        /// <value>
        ///     The beginning of the selection within text of the file name property of the <see cref="ScanSetting"/>.
        /// </value>
        public int FileNameSelectionStart
        {
            get { return _fileNameSelectionStart; }
            
            set
            {
                if (_fileNameSelectionStart != value)
                {
                    _fileNameSelectionStart = value;
                    RaisePropertyChanged(FileNameSelectionStartPropertyName);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the length of the selection within text of the file name property of the
        ///     <see cref="ScanSetting"/>.
        /// </summary>
        /// <value>
        ///     The length of the selection within text of the file name property of the <see cref="ScanSetting"/>.
        /// </value>
        public int FileNameSelectionLength
        {
            get { return _fileNameSelectionLength; }

            set
            {
                if (_fileNameSelectionLength != value)
                {
                    _fileNameSelectionLength = value;
                    RaisePropertyChanged(FileNameSelectionLengthPropertyName);
                }
            }
        }

        /// <summary>
        ///     Gets the list of possible placeholders the user can insert into the file destination.
        /// </summary>
        /// <value>
        ///     The list of possible placeholders the user can insert into the file destination.
        /// </value>
        public ObservableCollection<LantavoFilenameMacro> FilenamePlaceholders
        {
            get
            {
                return _filenameMacroProvider.ActiveListEntries;
            }
        }

        /// <summary>
        ///     Gets the command to refreshes the views of the file destination folder if available.
        /// </summary>
        /// <value>
        ///     The command to refreshes the views of the file destination folder if available.
        /// </value>
        public RelayCommand FileDestinationFolderCommand
        {
            get
            {
                return _fileDestinationFolderCommand ??
                       (_fileDestinationFolderCommand = new RelayCommand(() => FileDestinationFolderCommandAction()));
            }
        }

        /// <summary>
        ///     Gets the command to process a click onto the setDoMultipage menu item.
        /// </summary>
        /// <value>
        ///     The command to process a click onto the setDoMultipage menu item.
        /// </value>
        public RelayCommand<bool> SetDoMultipageCommand
        {
            get
            {
                return _setDoMultipageCommand ??
                       (_setDoMultipageCommand =
                            new RelayCommand<bool>(
                                x =>
                                {
                                    try
                                    {
                                        if (ScanSetting != null)
                                        {
                                            ScanSetting.DoMultipage = x;
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        LantavoTracer.TraceException(exception);
                                    }
                                },
                                x =>
                                    ScanSetting != null && ScanSetting.FileFormatOutputSetting != null &&
                                    ScanSetting.FileFormatOutputSetting.MultipageAllowed));
            }
        }

        /// <summary>
        ///     Gets the command to toggle the <see cref="LantavoScanSetting.DoScanToFile"/> property.
        /// </summary>
        /// <value>
        ///     Get the command to toggle the <see cref="LantavoScanSetting.DoScanToFile"/> property.
        /// </value>
        public RelayCommand ToggleDoScanToFileCommand
        {
            get
            {
                return _toggleDoScanToFileCommand ??
                       (_toggleDoScanToFileCommand =
                            new RelayCommand(
                                () =>
                                {
                                    try
                                    {
                                        if (ScanSetting != null)
                                        {
                                            bool doScanToFile =
                                                ScanSetting.ScanStatus != LantavoProcessingStatuses.ScanToFileSkipped;
                                            ScanSetting.ScanStatus = doScanToFile ? LantavoProcessingStatuses.ScanToFileSkipped : LantavoProcessingStatuses.Default;

                                            if (CurrentJobItem != null)
                                            {
                                                // Every file of the current job gets the same
                                                // status, so the toggle applies to all of the job's
                                                // scans.
                                                foreach (LantavoJobFile jobFile in CurrentJobItem.JobFiles)
                                                {
                                                    jobFile.ScanSetting.ScanStatus = ScanSetting.ScanStatus;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        LantavoTracer.TraceException(exception);
                                    }
                                },
                                () => ScanSetting != null));
            }
        }

        /// <summary>
        ///     Gets the command to process a click onto a placeholder menu item.
        /// </summary>
        /// <value>
        ///     The command to process a click onto a placeholder menu item.
        /// </value>
        public RelayCommand<LantavoFilenameMacro> PlaceholderClickCommand
        {
            get
            {
                return _placeholderClickCommand ??
                       (_placeholderClickCommand =
                            new RelayCommand<LantavoFilenameMacro>(placeholder =>
                            {
                                try
                                {
                                    // Assumes the command parameter is never null; a null
                                    // parameter throws here and is only traced.
                                    InsertMacroIntoText(placeholder.Macro);
                                }
                                catch (Exception exception)
                                {
                                    LantavoTracer.TraceException(exception);
                                }
                            }));
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="LantavoRibbonGroupFileSettingViewModel"/> class.
        /// </summary>
        /// <param name="jobItemsController">The controller for the job items.</param>
        /// <param name="userAccountingController">The controller for the user accounting service.</param>
        /// <param name="filenameMacroProvider">The controller for the filename macros provider.</param>
        /// <param name="providers">The controller collection to provide access to controllers of all supported objects.</param>
        /// <param name="featureManager">
        ///     The feature manager is needed so that properties of this view model can be bound to special features.
        /// </param>
        [Inject]
        public LantavoRibbonGroupFileSettingViewModel(ILantavoJobItemsController jobItemsController,
            ILantavoUserAccountingController userAccountingController, ILantavoListEntryProvider<LantavoFilenameMacro> filenameMacroProvider, 
            ILantavoProviders providers, ILantavoFeatureManager featureManager) :
            base(jobItemsController)
        {
            if (userAccountingController == null)
            {
                throw new ArgumentNullException(nameof(userAccountingController));
            }
            if (featureManager == null)
            {
                throw new ArgumentNullException(nameof(featureManager));
            }
            if (providers == null)
            {
                throw new ArgumentNullException(nameof(providers));
            }
            if (filenameMacroProvider == null)
            {
                throw new ArgumentNullException(nameof(filenameMacroProvider));
            }
            if (providers.FileFormatOutputPresetProvider == null)
            {
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("{0}.{1} is null", nameof(providers), nameof(providers.FileFormatOutputPresetProvider)));
            }

            _fileFormatOutputPresetProvider = providers.FileFormatOutputPresetProvider;
            // Subscribed to the provider's collection, which may outlive this view model, so
            // Cleanup has to unsubscribe.
            _fileFormatOutputPresetProvider.ActiveListEntries.CollectionChanged += FileFormatOutputPresetController_ActiveListEntries_CollectionChanged;
            
            OutputResolutionWrapper =
                new LantavoSynchronizedCollectionHolder<double, LantavoCheckablePreset<double>>(ConvertFromOutputResolution,
                    ConvertToOutputResolution, CleanOutputResolution);
            var wrapperSourceResolutions = new LantavoObservableCollection<double>();
            // The wrapper keeps its own copy of the selectable resolutions, so it does not track
            // later changes to that list.
            wrapperSourceResolutions.ClearAndAdd(LantavoScanSetting.SelectableOutputResolutions);
            OutputResolutionWrapper.SourceItems = wrapperSourceResolutions;
            OutputResolutionWrapper.PropertyChanged += OutputResolutionsWrapper_PropertyChanged;

            OutputFileTypesWrapper =
                new LantavoSynchronizedCollectionHolder<LantavoFileFormatOutputPreset, LantavoCheckablePreset<LantavoFileFormatOutputPreset>>(ConvertFromOutputFileType,
                    ConvertToOutputFileType, CleanOutputFileType);
            OutputFileTypesWrapper.SourceItems = _outputFileTypes;
            OutputFileTypesWrapper.PropertyChanged += OutputFileTypesWrapper_PropertyChanged;
            
            // The preset view model is a static shared instance, so the handler attached here has
            // to be detached again.
            FileFormatOutputPresetViewModel = LantavoViewModelLocator.FileFormatOutputPresetWorkingViewModelStatic;
            FileFormatOutputPresetViewModel.PropertyChanged += FileFormatOutputPresetAdministrationViewModel_PropertyChanged;
            _filenameMacroProvider = filenameMacroProvider;
            PropertyChanged += This_PropertyChanged;
        }

        /// <summary>
        ///     Process the <see cref="FileDestinationFolderCommand"/> command.
        /// </summary>
        private void FileDestinationFolderCommandAction()
        {
            FolderBrowserDialog folderBrowserDialog = null;
            try
            {
                folderBrowserDialog = new FolderBrowserDialog();
                // The old folder is only preselected if it still exists; otherwise the dialog
                // opens on its own default.
                if (Directory.Exists(ScanSetting.FileDestinationFolder))
                {
                    folderBrowserDialog.SelectedPath = ScanSetting.FileDestinationFolder;
                }
                folderBrowserDialog.Description =
                    LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(
                        "FolderBrowserDialog_SelectFileDestinationFolder_Description");

                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    // A cancelled dialog leaves the destination folder unchanged.
                    ScanSetting.FileDestinationFolder = folderBrowserDialog.SelectedPath;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
            finally
            {
                folderBrowserDialog?.Dispose();
            }
        }

        /// <summary>
        ///     Refreshes the items within the <see cref="OutputFileTypesWrapper"/>.
        /// </summary>
        private void RefreshOutputFileTypes()
        {
            LantavoCheckablePreset<LantavoFileFormatOutputPreset> lastCheckableFileFormatOutputPreset =
                OutputFileTypesWrapper.SelectedItem;

            // When there is no scan setting available, no color depth restriction applies,
            // so all active output file types are offered.
            LantavoColorDepths scanColorDepth = default(LantavoColorDepths);
            if (ScanSetting != null)
            {
                scanColorDepth = ScanSetting.CurrentColorDepths();
            }

            // Clearing the source collection empties the synchronized wrapper as well, so the
            // previously selected wrapper item was saved above before this step.
            _outputFileTypes.Clear();
            // HasFlag with the default color depth is always true, so without a scan setting every
            // active preset is offered; with one, a preset must support every flag of the current
            // depth.
            foreach (LantavoFileFormatOutputPreset fileFormatOutputPreset in _fileFormatOutputPresetProvider.ActiveListEntries.Where(x => x.Setting.ColorDepths.HasFlag(scanColorDepth)))
            {
                _outputFileTypes.Add(fileFormatOutputPreset);
            }

            if (lastCheckableFileFormatOutputPreset != null)
            {
                lastCheckableFileFormatOutputPreset =
                    OutputFileTypesWrapper.Items.FirstOrDefault(
                        x => lastCheckableFileFormatOutputPreset.Value.ContentEquals(x.Value));
            }
            if (lastCheckableFileFormatOutputPreset == null)
            {
                lastCheckableFileFormatOutputPreset = OutputFileTypesWrapper.Items.FirstOrDefault();
            }
            OutputFileTypesWrapper.SelectedItem = lastCheckableFileFormatOutputPreset;
        }

        /// <summary>
        ///     Converts the settings values for the services of the <paramref name="checkableOutputFileType"/>
        ///     from the used plugin into the value type.
        /// </summary>
        /// <param name="checkableOutputFileType">The checkable output file type to convert.</param>
        /// <returns>
        ///     The converted output file type.
        /// </returns>
        /// <seealso cref="ConvertFromOutputResolution(double)"/>
        private LantavoCheckablePreset<LantavoFileFormatOutputPreset> ConvertFromOutputFileType(
            LantavoFileFormatOutputPreset checkableOutputFileType)
        {
            // Each new item is created checked or unchecked by comparing it against the setting's
            // current preset; with no setting this is null.
            var convertedOutputFileType = new LantavoCheckablePreset<LantavoFileFormatOutputPreset>(checkableOutputFileType,ScanSetting?.FileFormatOutputPreset);
            
            convertedOutputFileType.PropertyChanged += CheckableOutputFileType_PropertyChanged;
            return convertedOutputFileType;
        }

        /// <summary>
        ///     Converts the value type to the settings values for the services of the 
        ///     <paramref name="checkableOutputFileType"/> of the used plugin.
        /// </summary>
        /// <param name="checkableOutputFileType">The output file type to convert.</param>
        /// <returns>
        ///     The converted output file type.
        /// </returns>
        /// <seealso cref="ConvertToOutputResolution"/>
        private LantavoFileFormatOutputPreset ConvertToOutputFileType(
            LantavoCheckablePreset<LantavoFileFormatOutputPreset> checkableOutputFileType)
        {
            return checkableOutputFileType.Value;
        }

        /// <summary>
        ///     Cleans the <paramref name="checkableOutputFileType"/> that has been removed.
        /// </summary>
        /// <param name="outputFileType">
        ///     The value which has been removed from the source collection.
        /// </param>
        /// <param name="checkableOutputFileType">
        ///     The checkable output file type that has been removed from the <see cref="OutputFileTypesWrapper"/>.
        /// </param>
        private void CleanOutputFileType(LantavoFileFormatOutputPreset outputFileType,
            LantavoCheckablePreset<LantavoFileFormatOutputPreset> checkableOutputFileType)
        {
            checkableOutputFileType.PropertyChanged -= CheckableOutputFileType_PropertyChanged;
        }

        /// <summary>
        ///     Adjusts the <see cref="LantavoCheckablePreset{T}.IsChecked"/> property of the
        ///     <see cref="OutputFileTypesWrapper"/>.
        /// </summary>
        private void AdjustOutputFileTypeIsChecked()
        {
            lock (_lockAdjustingIsChecked)
            {
                // Set for the whole loop so that the IsChecked handlers accept items being
                // unchecked here instead of checking them again.
                _isAdjustingIsChecked = true;
                if (OutputFileTypesWrapper.SelectedItem != null)
                {
                    bool foundIsChecked = false;
                    foreach (LantavoCheckablePreset<LantavoFileFormatOutputPreset> checkableOutputFileType in OutputFileTypesWrapper.Items)
                    {
                        checkableOutputFileType.AdjustIsChecked(
                            OutputFileTypesWrapper.SelectedItem.Value);

                        if (checkableOutputFileType.IsChecked)
                        {
                            // SelectedItem is reassigned from inside the loop; this raises the
                            // wrapper's PropertyChanged, and that handler skips its own re-check
                            // because the flag is still set.
                            OutputFileTypesWrapper.SelectedItem = checkableOutputFileType;
                            foundIsChecked = true;
                        }
                    }
                    if (!foundIsChecked)
                    {
                        OutputFileTypesWrapper.SelectedItem = null;
                    }
                }
                _isAdjustingIsChecked = false;
            }
        }

        /// <summary>
        ///     Adjusts the <see cref="LantavoCheckablePreset{T}.IsChecked"/> property of the
        ///     <see cref="OutputFileTypesWrapper"/>.
        /// </summary>
        /// <param name="value">The value to check.</param>
        private void AdjustOutputFileTypeIsChecked(LantavoFileFormatOutputSetting value)
        {
            lock (_lockAdjustingIsChecked)
            {
                _isAdjustingIsChecked = true;
                if (value != null && OutputFileTypesWrapper.SelectedItem != null &&
                    !OutputFileTypesWrapper.SelectedItem.Value.Setting.ContentEquals(value, ConfirmOnSubmissionHandling.Ignore))
                {
                    bool foundIsChecked = false;
                    foreach (LantavoCheckablePreset<LantavoFileFormatOutputPreset> checkableOutputFileType in OutputFileTypesWrapper.Items)
                    {
                        // Compares against the setting itself rather than the selected preset, so
                        // a setting edited by hand to match another preset moves the check to that
                        // preset.
                        checkableOutputFileType.IsChecked = checkableOutputFileType.Value.Setting.ContentEquals(value, ConfirmOnSubmissionHandling.Ignore);

                        if (checkableOutputFileType.IsChecked)
                        {
                            OutputFileTypesWrapper.SelectedItem = checkableOutputFileType;
                            foundIsChecked = true;
                        }
                    }
                    if (!foundIsChecked)
                    {
                        OutputFileTypesWrapper.SelectedItem = null;
                    }
                }
                _isAdjustingIsChecked = false;
            }
        }

        /// <summary>
        ///     Converts the settings value for the output resolution from the used plugin into the value type.
        /// </summary>
        /// <param name="checkableOutputResolution">The output resolution to convert.</param>
        /// <returns>
        ///     THe converted output resolution.
        /// </returns>
        /// <seealso cref="ConvertFromOutputFileType(LantavoFileFormatOutputPreset)"/>
        private LantavoCheckablePreset<double> ConvertFromOutputResolution(double checkableOutputResolution)
        {
            var convertedOutputResolution =
                new LantavoCheckablePreset<double>(checkableOutputResolution, ScanSetting?.OutputResolution ?? 0);

            convertedOutputResolution.PropertyChanged += CheckableOutputResolution_PropertyChanged;
            return convertedOutputResolution;
        }

        /// <summary>
        ///     Converts the value type to the settings value for the output resolution of the used plugin.
        /// </summary>
        /// <param name="checkableOutputResolution">The output resolution to convert.</param>
        /// <returns>
        ///     The converted output resolution.
        /// </returns>
        /// <seealso cref="ConvertToOutputFileType"/>
        private double ConvertToOutputResolution(LantavoCheckablePreset<double> checkableOutputResolution)
        {
            return checkableOutputResolution.Value;
        }

        /// <summary>
        ///     Cleans the <paramref name="checkableOutputResolution"/> that has been removed.
        /// </summary>
        /// <param name="outputFileType">
        ///     The value which has been removed from the source collection.
        /// </param>
        /// <param name="checkableOutputResolution">
        ///     The checkable output resolution that has been removed from the <see cref="OutputResolutionWrapper"/>.
        /// </param>
        private void CleanOutputResolution(double outputFileType,
            LantavoCheckablePreset<double> checkableOutputResolution)
        {
            checkableOutputResolution.PropertyChanged -= CheckableOutputResolution_PropertyChanged;
        }

        /// <summary>
        ///     Adjusts the <see cref="LantavoCheckablePreset{T}.IsChecked"/> property of the
        ///     <see cref="OutputResolutionWrapper"/>, based on the
        ///     <see cref="LantavoCheckablePreset{T}.Value"/> in the
        ///     <see cref="OutputResolutionWrapper"/>'s <c>SelectedItem</c> property.
        /// </summary>
        private void AdjustOutputResolutionIsChecked()
        {
            lock (_lockAdjustingIsChecked)
            {
                _isAdjustingIsChecked = true;
                if (OutputResolutionWrapper.SelectedItem != null)
                {
                    bool foundIsChecked = false;
                    foreach (LantavoCheckablePreset<double> checkableOutputResolution in OutputResolutionWrapper.Items)
                    {
                        checkableOutputResolution.AdjustIsChecked(
                            OutputResolutionWrapper.SelectedItem.Value);

                        if (checkableOutputResolution.IsChecked)
                        {
                            OutputResolutionWrapper.SelectedItem = checkableOutputResolution;
                            foundIsChecked = true;
                        }
                    }

                    if (!foundIsChecked)
                    {
                        OutputResolutionWrapper.SelectedItem = null;
                    }
                }
                _isAdjustingIsChecked = false;
            }
        }

        /// <summary>
        ///     Adjusts the <see cref="LantavoCheckablePreset{T}.IsChecked"/> property of the
        ///     <see cref="OutputResolutionWrapper"/>, based on the given <paramref name="value"/>.
        /// </summary>
        /// <param name="value">The value to check.</param>
        private void AdjustOutputResolutionIsChecked(double? value)
        {
            lock (_lockAdjustingIsChecked)
            {
                _isAdjustingIsChecked = true;
                // Unlike the overload without a parameter, a null value is not skipped: it clears
                // the resolution selection.
                bool foundIsChecked = false;
                // A null value comes from a missing scan setting.
                if (value != null)
                {
                    foreach (LantavoCheckablePreset<double> checkableOutputResolution in
                        OutputResolutionWrapper.Items)
                    {
                        checkableOutputResolution.AdjustIsChecked(value.Value);

                        if (checkableOutputResolution.IsChecked)
                        {
                            OutputResolutionWrapper.SelectedItem = checkableOutputResolution;
                            foundIsChecked = true;
                        }
                    }
                }

                if (!foundIsChecked)
                {
                    OutputResolutionWrapper.SelectedItem = null;
                }
                _isAdjustingIsChecked = false;
            }
        }

        /// <summary>
        ///     Inserts the <paramref name="insertingString"/> into the
        ///     <see cref="LantavoScanSetting.FileName"/>.
        /// </summary>
        private void InsertMacroIntoText(string insertingString)
        {
            int selectionStart = this.FileNameSelectionStart;
            int selectionLength = this.FileNameSelectionLength;

            // The current text selection is replaced by the macro, and the selection start and
            // length are updated by reference and written back so the view tracks the insertion.
            _scanSetting.FileName = LantavoNewToolsPortable.ReplaceString(_scanSetting.FileName, insertingString, ref selectionStart, ref selectionLength);
            this.FileNameSelectionStart = selectionStart;
            this.FileNameSelectionLength = selectionLength;
        }

        private void FileFormatOutputPresetController_ActiveListEntries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                RefreshOutputFileTypes();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        ///     Processes changes of properties within the <see cref="FileFormatOutputPresetViewModel"/>.
        /// </summary>
        /// <param name="sender">The sender of the property change action.</param>
        /// <param name="e">The event arguments.</param>
        private void FileFormatOutputPresetAdministrationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (!_fileFormatOutputPresetViewModelCopyDataToViewModelFromSettingIsActive && ScanSetting != null)
                {
                    FileFormatOutputPresetViewModel.CopyDataFromViewModelToSetting(ScanSetting.FileFormatOutputSetting);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        ///     Processes changes of properties within the
        ///     <see cref="LantavoRibbonGroupFileSettingViewModel.ScanSetting"/>'s <see cref="LantavoScanSetting.FileFormatOutputSetting"/>.
        /// </summary>
        /// <param name="sender">The sender of the property change action.</param>
        /// <param name="e">The event arguments.</param>
        private void FileFormatOutputSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "MultipageAllowed":
                        // DoMultipage is switched off when the new format does not allow multipage
                        // output, and is never switched on here.
                        ScanSetting.DoMultipage = ScanSetting.DoMultipage &&
                                                  ScanSetting.FileFormatOutputSetting.MultipageAllowed;
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        ///     Processes changes of properties within the
        ///     <see cref="LantavoRibbonGroupFileSettingViewModel.ScanSetting"/>.
        /// </summary>
        /// <param name="sender">The sender of the property change action.</param>
        /// <param name="e">The event arguments.</param>
        private void ScanSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(LantavoScanSetting.ColorMode):
                        // A new color mode can change which presets are offered; the checked state
                        // is then matched against the setting for the new list.
                        RefreshOutputFileTypes();
                        AdjustOutputFileTypeIsChecked(ScanSetting?.FileFormatOutputSetting);
                        break;
                    case nameof(LantavoScanSetting.OutputResolution):
                        AdjustOutputResolutionIsChecked(ScanSetting?.OutputResolution);
                        break;
                    case nameof(LantavoScanSetting.FileFormatOutputSetting):
                        AdjustOutputFileTypeIsChecked(ScanSetting?.FileFormatOutputSetting);
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        ///     Processes changes of properties within the
        ///     <see cref="LantavoRibbonGroupFileSettingViewModel.OutputFileTypesWrapper"/>'s
        ///     <see cref="LantavoCheckableValue{T}"/> instances.
        /// </summary>
        /// <param name="sender">The sender of the property change action.</param>
        /// <param name="e">The event arguments.</param>
        private void CheckableOutputFileType_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "IsChecked")
                {
                    var checkOutputFileType = sender as LantavoCheckablePreset<LantavoFileFormatOutputPreset>;
                    if (checkOutputFileType != null)
                    {
                        if (checkOutputFileType.IsChecked)
                        {
                            OutputFileTypesWrapper.SelectedItem = checkOutputFileType;
                        }
                        else
                        {
                            lock (_lockAdjustingIsChecked)
                            {
                                // A box that becomes unchecked while no adjustment is running is
                                // re-checked at once, so a user click cannot leave the group with
                                // nothing checked; only the Adjust methods may clear it.
                                if (!_isAdjustingIsChecked)
                                {
                                    checkOutputFileType.IsChecked = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceThisCannotHappen("Unexpected sender: {0}.", LantavoNewToolsPortable.GetTypeRepresentation(sender));
                    }
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        ///     Processes changes of properties within the
        ///     <see cref="LantavoRibbonGroupFileSettingViewModel.OutputResolutionWrapper"/>'s
        ///     <see cref="LantavoCheckableValue{T}"/> instances.
        /// </summary>
        /// <param name="sender">The sender of the property change action.</param>
        /// <param name="e">The event arguments.</param>
        private void CheckableOutputResolution_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "IsChecked")
                {
                    var checkOutputResolution = sender as LantavoCheckablePreset<double>;
                    if (checkOutputResolution != null)
                    {
                        if (checkOutputResolution.IsChecked)
                        {
                            OutputResolutionWrapper.SelectedItem = checkOutputResolution;
                        }
                        else
                        {
                            lock (_lockAdjustingIsChecked)
                            {
                                // Same rule as for file types: outside an Adjust method a
                                // resolution cannot be unchecked, so the group behaves like radio
                                // buttons.
                                if (!_isAdjustingIsChecked)
                                {
                                    checkOutputResolution.IsChecked = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceThisCannotHappen("Unexpected sender: {0}.", LantavoNewToolsPortable.GetTypeRepresentation(sender));
                    }
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        ///     Processes changes of properties of this instance.
        /// </summary>
        /// <param name="sender">The sender of the property change action.</param>
        /// <param name="e">The event arguments.</param>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Order matters: checked states follow the new setting first, then the list is
                    // filtered for its color depth, which may change the selection and copy that
                    // preset into the setting.
                    case ScanSettingPropertyName:
                        AdjustOutputFileTypeIsChecked(ScanSetting?.FileFormatOutputSetting);
                        RefreshOutputFileTypes();
                        AdjustOutputResolutionIsChecked(ScanSetting?.OutputResolution);
                        ToggleDoScanToFileCommand.RaiseCanExecuteChanged();
                        break;
                    case nameof(WorkingFileTemplate):
                        // Switching the working file template swaps the scan setting, which reruns
                        // the ScanSetting case above through RaisePropertyChanged.
                        ScanSetting = WorkingFileTemplate?.ScanSetting;
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        ///     Processes changes of properties within the
        ///     <see cref="LantavoRibbonGroupFileSettingViewModel.OutputFileTypesWrapper"/>.
        /// </summary>
        /// <param name="sender">The sender of the property change action.</param>
        /// <param name="e">The event arguments.</param>
        private void OutputFileTypesWrapper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(OutputFileTypesWrapper.SelectedItem):
                        if (OutputFileTypesWrapper.SelectedItem != null)
                        {
                            if (ScanSetting != null)
                            {
                                // While this flag is true,
                                // FileFormatOutputPresetAdministrationViewModel_PropertyChanged
                                // skips copying to the setting; the finally block below resets it
                                // even if a copy throws.
                                _fileFormatOutputPresetViewModelCopyDataToViewModelFromSettingIsActive = true;
                                try
                                {
                                    FileFormatOutputPresetViewModel.CopyDataToViewModelFromSetting(OutputFileTypesWrapper.SelectedItem.Value.Setting, ScanSetting.CurrentColorDepths());
                                    // Writes the preset's values straight back into the live
                                    // setting while the guard flag is set, so the view model's own
                                    // PropertyChanged events are not copied back a second time.
                                    FileFormatOutputPresetViewModel.CopyDataFromViewModelToSetting(ScanSetting.FileFormatOutputSetting);
                                    AdjustOutputFileTypeIsChecked();
                                }
                                finally
                                {
                                    _fileFormatOutputPresetViewModelCopyDataToViewModelFromSettingIsActive = false;
                                }
                            }

                            lock (_lockAdjustingIsChecked)
                            {
                                if (!_isAdjustingIsChecked)
                                {
                                    OutputFileTypesWrapper.SelectedItem.IsChecked = true;
                                }
                            }
                        }
                        // The allowed-multipage state depends on the selected format, so the
                        // command's enabled state is re-queried after every selection change.
                        SetDoMultipageCommand.RaiseCanExecuteChanged();
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        ///     Processes changes of properties within the
        ///     <see cref="LantavoRibbonGroupFileSettingViewModel.OutputResolutionWrapper"/>.
        /// </summary>
        /// <param name="sender">The sender of the property change action.</param>
        /// <param name="e">The event arguments.</param>
        private void OutputResolutionsWrapper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(OutputResolutionWrapper.SelectedItem) && OutputResolutionWrapper.SelectedItem != null)
                {

                    if (ScanSetting != null)
                    {
                        // The chosen resolution is written to the setting first; the resulting
                        // OutputResolution change makes ScanSetting_PropertyChanged sync the
                        // checked states again.
                        ScanSetting.OutputResolution = OutputResolutionWrapper.SelectedItem.Value;
                        AdjustOutputResolutionIsChecked();
                    }

                    lock (_lockAdjustingIsChecked)
                    {
                        if (!_isAdjustingIsChecked)
                        {
                            OutputResolutionWrapper.SelectedItem.IsChecked = true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }
        
        /// <summary>
        ///     Called when this view model should cleanup.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "DisposeManagedResources", Justification = "Bug in tool.")]
        public override void Cleanup()
        {
            // Called when this view model should cleanup.
            OutputResolutionWrapper.PropertyChanged -= OutputResolutionsWrapper_PropertyChanged;
            OutputFileTypesWrapper.PropertyChanged -= OutputFileTypesWrapper_PropertyChanged;
            PropertyChanged -= This_PropertyChanged;
            // Removing the source collections lets the wrappers release their items, which
            // detaches each item's IsChecked handler through the Clean methods.
            OutputResolutionWrapper.SourceItems = null;
            OutputFileTypesWrapper.SourceItems = null;
            _fileFormatOutputPresetProvider.ActiveListEntries.CollectionChanged -= FileFormatOutputPresetController_ActiveListEntries_CollectionChanged;
            FileFormatOutputPresetViewModel.PropertyChanged -= FileFormatOutputPresetAdministrationViewModel_PropertyChanged;
            base.Cleanup();
        }
    }
}
