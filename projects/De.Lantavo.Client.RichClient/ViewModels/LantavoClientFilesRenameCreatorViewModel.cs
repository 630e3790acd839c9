/*
 * Runs a rename job over the files of one chosen folder: a folder picked in a dialog becomes
 * CurrentDirectory, which resets the job. When the controller announces a job item of this job
 * type, every top-level file of that folder is handed to it. JobFiles_CollectionChanged then
 * updates the selection and ends the busy state once enough files have arrived. The selection in
 * SelectedItems decides which files and pages carry change handlers, the combined rotation and
 * mirroring values, the preview message and whether removal is allowed. Editing a file's
 * OriginalFileName renames it on disk, and removing files deletes them from disk and from the job.
 * SelectedItemsLock guards the selection, _availableJobInfosLock guards AvailableJobInfos, and
 * _numberOfAddedFiles links the asynchronous add to the collection-change handler that sets IsIdle
 * back to true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.FileSystem;
using De.DorraRo.Localization;
using De.DorraRo.Model;
using De.Lantavo.Exceptions;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Ninject;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    /// <summary>
    /// IDisposable is implemented only to release the reader-writer lock; event handlers attached
    /// in the constructor are detached in Cleanup, not in Dispose.
    /// </summary>
    public sealed class LantavoClientFilesRenameCreatorViewModel : LantavoImageProJobCreatorViewModelBase, IDisposable
    {
        #region Commands

        /// <summary>
        /// Created on first access and then reused. Its CanExecute reads plain fields that WPF does
        /// not watch, so UpdateProperties and This_PropertyChanged call RaiseCanExecuteChanged
        /// whenever _removeFilesEnabled or IsIdle may have changed. Exceptions are traced and not
        /// rethrown, so a failed removal leaves the view running.
        /// </summary>
        public RelayCommand RemoveFilesCommand
        {
            get
            {
                return _removeFilesCommand
                    ?? (_removeFilesCommand =
                        new RelayCommand(
                            () =>
                            {
                                try
                                {
                                    RemoveSelectedJobFiles();
                                }
                                catch (Exception ex)
                                {
                                    LantavoTracer.TraceException(ex);
                                }
                            },
                            () => _removeFilesEnabled && IsIdle));
            }
        }

        /// <summary>
        /// Clearing CurrentDirectory goes through This_PropertyChanged, which unregisters the
        /// selection handlers and resets the job; _lastDirectory is kept, so the next browse still
        /// opens at the previously used folder.
        /// </summary>
        public RelayCommand ResetDirectoryCommand
        {
            get
            {
                return _resetDirectoryCommand
                    ?? (_resetDirectoryCommand =
                        new RelayCommand(
                            () =>
                            {
                                try
                                {
                                    CurrentDirectory = null;
                                }
                                catch (Exception ex)
                                {
                                    LantavoTracer.TraceException(ex);
                                }
                            },
                            () => _resetDirectoryEnabled && IsIdle));
            }
        }

        public RelayCommand AddDirectoryCommand
        {
            get
            {
                return _addDirectoryCommand
                    ?? (_addDirectoryCommand =
                        new RelayCommand(
                            () =>
                            {
                                try
                                {
                                    // The dialog starts at CurrentDirectory when it is non-blank,
                                    // otherwise at _lastDirectory. Only when that is null does
                                    // GetDirectory fall back to the known-folder placeholder. For
                                    // example, with CurrentDirectory blank and _lastDirectory
                                    // null, the dialog opens at the resolved "<Scans>" folder if
                                    // that folder exists.
                                    var dir = GetDirectory(
                                        !string.IsNullOrWhiteSpace(CurrentDirectory)
                                            ? CurrentDirectory
                                            : _lastDirectory,
                                        _defaultDirectory);
                                    // A cancelled dialog yields null, so the current directory and
                                    // the loaded job stay as they are.
                                    if (dir != null)
                                    {
                                        CurrentDirectory = dir;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LantavoTracer.TraceException(ex);
                                }
                            },
                            () => _addDirectoryEnabled && IsIdle));
            }
        }

        /// <summary>
        /// The command parameter pairs a sort key with a direction, which is turned into a
        /// descending flag. A null parameter or a missing job item does nothing. No CanExecute is
        /// given, so the command is always enabled, even while files are still being added.
        /// </summary>
        public RelayCommand<Tuple<LantavoSortFilesBy, ListSortDirection>> SortJobFilesCommand
        {
            get
            {
                return _sortJobFilesCommand
                    ?? (_sortJobFilesCommand =
                        new RelayCommand<Tuple<LantavoSortFilesBy, ListSortDirection>>(
                            x =>
                            {
                                try
                                {
                                    if (CurrentJobItem != null && x != null)
                                    {
                                        // Only Descending maps to true; Ascending maps to false.
                                        CurrentJobItem.SortJobFiles(x.Item1, x.Item2 == ListSortDirection.Descending);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LantavoTracer.TraceException(ex);
                                }
                            }));
            }
        }

        /// <summary>
        /// Same pattern as SortJobFilesCommand, but it orders the pages inside the current job
        /// item.
        /// </summary>
        public RelayCommand<Tuple<LantavoSortPagesBy, ListSortDirection>> SortJobPagesCommand
        {
            get
            {
                return _sortJobPagesCommand
                    ?? (_sortJobPagesCommand =
                        new RelayCommand<Tuple<LantavoSortPagesBy, ListSortDirection>>(
                            x =>
                            {
                                try
                                {
                                    if (CurrentJobItem != null && x != null)
                                    {
                                        // Only Descending maps to true; Ascending maps to false.
                                        CurrentJobItem.SortJobPages(x.Item1, x.Item2 == ListSortDirection.Descending);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LantavoTracer.TraceException(ex);
                                }
                            }));
            }
        }

        /// <summary>
        /// Replaces the selection with every entry of JobFiles, so only files and no individual
        /// pages end up selected.
        /// </summary>
        public RelayCommand SelectAllCommand
        {
            get
            {
                return _selectAllCommand
                    ?? (_selectAllCommand =
                        new RelayCommand(
                            () =>
                            {
                                try
                                {
                                    SelectEntries(LantavoSelectionMode.All);
                                }
                                catch (Exception ex)
                                {
                                    LantavoTracer.TraceException(ex);
                                }
                            }));
            }
        }

        /// <summary>
        /// Goes through UnregisterHandlerAndClearSelectedItems, so the per-file and per-page
        /// handlers are detached before the list is emptied.
        /// </summary>
        public RelayCommand SelectNoneCommand
        {
            get
            {
                return _selectNoneCommand
                    ?? (_selectNoneCommand =
                        new RelayCommand(
                            () =>
                            {
                                try
                                {
                                    SelectEntries(LantavoSelectionMode.None);
                                }
                                catch (Exception ex)
                                {
                                    LantavoTracer.TraceException(ex);
                                }
                            }));
            }
        }

        /// <summary>
        /// The bool parameter is passed on as selectArea. CanExecute uses the same lookup without
        /// sending the preview message, but that lookup still assigns CurrentJobFile from the
        /// selection.
        /// </summary>
        public RelayCommand<bool> ShowPreviewCommand
        {
            get
            {
                return _showPreviewCommand
                           ?? (_showPreviewCommand =
                               new RelayCommand<bool>(
                                   x =>
                                   {
                                       try
                                       {
                                           ShowPreview(x);
                                       }
                                       catch (Exception ex)
                                       {
                                           LantavoTracer.TraceException(ex);
                                       }
                                   },
                                   x => CanShowPreview(x)));
            }
        }
        #endregion Commands

        #region Properties

        /// <summary>
        /// Job infos of this job type known to this view; every addition, replacement or removal
        /// happens while holding the write lock of _availableJobInfosLock.
        /// </summary>
        public ObservableCollection<ILantavoClientJobInfoReadOnly> AvailableJobInfos { get; } =
            new ObservableCollection<ILantavoClientJobInfoReadOnly>();
        
        /// <summary>
        /// Private busy flag. Raising the change ends up in This_PropertyChanged under "IsIdle",
        /// which refreshes the CanExecute state of the remove, reset and add-directory commands.
        /// </summary>
        private bool IsIdle
        {
            get
            {
                return _isIdle;
            }
            set
            {
                if (_isIdle != value)
                {
                    _isIdle = value;
                    RaisePropertyChanged(() => IsIdle);
                }
            }
        }

        public const string CurrentDirectoryPropertyName = "CurrentDirectory";

        private string _currentDirectory;

        /// <summary>
        /// Any real change, including to null, is raised and handled in This_PropertyChanged, which
        /// resets the job. Setting the same string again does nothing, so it neither resets nor
        /// reloads.
        /// </summary>
        public string CurrentDirectory
        {
            get
            {
                return _currentDirectory;
            }
            set
            {
                if (_currentDirectory != value)
                {
                    _currentDirectory = value;
                    RaisePropertyChanged(CurrentDirectoryPropertyName);
                }
            }
        }

        public const string CurrentJobFilePropertyName = "CurrentJobFile";

        private LantavoJobFile _currentJobFile;

        /// <summary>
        /// Moves the PropertyChanged subscription from the old file to the new one, so only the
        /// current file's rename and UnitaryActive changes reach CurrentJobFile_PropertyChanged.
        /// The setter is private and is fed by DetermineSelectedJobArea.
        /// </summary>
        public LantavoJobFile CurrentJobFile
        {
            get
            {
                return _currentJobFile;
            }
            private set
            {
                if (_currentJobFile != value)
                {
                    if (_currentJobFile != null)
                    {
                        _currentJobFile.PropertyChanged -= CurrentJobFile_PropertyChanged;
                    }
                    _currentJobFile = value;
                    if (_currentJobFile != null)
                    {
                        _currentJobFile.PropertyChanged += CurrentJobFile_PropertyChanged;
                    }
                    RaisePropertyChanged(CurrentJobFilePropertyName);
                }
            }
        }

        public const string UnitaryMirroringPropertyName = "UnitaryMirroring";

        private LantavoMirroring _unitaryMirroring;

        /// <summary>
        /// Holds the mirroring shared by all selected pages, or Undefined when they differ. A
        /// change made from the view is copied onto every selected page in This_PropertyChanged,
        /// but only for None or Horizontal.
        /// </summary>
        public LantavoMirroring UnitaryMirroring
        {
            get
            {
                return _unitaryMirroring;
            }
            set
            {
                if (_unitaryMirroring != value)
                {
                    _unitaryMirroring = value;
                    RaisePropertyChanged(UnitaryMirroringPropertyName);
                }
            }
        }

        public const string UnitaryUserRotationPropertyName = "UnitaryUserRotation";

        private LantavoRotation _unitaryUserRotation;

        /// <summary>
        /// Holds the rotation shared by all selected pages, or Undefined when they differ. A change
        /// is copied to the selected pages in This_PropertyChanged only when it is one of the four
        /// valid rotations.
        /// </summary>
        public LantavoRotation UnitaryUserRotation
        {
            get
            {
                return _unitaryUserRotation;
            }
            set
            {
                if (_unitaryUserRotation != value)
                {
                    _unitaryUserRotation = value;
                    RaisePropertyChanged(UnitaryUserRotationPropertyName);
                }
            }
        }

        public const string ColorDetectEnabledPropertyName = "ColorDetectEnabled";

        private bool _colorDetectEnabled;

        /// <summary>
        /// Copies the DetectColor file-format setting; it is refreshed at construction and again
        /// when the setting controller reports IsInitialized.
        /// </summary>
        public bool ColorDetectEnabled
        {
            get
            {
                return _colorDetectEnabled;
            }
            private set
            {
                if (_colorDetectEnabled != value)
                {
                    _colorDetectEnabled = value;
                    RaisePropertyChanged(ColorDetectEnabledPropertyName);
                }
            }
        }

        public const string IsEditablePropertyName = "IsEditable";

        /// <summary>
        /// True only when the selection holds at least one page, directly or through a selected
        /// file; recomputed in UpdateProperties.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return _isEditable;
            }
            private set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                    RaisePropertyChanged(IsEditablePropertyName);
                }
            }
        }

        public const string JobFilesPropertyName = "JobFiles";

        private ObservableCollection<LantavoJobFile> _jobFiles;

        /// <summary>
        /// Follows the current job item's file list; the setter moves the CollectionChanged handler
        /// from the old collection to the new one, so only one list at a time drives selection and
        /// idle updates.
        /// </summary>
        public ObservableCollection<LantavoJobFile> JobFiles
        {
            get
            {
                return _jobFiles;
            }
            private set
            {
                if (_jobFiles != value)
                {
                    if (_jobFiles != null)
                    {
                        _jobFiles.CollectionChanged -= JobFiles_CollectionChanged;
                    }
                    _jobFiles = value;
                    if (_jobFiles != null)
                    {
                        _jobFiles.CollectionChanged += JobFiles_CollectionChanged;
                    }
                    RaisePropertyChanged(JobFilesPropertyName);
                }
            }
        }

        public const string BindableSelectedItemsPropertyName = "BindableSelectedItems";

        /// <summary>
        /// The getter hands out a cached array snapshot and rebuilds it under the lock only after
        /// SelectedItems_CollectionChanged has set _selectedItemsChanged. The setter never writes
        /// the cache; it only replaces SelectedItems, and the next read picks up the new content
        /// through that flag.
        /// </summary>
        public IEnumerable BindableSelectedItems
        {
            get
            {
                if (_selectedItemsChanged)
                {
                    _selectedItemsChanged = false;
                    lock (SelectedItemsLock)
                    {
                        _bindableSelectedItems = SelectedItems.ToArray();
                    }
                }
                return _bindableSelectedItems;
            }
            set
            {
                if (_bindableSelectedItems != value)
                {
                    // Items that are not ILantavoJobCreationListItem are dropped. For example,
                    // three bound items of which one is some other object leave two selected and
                    // trace "Only 2 out of 3 items are selectable". A null value empties the
                    // selection.
                    var oldItems = value != null ? value.Cast<object>().ToArray() : new object[] { };
                    var newItems = oldItems.OfType<ILantavoJobCreationListItem>().ToArray();
                    if (newItems.Length != oldItems.Length)
                    {
                        LantavoTracer.TraceWarning("Only {0} out of {1} items are selectable.", newItems.Length, oldItems.Length);
                    }

                    lock (SelectedItemsLock)
                    {
                        SelectedItems.ReplaceAllRange(newItems);
                    }
                }
            }
        }

        public const string HasJobPagesPropertyName = "HasJobPages";

        private bool _hasJobPages;

        /// <summary>
        /// True when at least one file in JobFiles has at least one page; recomputed only when
        /// UpdateProperties is asked for the file-related group.
        /// </summary>
        public bool HasJobPages
        {
            get
            {
                return _hasJobPages;
            }
            private set
            {
                if (_hasJobPages != value)
                {
                    _hasJobPages = value;
                    RaisePropertyChanged(HasJobPagesPropertyName);
                }
            }
        }

        public const string AddFilesEnabledPropertyName = "AddFilesEnabled";

        private bool _addFilesEnabled;

        /// <summary>
        /// Set to IsActive and IsFeatureEnabled together in UpdateAddFilesEnabled.
        /// </summary>
        public bool AddFilesEnabled
        {
            get
            {
                return _addFilesEnabled;
            }
            private set
            {
                if (_addFilesEnabled != value)
                {
                    _addFilesEnabled = value;
                    RaisePropertyChanged(AddFilesEnabledPropertyName);
                }
            }
        }

        public const string NumberOfSelectedPagesPropertyName = "NumberOfSelectedPages";

        private int _numberOfSelectedPages;

        /// <summary>
        /// Counts the pages of each selected file plus each directly selected page. For example,
        /// one file with 3 pages and one separately selected page give 4.
        /// </summary>
        public int NumberOfSelectedPages
        {
            get
            {
                return _numberOfSelectedPages;
            }
            private set
            {
                if (_numberOfSelectedPages != value)
                {
                    _numberOfSelectedPages = value;
                    RaisePropertyChanged(NumberOfSelectedPagesPropertyName);
                }
            }
        }

        #endregion Properties

        #region Variables

        // HRESULT_FROM_WIN32(ERROR_PATH_NOT_FOUND)
        private const int HResultPathNotFound = -2147024893;

        // HRESULT_FROM_WIN32(ERROR_SHARING_VIOLATION)
        private const int HResultSharingViolation = -2147024864;

        // HRESULT_FROM_WIN32(ERROR_ALREADY_EXISTS)
        private const int HResultAlreadyExists = -2147024713;

        /// <summary>
        /// Placeholder such as "&lt;Scans&gt;" that ReplaceKnownFolder turns into a real path; used
        /// when neither a current nor a last directory is known.
        /// </summary>
        private readonly string _defaultDirectory =
            string.Format(CultureInfo.InvariantCulture, "<{0}>", LantavoKnownFolder.Scans);

        private bool _addDirectoryEnabled = true;
                
        /// <summary>
        /// Handlers take the upgradeable read lock to check AvailableJobInfos and upgrade to the
        /// write lock only to change it.
        /// </summary>
        private readonly ReaderWriterLockSlim _availableJobInfosLock = new ReaderWriterLockSlim();

        private bool _isIdle = true;

        private bool _isEditable = true;

        /// <summary>
        /// Starts as an empty array so BindableSelectedItems never returns null before the first
        /// selection change.
        /// </summary>
        private IEnumerable _bindableSelectedItems = new object[0];

        private readonly ILantavoSettingController _settingController;

        /// <summary>
        /// Runs HandleSelectedItemsCollectionChangedAsync. It is started by RunAsync from
        /// SelectedItems_CollectionChanged, so the UI refresh is not done inside the
        /// collection-change notification.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorSelectedItemsCollectionChanged;

        /// <summary>
        /// Dirty flag for the BindableSelectedItems snapshot; set on every selection change and
        /// cleared when the getter rebuilds the array.
        /// </summary>
        private bool _selectedItemsChanged;

        /// <summary>
        /// Last non-blank CurrentDirectory; it survives ResetDirectoryCommand so the folder dialog
        /// can reopen there.
        /// </summary>
        private string _lastDirectory;

        /// <summary>
        /// Number of files reported by the controller for the running add.
        /// JobFiles_CollectionChanged sets IsIdle back to true once the job holds at least this
        /// many files. SetIsIdleInUIThread sets it back to 0.
        /// </summary>
        private int _numberOfAddedFiles;

        /// <summary>
        /// Area last sent to the preview; DoWorkAfterSelectedItemsChanged skips recomputing it
        /// while a multi-selection still contains it.
        /// </summary>
        private LantavoJobArea _lastSelectedJobArea;

        private RelayCommand _removeFilesCommand;

        private bool _removeFilesEnabled;

        private RelayCommand _resetDirectoryCommand;

        private bool _resetDirectoryEnabled;

        private RelayCommand _addDirectoryCommand;

        private RelayCommand<Tuple<LantavoSortFilesBy, ListSortDirection>> _sortJobFilesCommand;

        private RelayCommand<Tuple<LantavoSortPagesBy, ListSortDirection>> _sortJobPagesCommand;

        private RelayCommand _selectAllCommand;

        private RelayCommand _selectNoneCommand;

        private RelayCommand<bool> _showPreviewCommand;

        private bool _disposed;

        #endregion Variables

        #region (De-)Constructors

        /// <summary>
        /// Ninject calls this constructor. The handlers are attached before the first
        /// UpdateProperties, so changes raised during the initial updates are already handled.
        /// JobType and JobKey are assigned last.
        /// </summary>
        [Inject]
        public LantavoClientFilesRenameCreatorViewModel(
            ILantavoJobItemsController jobItemsController,
            ILantavoSettingController settingController,
            ILantavoProviders providers)
            : base(jobItemsController, providers)
        {
            // The setting controller is used right away by UpdateColorDetectEnabled and later by
            // the settings handler, so a missing one is rejected here.
            if (settingController == null)
            {
                throw new ArgumentNullException("settingController");
            }

            _settingController = settingController;
            SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
            JobItemsController.JobItemChanged += JobItemsController_JobItemChanged;
            _settingController.PropertyChanged += SettingController_PropertyChanged;
            this.PropertyChanged += This_PropertyChanged;

            // All three groups are computed once so command states, page counts and
            // AddFilesEnabled start consistent with the empty selection.
            UpdateProperties(true, true, true);
            UpdateColorDetectEnabled();
            _executorSelectedItemsCollectionChanged =
                new LantavoTaskExecutionHelper("LantavoClientFilesRenameCreatorViewModel-SelectedItemsCollectionChanged")
                    .SetWorker(HandleSelectedItemsCollectionChangedAsync);
            JobType = LantavoJobTypes.ImageProFilesRename;
            // A fresh key makes this view start on its own new job instead of picking up an
            // existing one.
            JobKey = Guid.NewGuid();
            ShowEnhancedPreviewSpecifier = "Rename";
        }

        #endregion (De-)Constructors

        #region Methods

        [LantavoTraceEntryExit]
        private void ShowPreview(bool selectArea)
        {
            DetermineSelectedJobArea(false, true, selectArea);
        }

        private bool CanShowPreview(bool selectArea)
        {
            var jobArea = DetermineSelectedJobArea(false, false, selectArea);
            return jobArea?.JobPage?.JobAreas?.Any() ?? false;
        }

        private void SelectEntries(LantavoSelectionMode mode)
        {
            switch (mode)
            {
                case LantavoSelectionMode.None:
                    UnregisterHandlerAndClearSelectedItems();
                    break;
                case LantavoSelectionMode.All:
                    lock (SelectedItemsLock)
                    {
                        SelectedItems.ReplaceAllRange(JobFiles);
                    }
                    break;
                case LantavoSelectionMode.Custom:
                    break;
                default:
                    LantavoTracer.TraceError("Invalid selection mode {0}", mode);
                    break;
            }
        }

        private void UnregisterHandlerAndClearSelectedItems()
        {
            lock (SelectedItemsLock)
            {
                UnregisterSelectedItems();
                SelectedItems.Clear();
            }
        }

        private void RemoveSelectedJobFiles()
        {
            LantavoJobFile[] selectedJobFiles;
            lock (SelectedItemsLock)
            {
                selectedJobFiles = GetSelectedJobFiles();
            }
            if (selectedJobFiles.Any() && ShowMessageBox("Home_WarningLabel", "_EditorString_DeletingFiles_Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                ILantavoJobCreationListItem nextItem = null;
                // The neighbour to select afterwards is chosen before anything is removed, while
                // the indexes are still valid. It is the file after the last selected file if
                // there is one, otherwise the nearest unselected file before it. For example, with 5 files and the
                // last selected file at index 4, the file at index 3 is chosen. With a single file
                // in the list nothing is chosen.
                var lastIndex = JobFiles.IndexOf(selectedJobFiles.Last());
                // If the last selected file is not found, lastIndex is -1 and neither branch
                // applies, so nothing is selected afterwards.
                if (lastIndex >= 0 && lastIndex < JobFiles.Count() - 1)
                {
                    nextItem = JobFiles[lastIndex + 1];
                }
                else if (lastIndex > 0 && lastIndex < JobFiles.Count())
                {
                    // Walks back over the files before the last selected one and keeps the nearest
                    // unselected file. If every earlier file is selected as well, nextItem stays
                    // null.
                    nextItem = JobFiles.Take(lastIndex).LastOrDefault(x => !selectedJobFiles.Contains(x));
                }
                
                foreach (var jobFile in selectedJobFiles)
                {
                    // The result of DeleteFile is not used here; the job entries are removed below
                    // whatever it returned.
                    DeleteFile(jobFile);
                }
                // The controller removes the files from the job; JobFiles_CollectionChanged then
                // drops them from the selection.
                JobItemsController.DeleteJobFilesFromJobItem(JobKey, selectedJobFiles);

                if (nextItem != null)
                {
                    // The neighbour is added on the dispatcher at normal priority, so it is
                    // selected after the removal notifications queued before it.
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() => SelectedItems.Add(nextItem))
                        .WaitNot("RemoveSelectedJobFiles");
                }
            }
        }

        public LantavoJobArea DetermineSelectedJobArea(bool useFirstSelectedItem, bool sendMessageObject, bool selectArea)
        {
            ILantavoJobCreationListItem selectedItem = null;
            lock (SelectedItemsLock)
            {
                if (SelectedItems != null)
                {
                    if (useFirstSelectedItem || SelectedItems.Count == 1)
                    {
                        selectedItem = SelectedItems.FirstOrDefault();
                    }
                }
            }
            LantavoJobArea jobArea = null;
            if (selectedItem != null)
            {
                LantavoJobPage jobPage;
                LantavoJobFile jobFile;
                if ((jobFile = selectedItem as LantavoJobFile) != null)
                {
                    jobPage = jobFile.JobPages.FirstOrDefault();
                    CurrentJobFile = jobFile;
                }
                else
                {
                    jobPage = selectedItem as LantavoJobPage;
                    // A page without an owner file sets CurrentJobFile to null, which also
                    // detaches the rename handler from the previous file.
                    CurrentJobFile = jobPage?.JobFile;
                }
                if (jobPage != null)
                {
                    jobArea = jobPage.JobAreas.FirstOrDefault();
                }
            }
            // The preview message is sent even when no area was found, with a null area.
            if (sendMessageObject)
            {
                var msgObj = LantavoAreaPreviewMessageObject.CreateFromJobArea(jobArea, selectArea, JobType);
                Messenger.Default.Send(msgObj);
            }
            return jobArea;
        }

        private void UnregisterSelectedItems()
        {
            lock (SelectedItemsLock)
            {
                // ReSharper disable InconsistentlySynchronizedField
                UnregisterSelectedFiles();
                UnregisterSelectedPages();
                // ReSharper restore InconsistentlySynchronizedField
            }
        }

        private void UnregisterSelectedFiles()
        {
            foreach (var jobFile in GetSelectedJobFiles())
            {
                jobFile.PropertyChanged -= JobFile_PropertyChanged;
                foreach (var jobPage in jobFile.JobPages)
                {
                    if (!jobPage.IsPlaceholderItem)
                    {
                        jobPage.PropertyChanged -= JobPage_PropertyChanged;
                    }
                }
                jobFile.JobPages.CollectionChanged -= JobPages_CollectionChanged;
            }
        }

        private void UnregisterSelectedPages()
        {
            foreach (var jobPage in GetSelectedJobPages())
            {
                jobPage.PropertyChanged -= JobPage_PropertyChanged;
            }
        }

        private LantavoJobFile[] GetSelectedJobFiles()
        {
            return SelectedItems.OfType<LantavoJobFile>().ToArray();
        }

        private LantavoJobPage[] GetSelectedJobPages()
        {
            return SelectedItems.OfType<LantavoJobPage>().ToArray();
        }

        private IEnumerable<LantavoJobPage> GetAllPagesFromSelection()
        {
            lock (SelectedItemsLock)
            {
                var jobPages =
                    SelectedItems.OfType<LantavoJobFile>()
                        .SelectMany(jf => jf.JobPages)
                        .ToList();
                jobPages.AddRange(SelectedItems.OfType<LantavoJobPage>());

                return jobPages;
            }
        }

        private void RenameCurrentJobFile()
        {
            var result = RenameFile(CurrentJobFile);
            if (result == true)
            {
                CurrentJobFile.FileDetail.OriginalFileName = CurrentJobFile.OriginalFileName;
            }
            else if (result == false)
            {
                // The file is captured now because CurrentJobFile may point to another file by the
                // time the dispatcher runs the reset.
                var jobFile = CurrentJobFile;
                // Switch to UI thread
                LantavoDispatcherHelper.RunNormalPriorityAsync(
                    () => jobFile.OriginalFileName = jobFile.FileDetail.OriginalFileName)
                    .WaitNot("RenameCurrentJobFile");
            }
        }

        private static bool? RenameFile(LantavoJobFile jobFile)
        {
            bool? result = null; // no change

            if (jobFile != null && jobFile.OriginalFileName != null && jobFile.FileDetail.OriginalFileName != null)
            {
                // The bare name must be non-blank and free of characters that
                // Path.GetInvalidFileNameChars lists; for example a name containing ':' or '?' is
                // rejected with the invalid-name message.
                if (!string.IsNullOrWhiteSpace(jobFile.OriginalFileNameOnly) &&
                    !jobFile.OriginalFileNameOnly.Any(x => Path.GetInvalidFileNameChars().Contains(x)))
                {
                    if (jobFile.FileDetail.OriginalFileName != jobFile.OriginalFileName)
                    {
                        Exception exception = null;
                        var actualErrorCode = 0;
                        // Retry for up to 10s while the file is in use
                        for (var i = 0; i < 10; i++)
                        {
                            try
                            {
                                // Both values are reset on each attempt so that after the loop
                                // they describe only the last attempt.
                                exception = null;
                                actualErrorCode = 0;
                                // Moves the file from its stored on-disk path to the edited full
                                // path.
                                new LantavoFileInfo(jobFile.FileDetail.OriginalFileName).MoveTo(
                                    jobFile.OriginalFileName);
                                LantavoTracer.TraceInfo(
                                    "'{0}' successfully renamed to '{1}'",
                                    jobFile.FileDetail.OriginalFileName,
                                    jobFile.OriginalFileName);
                                result = true; // change
                            }
                            catch (LantavoPathException lantavoPathException)
                            {
                                exception = lantavoPathException;
                                LantavoTracer.TraceWarning(
                                    "Renaming filename is not possible because it is empty, " +
                                    "contains only white spaces or contains invalid characters " +
                                    "({0}, HResult={1})",
                                    lantavoPathException.Message.TrimEnd(Environment.NewLine.ToCharArray()),
                                    lantavoPathException.HResult);
                            }
                            catch (IOException ioException)
                            {
                                exception = ioException;
                                actualErrorCode = ioException.HResult;
                                LantavoTracer.TraceWarning(
                                    "Renaming filename is not possible because another file with " +
                                    "the same filename already exists or file is in use ({0})",
                                    ioException.Message.TrimEnd(Environment.NewLine.ToCharArray()));
                                // This can lead us to an endless loop since we are not sure if it is 
                                // exactly this kind of error we faced - so we only repeat for file in use 
                                switch (ioException.HResult)
                                {
                                    case HResultSharingViolation:
                                        Thread.Sleep(1000);
                                        continue;
                                    default:
                                        break;
                                }
                            }
                            // Reached after a successful move or a failure that is not retried,
                            // and it ends the loop.
                            break;
                        }
                        if (exception is LantavoPathException)
                        {
                            ShowMessageBox(
                                "Home_WarningLabel",
                                "_EditorString_RenamingFileNotPossible_ArgumentException",
                                MessageBoxButton.OK);
                            result = false; // no change
                        }
                        else if (exception is IOException)
                        {
                            // Each of the three known codes gets its own message, and every other
                            // IO error gets the general one. A missing path reuses the
                            // invalid-name message.
                            switch (actualErrorCode)
                            {
                                case HResultPathNotFound:
                                    ShowMessageBox(
                                        "Home_WarningLabel",
                                        "_EditorString_RenamingFileNotPossible_ArgumentException",
                                        MessageBoxButton.OK);
                                    break;
                                case HResultAlreadyExists:
                                    ShowMessageBox(
                                        "Home_WarningLabel",
                                        "_EditorString_RenamingFileNotPossible_IOException_FileAlreadyExist",
                                        MessageBoxButton.OK);
                                    break;
                                case HResultSharingViolation:
                                    ShowMessageBox(
                                        "Home_WarningLabel",
                                        "_EditorString_RenamingFileNotPossible_IOException_FileInUse",
                                        MessageBoxButton.OK);
                                    break;
                                default:
                                    ShowMessageBox(
                                        "Home_WarningLabel",
                                        "_EditorString_RenamingFileNotPossible_IOException_General",
                                        MessageBoxButton.OK);
                                    break;
                            }
                            result = false; // no change
                        }

                    }
                }
                else
                {
                    LantavoTracer.TraceWarning(
                        "Renaming filename is not possible because it is empty, " +
                        "contains only white spaces or contains invalid characters");
                    ShowMessageBox(
                        "Home_WarningLabel",
                        "_EditorString_RenamingFileNotPossible_ArgumentException",
                        MessageBoxButton.OK);
                    result = false; // no change
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Data missing");
            }
            return result;
        }

        private bool? DeleteFile(LantavoJobFile jobFile)
        {
            bool? result = null; // no change

            var path = jobFile?.FileDetail?.OriginalFileName;
            if (path != null)
            {
                Exception exception = null;
                var actualErrorCode = 0;
                // Retry for up to 10s while the file is in use
                for (var i = 0; i < 10; i++)
                {
                    try
                    {
                        exception = null;
                        actualErrorCode = 0;
                        // Deleting uses the stored path in FileDetail, not the possibly edited
                        // OriginalFileName.
                        new LantavoFileInfo(path).Delete();
                        LantavoTracer.TraceInfo(
                            "'{0}' successfully deleted",
                            path);
                        result = true; // change
                    }
                    catch (LantavoPathException lantavoPathException)
                    {
                        exception = lantavoPathException;
                        LantavoTracer.TraceWarning(
                            "Deleting file is not possible because its path is empty, " +
                            "contains only white spaces or contains invalid characters " +
                            "({0}, HResult={1})",
                            lantavoPathException.Message.TrimEnd(Environment.NewLine.ToCharArray()),
                            lantavoPathException.HResult);
                    }
                    catch (IOException ioException)
                    {
                        exception = ioException;
                        actualErrorCode = ioException.HResult;
                        LantavoTracer.TraceWarning(
                            "Deleting file is not possible because it is in use ({0})",
                            ioException.Message.TrimEnd(Environment.NewLine.ToCharArray()));
                        // This can lead us to an endless loop since we are not sure if it is 
                        // exactly this kind of error we faced - so we only repeat for file in use 
                        switch (ioException.HResult)
                        {
                            case HResultSharingViolation:
                                Thread.Sleep(1000);
                                continue;
                            default:
                                break;
                        }
                    }
                    // Reached after a successful delete or a failure that is not retried, and it
                    // ends the loop.
                    break;
                }
                if (exception is LantavoPathException)
                {
                    ShowMessageBox(
                        "Home_WarningLabel",
                        "_EditorString_RenamingFileNotPossible_ArgumentException",
                        MessageBoxButton.OK);
                    result = false; // no change
                }
                else if (exception is IOException)
                {
                    switch (actualErrorCode)
                    {
                        case HResultSharingViolation:
                            ShowMessageBox(
                                "Home_WarningLabel",
                                "_EditorString_RenamingFileNotPossible_IOException_FileInUse",
                                MessageBoxButton.OK);
                            break;
                        default:
                            ShowMessageBox(
                                "Home_WarningLabel",
                                "_EditorString_RenamingFileNotPossible_IOException_General",
                                MessageBoxButton.OK);
                            break;
                    }
                    result = false; // no change
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Data missing");
            }
            return result;
        }

        private async void AddFilesFromCurrentDirectoryAsync()
        {
            IsIdle = false;
            try
            {
                var directory = ReplaceKnownFolder(CurrentDirectory);
                if (!string.IsNullOrWhiteSpace(directory) && Directory.Exists(directory))
                {
                    var files = Directory.GetFiles(directory);
                    if (files != null && files.Any())
                    {
                        _numberOfAddedFiles =
                            await
                                JobItemsController
                                    .TriggerAddFilesToJobItemAsync(
                                        JobKey,
                                        JobType,
                                        files.Select(x => new LantavoFileInfo(x)).ToList<ILantavoFileInfoBasic>(),
                                        null,
                                        false);
                    }
                }
            }
            finally
            {
                // When nothing was added, because the folder is missing or empty or the controller
                // reported 0, idle is restored here. Otherwise JobFiles_CollectionChanged restores
                // it once the job holds that many files.
                if (_numberOfAddedFiles == 0)
                {
                    SetIsIdleInUIThread(true);
                }
            }
        }

        private void SetIsIdleInUIThread(bool value)
        {
            _numberOfAddedFiles = 0;
            // Switch to UI thread
            LantavoDispatcherHelper.RunNormalPriorityAsync(() => IsIdle = value).WaitNot("SetIsIdleInUIThread");
        }

        internal static string ReplaceKnownFolder(string path)
        {
            if (!string.IsNullOrWhiteSpace(path) && path.StartsWith("<", StringComparison.OrdinalIgnoreCase))
            {
                var knownFolders = Enum.GetNames(typeof(LantavoKnownFolder));

                foreach (var knownFolder in knownFolders)
                {
                    var placeholder = string.Format(CultureInfo.InvariantCulture, "<{0}>", knownFolder);
                    if (path.StartsWith(placeholder, StringComparison.OrdinalIgnoreCase))
                    {
                        path = path.Replace(
                            placeholder,
                            LantavoKnownFolders.GetDefaultPath(
                                (LantavoKnownFolder)Enum.Parse(typeof(LantavoKnownFolder), knownFolder)));
                        break;
                    }
                }
            }
            return path;
        }

        private static string GetDirectory(string folder, string defaultFolder)
        {
            string result = null;
            try
            {
                using (var folderBrowserDialog = new FolderBrowserDialog())
                {
                    if (folder == null)
                    {
                        folder = defaultFolder;
                    }
                    folder = ReplaceKnownFolder(folder);
                    if (Directory.Exists(folder))
                    {
                        folderBrowserDialog.SelectedPath = folder;
                    }
                    folderBrowserDialog.Description =
                        LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(
                            "FolderBrowserDialog_SelectRenameSourceFolder_Description");
                    folderBrowserDialog.ShowNewFolderButton = false;
                    if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                    {
                        result = folderBrowserDialog.SelectedPath;
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
            return result;
        }

        private async Task HandleSelectedItemsCollectionChangedAsync()
        {
            await
                LantavoDispatcherHelper.RunNormalPriorityAsync(
                    () =>
                    {
                        RaisePropertyChanged(BindableSelectedItemsPropertyName);
                        UpdateProperties(false, true, false);
                        DoWorkAfterSelectedItemsChanged();
                    });
        }

        private Guid AddNewJob(Guid? jobKey)
        {
            var key = jobKey ?? Guid.NewGuid();
            JobItemsController.ConstructNewJobItem(key, JobType, false, false);
            _availableJobInfosLock.EnterWriteLock();
            try
            {
                var newJobInfo = JobItemsController.GetJobInfoOrNullByKey(key);
                if (newJobInfo != null)
                {
                    AvailableJobInfos.Add(newJobInfo);
                    LantavoTracer.TraceInfo("Added new job info for key {0} with jobItem {1}", newJobInfo.JobKey,
                        newJobInfo.JobItem);
                }
                else
                {
                    LantavoTracer.TraceError("Got no job info for key {0}", key);
                }
            }
            finally
            {
                _availableJobInfosLock.ExitWriteLock();
            }
            return key;
        }

        private void UpdateColorDetectEnabled()
        {
            ColorDetectEnabled = _settingController.Setting.FileFormatSetting.DetectColor;
        }

        private void UpdateAddFilesEnabled()
        {
            AddFilesEnabled = IsActive && IsFeatureEnabled;
        }

        private void RenewJobFiles()
        {
            JobFiles = CurrentJobItem?.JobFiles;
        }

        private void UpdateProperties(bool relatedToJobFiles, bool relatedToSelectedItems, bool relatedToJobAndJobFiles)
        {
            var jobPages = GetAllPagesFromSelection();

            NumberOfSelectedPages = jobPages.Count();
            IsEditable = NumberOfSelectedPages > 0;

            if (relatedToJobFiles)
            {
                HasJobPages = JobFiles != null && JobFiles.Any(x => x.JobPages.Any());
            }

            if (relatedToSelectedItems)
            {
                lock (SelectedItemsLock)
                {
                    // Removal is allowed only for a pure file selection. For example, two files
                    // and one page selected together disable it.
                    _removeFilesEnabled = SelectedItems.OfType<LantavoJobFile>().Any() && !SelectedItems.OfType<LantavoJobPage>().Any();
                }
                RemoveFilesCommand.RaiseCanExecuteChanged();

                _resetDirectoryEnabled = !string.IsNullOrWhiteSpace(CurrentDirectory);
                ResetDirectoryCommand.RaiseCanExecuteChanged();

                // The page list already computed above is passed on, so the selection is not read
                // again for mirroring and rotation.
                UpdateUnitaryMirroring(jobPages);
                UpdateUnitaryUserRotation(jobPages);
            }

            if (relatedToJobAndJobFiles)
            {
                UpdateAddFilesEnabled();

                UpdateResetJobEnabled();
            }
        }

        private void UpdateUnitaryMirroring(IEnumerable<LantavoJobPage> jobPages)
        {
            if (jobPages == null)
            {
                jobPages = GetAllPagesFromSelection();
            }

            if(jobPages.Any())
            {
                var firstValue = jobPages.First().UnitaryMirroring;
                if(MirroringIsValid(firstValue))
                {
                    foreach(var jobPage in jobPages)
                    {
                        if(firstValue != jobPage.UnitaryMirroring)
                        {
                            firstValue = LantavoMirroring.Undefined;
                            break;
                        }
                    }
                    UnitaryMirroring = firstValue;
                }
                else
                {
                    UnitaryMirroring = LantavoMirroring.None;
                }
            }
            else
            {
                UnitaryMirroring = LantavoMirroring.None;
            }
        }

        private void UpdateUnitaryUserRotation(IEnumerable<LantavoJobPage> jobPages)
        {
            if (jobPages == null)
            {
                jobPages = GetAllPagesFromSelection();
            }

            if (jobPages.Any())
            {
                var firstValue = jobPages.First().UnitaryUserRotation;
                if (UserRotationIsValid(firstValue))
                {
                    foreach (var jobPage in jobPages)
                    {
                        if (firstValue != jobPage.UnitaryUserRotation)
                        {
                            firstValue = LantavoRotation.Undefined;
                            break;
                        }
                    }
                    UnitaryUserRotation = firstValue;
                }
                else
                {
                    UnitaryUserRotation = LantavoRotation.None;
                }
            }
            else
            {
                UnitaryUserRotation = LantavoRotation.None;
            }
        }

        private static bool UserRotationIsValid(LantavoRotation value)
        {
            switch (value)
            {
                case LantavoRotation.None:
                case LantavoRotation.R90Degrees:
                case LantavoRotation.R180Degrees:
                case LantavoRotation.R270Degrees:
                    return true;
                default:
                    return false;
            }
        }

        private static bool MirroringIsValid(LantavoMirroring value)
        {
            switch (value)
            {
                case LantavoMirroring.None:
                case LantavoMirroring.Horizontal:
                    return true;
                default:
                    return false;
            }
        }

        private static MessageBoxResult ShowMessageBox(
            string titleResourceKey,
            string contentResourceKey,
            MessageBoxButton messageBoxButton)
        {
            var title = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(titleResourceKey);
            return
                System.Windows.MessageBox.Show(
                    LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(contentResourceKey), title,
                    messageBoxButton);
        }

        #region EventHandler

        private void CurrentJobFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "UnitaryActive":
                        if (CurrentJobFile.UnitaryActive == LantavoProcessStatus.Active)
                        {
                            DoWorkAfterSelectedItemsChanged();
                        }
                        break;
                    case "OriginalFileName":
                        RenameCurrentJobFile();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void SettingController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "IsInitialized":
                        UpdateColorDetectEnabled();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        [LantavoTraceEntryExit]
        private void JobItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case JobFilesPropertyName:
                        RenewJobFiles();
                        break;
                    case "JobPages":
                        RenewJobFiles();
                        break;
                    case UnitaryUserRotationPropertyName:
                        UpdateUnitaryUserRotation(null);
                        break;
                    case UnitaryMirroringPropertyName:
                        UpdateUnitaryMirroring(null);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        [LantavoTraceEntryExit]
        private void JobFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                lock (SelectedItemsLock)
                {
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Remove:
                        case NotifyCollectionChangedAction.Replace:
                            // Each removal from SelectedItems raises a Remove change, and
                            // SelectedItems_CollectionChanged detaches that item's handlers.
                            foreach (var item in e.OldItems)
                            {
                                // ReSharper disable once InconsistentlySynchronizedField
                                SelectedItems.Remove(item as ILantavoJobCreationListItem);
                            }
                            UpdateProperties(true, true, false);
                            RemoveFilesCommand.RaiseCanExecuteChanged();
                            ResetDirectoryCommand.RaiseCanExecuteChanged();
                            break;
                        case NotifyCollectionChangedAction.Reset:
                            UnregisterHandlerAndClearSelectedItems();
                            UpdateProperties(true, true, false);
                            RemoveFilesCommand.RaiseCanExecuteChanged();
                            ResetDirectoryCommand.RaiseCanExecuteChanged();
                            break;
                        case NotifyCollectionChangedAction.Add:
                            var newFiles = e.NewItems.OfType<LantavoJobFile>().Where(x => !x.IsPlaceholderItem);
                            if (newFiles.Any())
                            {
                                LantavoDispatcherHelper.RunNormalPriorityAsync(
                                    () =>
                                    {
                                        var selectedItems = new List<LantavoJobFile>();
                                        // Existing file selections are kept and selected pages are
                                        // dropped. Only when no file was selected does the first
                                        // new non-placeholder file become the selection.
                                        selectedItems.AddRange(BindableSelectedItems.OfType<LantavoJobFile>());
                                        if (!selectedItems.Any())
                                        {
                                            selectedItems.Add(newFiles.First());
                                        }
                                        BindableSelectedItems = selectedItems;
                                    })
                                    .WaitNot("JobFiles_CollectionChanged: Add");
                            }
                            break;
                        case NotifyCollectionChangedAction.Move:
                            LantavoDispatcherHelper.RunNormalPriorityAsync(
                                () =>
                                {
                                    var selectedItems = new List<LantavoJobFile>();
                                    // A new list with the same files is assigned, so the selection
                                    // is rebuilt from files only after the move.
                                    selectedItems.AddRange(BindableSelectedItems.OfType<LantavoJobFile>());
                                    BindableSelectedItems = selectedItems;
                                })
                                .WaitNot("JobFiles_CollectionChanged: Move");
                            break;
                    }
                }
                if (CurrentJobItem != null)
                {
                    // For example, with 12 files reported by AddFilesFromCurrentDirectoryAsync,
                    // the view becomes idle at the change that brings the count to 12, and the
                    // counter goes back to 0. Later changes then always pass this check.
                    if (CurrentJobItem.JobFiles.Count >= _numberOfAddedFiles)
                    {
                        SetIsIdleInUIThread(true);
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("CurrentJobItem not set (should not happen)");
                    SetIsIdleInUIThread(true);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        [LantavoTraceEntryExit]
        private void JobItemsController_JobItemChanged(object sender, LantavoJobItemChangedEventArgs e)
        {
            try
            {
                if (e.NewJobItem != null)
                {
                    _availableJobInfosLock.EnterUpgradeableReadLock();
                    try
                    {
                        if (e.NewJobItem.JobType.HasFlag(JobType))
                        {
                            if (!AvailableJobInfos.Any(x => x.JobKey == e.JobKey))
                            {
                                _availableJobInfosLock.EnterWriteLock();
                                try
                                {
                                    var jobInfo = JobItemsController.GetJobInfoOrNullByKey(e.JobKey);
                                    if (jobInfo != null)
                                    {
                                        AvailableJobInfos.Add(jobInfo);
                                        LantavoTracer.TraceInfo("Added new job info for key {0} with jobItem {1}",
                                            jobInfo.JobKey, jobInfo.JobItem == null ? "null" : jobInfo.JobItem.Id.ToString(CultureInfo.CurrentCulture));
                                        LantavoDispatcherHelper.RunNormalPriorityAsync(() => JobKey = e.JobKey).WaitNot("JobItemsController_JobItemChanged");
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceError(
                                            "JobItemsController does not know jobInfo for key {0}, but announced jobItem for it",
                                            e.JobKey);
                                    }
                                }
                                finally
                                {
                                    _availableJobInfosLock.ExitWriteLock();
                                }
                            }
                            AddFilesFromCurrentDirectoryAsync();
                        }
                    }
                    finally
                    {
                        _availableJobInfosLock.ExitUpgradeableReadLock();
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        [LantavoTraceEntryExit]
        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                _selectedItemsChanged = true;
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (var item in e.NewItems)
                        {
                            LantavoJobFile jobFile;
                            if ((jobFile = item as LantavoJobFile) != null)
                            {
                                if (!jobFile.IsPlaceholderItem)
                                {
                                    jobFile.PropertyChanged += JobFile_PropertyChanged;
                                    foreach (var jobPage in jobFile.JobPages)
                                    {
                                        if (!jobPage.IsPlaceholderItem)
                                        {
                                            jobPage.PropertyChanged += JobPage_PropertyChanged;
                                        }
                                    }
                                    jobFile.JobPages.CollectionChanged += JobPages_CollectionChanged;
                                }
                            }
                            else
                            {
                                var jobPage = item as LantavoJobPage;
                                if (jobPage != null && !jobPage.IsPlaceholderItem)
                                {
                                    jobPage.PropertyChanged += JobPage_PropertyChanged;
                                }
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        foreach (var item in e.OldItems)
                        {
                            LantavoJobFile jobFile;
                            if ((jobFile = item as LantavoJobFile) != null)
                            {
                                if (!jobFile.IsPlaceholderItem)
                                {
                                    jobFile.PropertyChanged -= JobFile_PropertyChanged;
                                    foreach (var jobPage in jobFile.JobPages)
                                    {
                                        if (!jobPage.IsPlaceholderItem)
                                        {
                                            jobPage.PropertyChanged -= JobPage_PropertyChanged;
                                        }
                                    }
                                    jobFile.JobPages.CollectionChanged -= JobPages_CollectionChanged;
                                }
                            }
                            else
                            {
                                var jobPage = item as LantavoJobPage;
                                if (jobPage != null && !jobPage.IsPlaceholderItem)
                                {
                                    jobPage.PropertyChanged -= JobPage_PropertyChanged;
                                }
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        foreach (var item in e.OldItems)
                        {
                            LantavoJobFile jobFile;
                            if ((jobFile = item as LantavoJobFile) != null)
                            {
                                if (!jobFile.IsPlaceholderItem)
                                {
                                    jobFile.PropertyChanged -= JobFile_PropertyChanged;
                                    foreach (var jobPage in jobFile.JobPages)
                                    {
                                        if (!jobPage.IsPlaceholderItem)
                                        {
                                            jobPage.PropertyChanged -= JobPage_PropertyChanged;
                                        }
                                    }
                                    jobFile.JobPages.CollectionChanged -= JobPages_CollectionChanged;
                                }
                            }
                            else
                            {
                                var jobPage = item as LantavoJobPage;
                                if (jobPage != null && !jobPage.IsPlaceholderItem)
                                {
                                    jobPage.PropertyChanged -= JobPage_PropertyChanged;
                                }
                            }
                        }
                        foreach (var item in e.NewItems)
                        {
                            LantavoJobFile jobFile;
                            if ((jobFile = item as LantavoJobFile) != null)
                            {
                                if (!jobFile.IsPlaceholderItem)
                                {
                                    jobFile.PropertyChanged += JobFile_PropertyChanged;
                                    foreach (var jobPage in jobFile.JobPages)
                                    {
                                        if (!jobPage.IsPlaceholderItem)
                                        {
                                            jobPage.PropertyChanged += JobPage_PropertyChanged;
                                        }
                                    }
                                    jobFile.JobPages.CollectionChanged += JobPages_CollectionChanged;
                                }
                            }
                            else
                            {
                                var jobPage = item as LantavoJobPage;
                                if (jobPage != null && !jobPage.IsPlaceholderItem)
                                {
                                    jobPage.PropertyChanged += JobPage_PropertyChanged;
                                }
                            }
                        }
                        break;
                }

                _executorSelectedItemsCollectionChanged.RunAsync();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobPages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (var item in e.NewItems)
                        {
                            var jobPage = item as LantavoJobPage;
                            if (jobPage != null && !jobPage.IsPlaceholderItem)
                            {
                                jobPage.PropertyChanged += JobPage_PropertyChanged;
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        foreach (var item in e.OldItems)
                        {
                            var jobPage = item as LantavoJobPage;
                            if (jobPage != null && !jobPage.IsPlaceholderItem)
                            {
                                jobPage.PropertyChanged -= JobPage_PropertyChanged;
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        foreach (var item in e.OldItems)
                        {
                            var jobPage = item as LantavoJobPage;
                            if (jobPage != null && !jobPage.IsPlaceholderItem)
                            {
                                jobPage.PropertyChanged -= JobPage_PropertyChanged;
                            }
                        }
                        foreach (var item in e.NewItems)
                        {
                            var jobPage = item as LantavoJobPage;
                            if (jobPage != null && !jobPage.IsPlaceholderItem)
                            {
                                jobPage.PropertyChanged += JobPage_PropertyChanged;
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case UnitaryUserRotationPropertyName:
                        UpdateUnitaryUserRotation(null);
                        break;
                    case UnitaryMirroringPropertyName:
                        UpdateUnitaryMirroring(null);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case UnitaryUserRotationPropertyName:
                        UpdateUnitaryUserRotation(null);
                        break;
                    case UnitaryMirroringPropertyName:
                        UpdateUnitaryMirroring(null);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "SelectedItems":
                        // A replaced SelectedItems collection is cleared and its handlers
                        // detached, then the file and selection groups are recomputed.
                        UnregisterHandlerAndClearSelectedItems();
                        UpdateProperties(true, true, false);
                        break;
                    case "IsFeatureEnabled":
                        UpdateProperties(true, true, true);
                        break;
                    case UnitaryUserRotationPropertyName:
                        // A valid rotation chosen in the view is written to every page of the
                        // selection; an Undefined value coming from the aggregation is ignored.
                        var rotation = UnitaryUserRotation;
                        if (UserRotationIsValid(rotation))
                        {
                            foreach (var jobPage in GetAllPagesFromSelection())
                            {
                                jobPage.UnitaryUserRotation = rotation;
                            }
                        }
                        break;
                    case UnitaryMirroringPropertyName:
                        // A valid mirroring chosen in the view is written to every page of the
                        // selection; an Undefined value coming from the aggregation is ignored.
                        var mirroring = UnitaryMirroring;
                        if (MirroringIsValid(mirroring))
                        {
                            foreach (var jobPage in GetAllPagesFromSelection())
                            {
                                jobPage.UnitaryMirroring = mirroring;
                            }
                        }
                        break;
                    case "IsActive":
                        UpdateAddFilesEnabled();

                        UpdateResetJobEnabled();

                        RemoveFilesCommand.RaiseCanExecuteChanged();
                        ResetDirectoryCommand.RaiseCanExecuteChanged();
                        break;
                    case "CurrentJobItem":
                        UnregisterHandlerAndClearSelectedItems();
                        break;
                    case "ResetJobEnabled":
                        ResetJobCommand.RaiseCanExecuteChanged();
                        break;
                    case CurrentDirectoryPropertyName:
                        if (!string.IsNullOrWhiteSpace(CurrentDirectory))
                        {
                            // A blank directory is not remembered, so after a reset the dialog
                            // still opens at the last real folder.
                            _lastDirectory = CurrentDirectory;
                        }
                        UnregisterSelectedItems();
                        // The job is reset after the handlers on the selection have been detached.
                        ResetJob(true);
                        break;
                    case AddFilesEnabledPropertyName:
                        break;
                    case "IsIdle":
                        RemoveFilesCommand.RaiseCanExecuteChanged();
                        ResetDirectoryCommand.RaiseCanExecuteChanged();
                        AddDirectoryCommand.RaiseCanExecuteChanged();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion EventHandler

        protected override void UpdateIsActive()
        {
            IsActive = LantavoViewModelLocator.ImageProUiViewModelStatic.IsRenameTabVisible;
        }

        protected override void UpdateResetJobEnabled()
        {
            ResetJobEnabled = IsActive;
        }

        protected override void DoWorkAfterSelectedItemsChanged()
        {
            base.DoWorkAfterSelectedItemsChanged();
            bool jobAreaChanged;
            lock (SelectedItemsLock)
            {
                // ReSharper disable InconsistentlySynchronizedField
                jobAreaChanged = SelectedItems == null || SelectedItems.Count <= 1 || !SelectedItems.Contains(_lastSelectedJobArea);
                // ReSharper restore InconsistentlySynchronizedField
            }
            if (jobAreaChanged)
            {
                _lastSelectedJobArea = DetermineSelectedJobArea(false, true, true);
            }
        }

        protected override void HandleJobItemChanged()
        {
            base.HandleJobItemChanged();

            RenewJobFiles();

            UpdateUnitaryUserRotation(null);

            UpdateUnitaryMirroring(null);
        }

        protected override void UnregisterJobItem(LantavoJobItem jobItem)
        {
            base.UnregisterJobItem(jobItem);

            // Unregister event handler of old job item
            if (jobItem != null)
            {
                jobItem.PropertyChanged -= JobItem_PropertyChanged;
            }
        }

        protected override void RegisterJobItem(LantavoJobItem jobItem)
        {
            base.RegisterJobItem(jobItem);

            // Register event handler for new job item
            if (jobItem != null)
            {
                jobItem.PropertyChanged += JobItem_PropertyChanged;
            }
        }

        protected override void HandleJobInfoChanged(LantavoJobInfoChangedAction action, Guid jobKey, ILantavoClientJobInfoReadOnly newJobInfo)
        {
            _availableJobInfosLock.EnterUpgradeableReadLock();
            try
            {
                var oldJobInfo = AvailableJobInfos.FirstOrDefault(x => x.JobKey == jobKey);
                switch (action)
                {
                    case LantavoJobInfoChangedAction.Add:
                        if (oldJobInfo != null || jobKey == JobKey || (newJobInfo != null && newJobInfo.JobItem != null && newJobInfo.JobItem.JobType.HasFlag(JobType)))
                        {
                            _availableJobInfosLock.EnterWriteLock();
                            try
                            {
                                if (oldJobInfo != null)
                                {
                                    // Replacing at the same index keeps the order of the list that
                                    // views bind to.
                                    AvailableJobInfos[AvailableJobInfos.IndexOf(oldJobInfo)] = newJobInfo;
                                    if (newJobInfo != null)
                                    {
                                        LantavoTracer.TraceInfo("Updated job info for key {0} with jobItem {1}", newJobInfo.JobKey, newJobInfo.JobItem == null ? "null" : newJobInfo.JobItem.Id.ToString(CultureInfo.CurrentCulture));
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceInfo("Updated job info for key with jobItem");
                                    }
                                }
                                else
                                {
                                    AvailableJobInfos.Add(newJobInfo);
                                    if (newJobInfo != null)
                                    {
                                        LantavoTracer.TraceInfo("Added new job info for key {0} with jobItem {1}",
                                            newJobInfo.JobKey, newJobInfo.JobItem == null ? "null" : newJobInfo.JobItem.Id.ToString(CultureInfo.CurrentCulture));
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceInfo("Added new job info for key with jobItem");
                                    }
                                }
                            }
                            finally
                            {
                                _availableJobInfosLock.ExitWriteLock();
                            }
                        }
                        if (jobKey == JobKey)
                        {
                            CurrentJobInfo = newJobInfo;
                        }
                        break;
                    case LantavoJobInfoChangedAction.Remove:
                        if (oldJobInfo != null)
                        {
                            _availableJobInfosLock.EnterWriteLock();
                            try
                            {
                                AvailableJobInfos.Remove(oldJobInfo);
                                LantavoTracer.TraceInfo("Removed job info for key {0} with jobItem {1}",
                                    oldJobInfo.JobKey,oldJobInfo.JobItem == null ? "null" : oldJobInfo.JobItem.Id.ToString(CultureInfo.CurrentCulture));
                            }
                            finally
                            {
                                _availableJobInfosLock.ExitWriteLock();
                            }
                            // When the last info goes, a new job is built under the current key.
                            // The check below then finds that new info and sets JobKey to the same
                            // key again.
                            if (!AvailableJobInfos.Any())
                            {
                                // Is created on purpose. Else the previous one (the last one in use by this file-creator) would become default - and this one wants to start with a new virgin job.
                                var newJobKey = AddNewJob(JobKey);
                                LantavoDispatcherHelper.RunNormalPriorityAsync(() => JobKey = newJobKey).WaitNot("HandleJobInfoChanged: Remove_1");
                            }
                        }
                        if (jobKey == JobKey)
                        {
                            var nextJobInfo = AvailableJobInfos.FirstOrDefault(x => x.JobKey.HasValue);
                            if (nextJobInfo != null)
                            {
                                LantavoDispatcherHelper.RunNormalPriorityAsync(() => JobKey = nextJobInfo.JobKey.Value).WaitNot("HandleJobInfoChanged: Remove_2");
                            }
                            else
                            {
                                CurrentJobInfo = null;
                            }
                        }
                        break;
                }
            }
            finally
            {
                _availableJobInfosLock.ExitUpgradeableReadLock();
            }
        }

        public override void Cleanup()
        {
            if (_jobFiles != null)
            {
                _jobFiles.CollectionChanged -= JobFiles_CollectionChanged;
            }
            SelectedItems.CollectionChanged -= SelectedItems_CollectionChanged;
            JobItemsController.JobItemChanged -= JobItemsController_JobItemChanged;
            _settingController.PropertyChanged -= SettingController_PropertyChanged;
            this.PropertyChanged -= This_PropertyChanged;
            base.Cleanup();
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && _availableJobInfosLock != null)
                {
                    _availableJobInfosLock.Dispose();
                }
                _disposed = true;
            }
        }

        [LantavoTraceEntryExit]
        public void Dispose()
        {
            // Releases the lock; no finalizer is shown, so suppressing finalization only follows
            // the usual dispose pattern.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Methods
    }
}
