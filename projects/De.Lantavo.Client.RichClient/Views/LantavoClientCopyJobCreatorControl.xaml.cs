/*
 * Hosts the copy-job grid and adds cut-and-paste reordering of job pages on top of the
 * LantavoCopyViewModel found in DataContext. Cutting stores the selected grid records and disables
 * them. Pasting passes their job pages, with the active record's position, to Move on the active
 * page's JobItem.JobPages and re-enables them, while Escape only re-enables them. The Records
 * property links both sides, since each assignment refreshes the paste command's enabled state.
 * The control also follows the view model's JobPages collection so that a move scrolls the
 * selection into view, and it clears the selection on a double-click over the grid's empty
 * background.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Selection;
using De.Lantavo.Client.RichClient.ViewModels;
using De.DorraRo;
using De.DorraRo.Model;
using GalaSoft.MvvmLight.Command;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using System.Windows.Forms;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Interaction logic for LantavoClientCopyJobCreatorControl.xaml
    /// </summary>
    public partial class LantavoClientCopyJobCreatorControl : LantavoControl
    {
        #region Private fields

        /// <summary>
        /// View model read from DataContext in the constructor; its PropertyChanged event drives
        /// the JobPages subscription.
        /// </summary>
        private LantavoCopyViewModel _copyJobCreatorViewModel;
        /// <summary>
        /// JobPages collection currently subscribed for CollectionChanged, kept so its handler can
        /// be detached when the view model replaces the collection.
        /// </summary>
        private ObservableCollection<LantavoJobPage> _jobPages;
        /// <summary>
        /// Grid records of the pending cut, or null when no cut is pending; written only through
        /// Records.
        /// </summary>
        private List<ISelectableItem> _records;
       
        private RelayCommand _cutSelectedItemsCommand;
        private RelayCommand _pasteSelectedItemsCommand;
        /// <summary>
        /// Timestamps of the two latest left mouse-downs on the grid background; MouseUp uses the
        /// older one to detect a double-click.
        /// </summary>
        private int _lastMouseDownTime;
        private int _previousMouseDownTime;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the <see cref="CutSelectedItemsCommand"/>.
        /// </summary>
        public RelayCommand CutSelectedItemsCommand
        {
            get
            {
                // Created on first read; enabled only while the grid has a selection, which
                // SelectedItemsChanged re-evaluates.
                return _cutSelectedItemsCommand
                    ?? (_cutSelectedItemsCommand = new RelayCommand(
                                          () =>
                                          {
                                              CutSelectedPages();
                                          },
                                          () => dgrdMainCopyGrid.SelectedItems.Any()));
            }
        }

        public RelayCommand PasteSelectedItemsCommand
        {
            get
            {
                // Enabled only while a non-empty cut is pending.
                return _pasteSelectedItemsCommand
                    ?? (_pasteSelectedItemsCommand = new RelayCommand(
                      () =>
                      {
                          PasteCutedPages();
                      },
                      () => Records != null && Records.Any()));
            }
        }
        private List<ISelectableItem> Records 
        { 
            get { return _records; }
            set
            {
                _records = value;

                // Every cut, paste and undo assigns through this setter, so the paste command's
                // enabled state follows each change.
                PasteSelectedItemsCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoClientCopyJobCreatorControl"/> class.
        /// </summary>
        public LantavoClientCopyJobCreatorControl()
        {
            InitializeComponent();

            // DataContext must already be a LantavoCopyViewModel once InitializeComponent
            // returns. Any other type makes this cast throw, and a null value fails on the next
            // line.
            _copyJobCreatorViewModel = (LantavoCopyViewModel)DataContext;
            _copyJobCreatorViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // These bindings wrap the methods in new commands with no CanExecute check, so the
            // shortcuts run even while the public commands are disabled; paste and undo return
            // early when no cut is pending.
            var keyCut = new KeyBinding(new RelayCommand(CutSelectedPages), new KeyGesture(Key.X, ModifierKeys.Control));
            dgrdMainCopyGrid.InputBindings.Add(keyCut);

            // Escape cancels a pending cut without moving anything.
            var keyUnCut = new KeyBinding(new RelayCommand(UndoCutSelectedPages), new KeyGesture(Key.Escape, ModifierKeys.None));
            dgrdMainCopyGrid.InputBindings.Add(keyUnCut);

            var keyPaste = new KeyBinding(new RelayCommand(PasteCutedPages), new KeyGesture(Key.V, ModifierKeys.Control));
            dgrdMainCopyGrid.InputBindings.Add(keyPaste);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Drops the pending cut at the active record. Whatever the target, every cut record is
        /// re-enabled and the cut is cleared.
        /// </summary>
        private void PasteCutedPages()
        {
            if (Records == null)
            {
                return;
            }

            var record = dgrdMainCopyGrid.ActiveRecord;

            if (record != null && record.IsDataRecord)
            {
                var dataRecord = (DataRecord)record;
                var dataItem = dataRecord.DataItem as LantavoJobPage;

                // Position among the grid's Records; for example, pasting onto the third row
                // passes 2.
                var index = dgrdMainCopyGrid.Records.IndexOf(record);

                if (dataItem != null)
                {
                    var listMove = new List<LantavoJobPage>();
                    foreach (var item in Records)
                    {
                        // Records only holds items taken from the grid's SelectedItems, cast back
                        // to DataRecord here.
                        var dataRecord1 = (DataRecord)item;
                        dataRecord1.IsEnabled = true;

                        var jobPage = dataRecord1.DataItem as LantavoJobPage;

                        if (jobPage != null)
                        {
                            listMove.Add(jobPage);
                        }
                    }

                    dataItem.JobItem.JobPages.Move(listMove, index);
                }
                else
                {
                    // The active row carries no job page, so the cut is cancelled rather than
                    // moved.
                    foreach (var item in Records)
                    {
                        var dataRecord1 = (DataRecord)item;
                        dataRecord1.IsEnabled = true;
                    }
                }
            }
            else
            {
                // There is no active data record to paste at, so the cut records are only
                // re-enabled.
                foreach (var item in Records)
                {
                    var dataRecord1 = (DataRecord)item;
                    dataRecord1.IsEnabled = true;
                }
            }
            
            // Clearing through the setter disables the paste command.
            Records = null;
        }

        /// <summary>
        /// Undoes a cut by re-enabling its records; the page order is left unchanged.
        /// </summary>
        private void UndoCutSelectedPages()
        {
            if (Records == null)
            {
                return;
            }

            foreach (var item in Records)
            {
                var dataRecord1 = (DataRecord)item;
                dataRecord1.IsEnabled = true;
            }
            Records = null;
        }

        private void CutSelectedPages()
        {
            // Re-enables every row first so a new cut replaces the previous one instead of adding
            // to it.
            foreach (var item in dgrdMainCopyGrid.Records.OfType<Record>())
            {
                var dataRecord1 = (DataRecord) item;
                dataRecord1.IsEnabled = true;
            }

            // ToList takes a snapshot, so later selection changes don't alter the pending cut; the
            // disabled rows show what will move.
            Records = dgrdMainCopyGrid.SelectedItems.ToList();
            foreach (var item in Records)
            {
                var dataRecord = (DataRecord)item;
                dataRecord.IsEnabled = false;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Only a replaced JobPages collection matters. The swap runs through the dispatcher,
            // and the old collection's handler is removed before the new one is attached.
            if (e.PropertyName == "JobPages")
            {
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                                     {
                                                         if (_jobPages != null)
                                                         {
                                                             _jobPages.CollectionChanged -= JobPages_CollectionChanged;
                                                         }
                                                         _jobPages = _copyJobCreatorViewModel.JobPages;

                                                         if (_jobPages != null)
                                                         {
                                                             _jobPages.CollectionChanged += JobPages_CollectionChanged;
                                                         }
                                                     }).WaitNot("LantavoClientCopyJobCreatorControl.ViewModel_PropertyChanged");
            }
        }

        private void JobPages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // After a Move, the first selected record is scrolled into view so the moved pages
            // stay visible.
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                var firstPage = dgrdMainCopyGrid.SelectedItems.FirstOrDefault() as Record;

                if (firstPage != null)
                {
                    dgrdMainCopyGrid.BringRecordIntoView(firstPage);
                }
            }
        }

        private void MenuItemColumnChooser_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag is passed to the column chooser; a sender that isn't a MenuItem
            // passes null.
            dgrdMainCopyGrid.ShowColumnChooser((sender as System.Windows.Controls.MenuItem)?.Tag);
        }

        private void dgrdMainCopyGrid_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            CutSelectedItemsCommand.RaiseCanExecuteChanged();
        }

        private void dgrdMainCopyGrid_EditModeStarting(object sender, EditModeStartingEventArgs e)
        {
            // Starting an edit also selects the row being edited.
            e.Cell.Record.IsSelected = true;
        }

        private void dgrdMainCopyGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only left clicks that land on the grid's bare ScrollViewer count, not clicks on
                // a record.
                if (e.ChangedButton == MouseButton.Left
                    && !e.Handled
                    && e.OriginalSource is ScrollViewer)
                {
                    // Measured from the mouse-down before the current click. With downs at 1000
                    // and 1200 ms and an up at 1250 ms, the difference is 250, below a 500 ms
                    // double-click setting, so the selection is cleared.
                    var timeDiff = e.Timestamp - _previousMouseDownTime;
                    if (timeDiff < SystemInformation.DoubleClickTime)
                    {
                        _copyJobCreatorViewModel.SelectNoneCommand.Execute(null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are traced and swallowed so that this mouse handler doesn't throw into
                // the UI.
                LantavoTracer.TraceException(ex);
            }
        }

        private void dgrdMainCopyGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left 
                    && !e.Handled
                    && e.OriginalSource is ScrollViewer)
                {
                    // The last time moves into previous before the new one is stored, because
                    // MouseUp compares against previous.
                    _previousMouseDownTime = _lastMouseDownTime;
                    _lastMouseDownTime = e.Timestamp;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion
    }
}
