/*
 * Code-behind for a grid of files being renamed: selection changes, sorting and the Enter-key
 * command feed a 400 ms restartable timer, and when it fires with no left Ctrl or Shift held, one
 * cell is made active on the UI thread and put into edit mode. The pending cell lives in
 * _activateCell, which the UI thread writes and the timer thread reads, so writes and reads in the
 * timer path go through _activateCellDelayLock. Expanding or collapsing a job file record
 * broadcasts its expanded state through the MvvmLight Messenger. Sort requests go first to the job
 * page sort command, then to the job file sort command, and fall back to the grid's own sort.
 * Static delegates convert file type and process status values for bindings.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.DorraRo;
using De.DorraRo.Model;
using De.DorraRo.Localization;
using GalaSoft.MvvmLight.Messaging;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DockManager;
using Infragistics.Windows.Selection;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Interaction logic for LantavoClientFilesRenameCreatorControl.xaml
    /// </summary>
    public partial class LantavoClientFilesRenameCreatorControl
    {
        #region Fields

        /// <summary>
        /// The cell waiting to be activated when the delay timer fires; RetriggerSelectCellDelayed
        /// sets it and SelectCell reads it.
        /// </summary>
        Cell _activateCell;
        private readonly object _activateCellDelayLock = new object();
        /// <summary>
        /// A one-shot 400 ms timer: with AutoReset false, each Start gives one Elapsed. That event
        /// runs on a thread-pool thread, which is why the handlers marshal UI work through the
        /// dispatcher.
        /// </summary>
        private readonly System.Timers.Timer _activateCellDelayTimer = new System.Timers.Timer(400) { AutoReset = false };

        private ICommand _keyEnterCommand;

        #endregion

        #region Public Members

        public ICommand KeyEnterCommand
        {
            // The command is created on the first get and cached, so every binding receives the
            // same instance.
            get { return _keyEnterCommand ?? (_keyEnterCommand = new LantavoDelegateCommand(DoSelectNextRecord)); }
        }

        #endregion
        public LantavoClientFilesRenameCreatorControl()
        {
            InitializeComponent();

            // Each restart of the timer leads to this handler, which decides whether to activate
            // the cell or wait again.
            _activateCellDelayTimer.Elapsed += SelectCellDelayTimer_Elapsed;
            // Registers for the same message type that SendExpandReduceMessage sends.
            Messenger.Default.Register<LantavoExpandReduceJobFileMessageObject>(this, HandleExpandReduceJobFile, false);
        }
 
        [LantavoTraceEntryExit]
        private void RetriggerSelectCellDelayed(Cell activateCell)
        {
            // Stop, store and Start happen as one step under the lock, so the timer thread never
            // reads a cell that is half replaced. Each call restarts the full 400 ms: three
            // selection changes 100 ms apart give one activation 400 ms after the last, using the
            // last cell.
            lock (_activateCellDelayLock)
            {
                _activateCellDelayTimer.Stop();
                _activateCell = activateCell;
                _activateCellDelayTimer.Start();
            }
        }

        /// <summary>
        /// Handles the expand reduce job file.
        /// </summary>
        /// <param name="expandReduceJobFileMessageObject">The element.</param>
        private void HandleExpandReduceJobFile(LantavoExpandReduceJobFileMessageObject expandReduceJobFileMessageObject)
        {
        }

        /// <summary>
        /// Sends an expand-reduce message for the job file of the record.
        /// </summary>
        /// <param name="record">The job element record.</param>
        private static void SendExpandReduceMessage(DataRecord record)
        {
            // Only records whose data item is a LantavoJobFile produce a message; other items are
            // ignored.
            var jobFile = record.DataItem as LantavoJobFile;

            // The message carries record.IsExpanded, so the same method serves both the expanded
            // and the collapsed handler.
            if (jobFile != null)
                Messenger.Default.Send(new LantavoExpandReduceJobFileMessageObject(record.IsExpanded, jobFile));
        }

        /// <summary>
        /// Handles the Elapsed event of the select cell delay timer.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
        [LantavoTraceEntryExit]
        private void SelectCellDelayTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Keyboard state can only be read on the UI thread, so the check is sent to the
                // dispatcher, and Wait blocks the timer thread until isKeyDown has been set.
                var isKeyDown = false;

                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    isKeyDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.LeftShift);
                }).Wait();

                // While left Ctrl or left Shift is held, as in multi-selection, activation is put
                // off by another 400 ms with the same cell. This repeats until the keys are
                // released.
                if (isKeyDown)
                {
                    RetriggerSelectCellDelayed(_activateCell);
                }
                else
                {
                    SelectCell();
                }
            }
            catch (Exception ex)
            {
                // Exceptions on the timer thread are traced here instead of being thrown.
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Select a cell and activate it.
        /// </summary>
        private void SelectCell()
        {
            // The cell is read under the lock; the dispatcher work then runs without holding it.
            Cell activateCell;
            lock (_activateCellDelayLock)
            {
                activateCell = _activateCell;
            }

            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                // The cell is activated only when exactly one item is selected; with several
                // selected, the active cell and edit mode are left as they are.
                if (ClientFilesRenameCreatorControl.dgrdMainRenameGrid.SelectedItems.Count() == 1)
                {
                    // The assignment is skipped when the cell is already active.
                    if (ClientFilesRenameCreatorControl.dgrdMainRenameGrid.ActiveCell != activateCell)
                    {
                        ClientFilesRenameCreatorControl.dgrdMainRenameGrid.ActiveCell = activateCell;
                    }
                    if (ClientFilesRenameCreatorControl.dgrdMainRenameGrid.ActiveCell != null)
                    {
                        // Edit mode starts only if the active cell is not already editing, so
                        // repeated triggers do not restart an edit.
                        if (!ClientFilesRenameCreatorControl.dgrdMainRenameGrid.ActiveCell.IsInEditMode)
                        {
                            ClientFilesRenameCreatorControl.dgrdMainRenameGrid.ExecuteCommand(
                                DataPresenterCommands.StartEditMode);
                        }
                    }
                }
            }).WaitSync();
        }

        /// <summary>
        /// Handles the RecordExpanded event of the dgrdMainRenameGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Infragistics.Windows.DataPresenter.Events.RecordExpandedEventArgs" /> instance containing the event data.</param>
        private void DgrdMainRenameGrid_RecordExpanded(object sender, Infragistics.Windows.DataPresenter.Events.RecordExpandedEventArgs e)
        {
            // Null arguments, records that are not DataRecords and records without a data item are
            // skipped.
            if (e == null) return;
            var dataRecord = e.Record as DataRecord;
            if (dataRecord != null && dataRecord.DataItem != null)
            {
            SendExpandReduceMessage((DataRecord)e.Record);
            }
        }

            /// <summary>
        /// Handles the RecordCollapsed event of the DgrdMainRenameGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RecordCollapsedEventArgs" /> instance containing the event data.</param>
        private void DgrdMainRenameGrid_RecordCollapsed(object sender, RecordCollapsedEventArgs e)
        {
            // The same checks as in the expanded handler, so only records with a data item reach
            // SendExpandReduceMessage.
            if (e == null) return;
            var dataRecord = e.Record as DataRecord;
            if (dataRecord != null && dataRecord.DataItem != null)
            {
            SendExpandReduceMessage(dataRecord);
            }
        }

        private void XamDataGrid_InitializeRecord(object sender, InitializeRecordEventArgs e)
        {
        }

        /// <summary>
        /// Gets the file type to visibility.
        /// </summary>
        /// <value>The file type to visibility.</value>
        public static Func<object, object, object> FileTypeToVisibility
        {
            get
            {
                // The parameter counts as true only when it is the exact string "True"; any other
                // value, including null, counts as false. x must be a boxed LantavoFileType, or
                // the cast throws.
                return (x, p) => _FileTypeToVisibility((LantavoFileType)x, (string)p == "True");
            }
        }


        public static Func<object, object> UnitaryActiveToBoolean
        {
            get
            {
                // x must be a boxed LantavoProcessStatus, or the cast throws.
                return x => _UnitaryActiveToBoolean((LantavoProcessStatus)x);
            }
        }

        public static Func<object, object> BooleanToUnitaryActive
        {
            get
            {
                // The cast to bool? accepts both null and a boxed bool.
                return x => _BooleanToUnitaryActive((bool?)x);
            }
        }

        private static readonly Func<LantavoFileType, bool, Visibility> _FileTypeToVisibility = (x, p) =>
        {
            // With the flag false, audio and fixed audio files are Visible and all other types are
            // Hidden; the flag inverts this. For example, AudioFile with "True" gives true ^ true
            // = false, so the result is Hidden. Hidden keeps the element's layout space.
            if ((LantavoFileType.AudioFile == x || LantavoFileType.FixedAudioFile == x) ^ p)
                return Visibility.Visible;
            return Visibility.Hidden;
        };

        private static readonly Func<LantavoProcessStatus, bool?> _UnitaryActiveToBoolean = x =>
        {
            // Active maps to true and Inactive to false; every other status maps to null.
            switch (x)
            {
                case LantavoProcessStatus.Active:
                    return true;
                case LantavoProcessStatus.Inactive:
                    return false;
            }

            return null;
        };

        private static readonly Func<bool?, LantavoProcessStatus> _BooleanToUnitaryActive = x =>
        {
            // null maps to NotUpdated, so a status other than Active or Inactive comes back from a
            // round trip as NotUpdated.
            if (!x.HasValue) return LantavoProcessStatus.NotUpdated;

            return (bool)x ? LantavoProcessStatus.Active : LantavoProcessStatus.Inactive;
        };


        /// <summary>
        /// Does the select next record.
        /// </summary>
        private void DoSelectNextRecord(object data)
        {
            LantavoNext x;
            // Anything that is not a LantavoNext, including null, behaves as SelectNext.
            if (data is LantavoNext)
                x = (LantavoNext)data;
            else
                x = LantavoNext.SelectNext;

            // Nothing happens without an active record or when the command asks for
            // LantavoNext.Nothing.
            if (ClientFilesRenameCreatorControl.dgrdMainRenameGrid.ActiveRecord != null && x != LantavoNext.Nothing)
            {
                // The pending edit is committed first. Clearing the active cell lets the
                // selection-changed handler, which schedules a cell only when ActiveCell is null,
                // schedule one for the new record.
                ClientFilesRenameCreatorControl.dgrdMainRenameGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                ClientFilesRenameCreatorControl.dgrdMainRenameGrid.ActiveCell = null;

                // IndexOf looks only at the grid's top-level Records, so a nested active record
                // gives -1.
                var currentPos = ClientFilesRenameCreatorControl.dgrdMainRenameGrid.Records.IndexOf(ClientFilesRenameCreatorControl.dgrdMainRenameGrid.ActiveRecord);

                // For a nested record the parent's position is used. SelectNext on a child of
                // record 2 selects record 3. Only one level is climbed, so deeper records stay at
                // -1 and nothing changes.
                if (currentPos == -1)
                {
                    var parentRecord = ClientFilesRenameCreatorControl.dgrdMainRenameGrid.ActiveRecord.ParentDataRecord;

                    if (parentRecord != null)
                        currentPos = ClientFilesRenameCreatorControl.dgrdMainRenameGrid.Records.IndexOf(parentRecord);
                }


                if (currentPos != -1)
                {
                    // The selection is cleared before the bounds checks. At either end it
                    // therefore stays empty: with 5 records and currentPos 4, SelectNext fails 4 <
                    // 4 and nothing is selected.
                    ClientFilesRenameCreatorControl.dgrdMainRenameGrid.SelectedItems.Records.Clear();
                    if (x == LantavoNext.SelectPredecessor)
                    {
                        // SelectPredecessor needs currentPos of at least 1; at 0 the selection
                        // stays empty.
                        if (currentPos > 0 && currentPos < ClientFilesRenameCreatorControl.dgrdMainRenameGrid.Records.Count)
                        {
                            ClientFilesRenameCreatorControl.dgrdMainRenameGrid.SelectedItems.Records.Add(ClientFilesRenameCreatorControl.dgrdMainRenameGrid.Records[currentPos - 1]);
                        }
                    }
                    else if (x == LantavoNext.SelectNext)
                    {
                        if (currentPos >= 0 && currentPos < (ClientFilesRenameCreatorControl.dgrdMainRenameGrid.Records.Count - 1))
                        {
                            ClientFilesRenameCreatorControl.dgrdMainRenameGrid.SelectedItems.Records.Add(ClientFilesRenameCreatorControl.dgrdMainRenameGrid.Records[currentPos + 1]);
                        }
                    }
                }
            }
        }

        private void MenuItemColumnChooser_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag is passed on as it is; it is null when the sender is not a
            // MenuItem.
            dgrdMainRenameGrid.ShowColumnChooser((sender as MenuItem)?.Tag);
        }

        private void DgrdMainRenameGrid_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            var grid = sender as LantavoXamDataGrid;

            if (grid != null)
            {
                // The first selected record becomes the active record.
                if (grid.SelectedItems.Any() && grid.SelectedItems.Records.Count > 0)
                {
                    grid.ActiveRecord = grid.SelectedItems.Records[0];
                }

                // If nothing is active afterwards, the first record in the grid is made active.
                if (grid.ActiveRecord == null && grid.Records != null && grid.Records.Any())
                {
                    grid.Records[0].IsActive = true;
                }

                // to prevent the "A DataRecord instance previously allocated has been leaked. Iterating DataRecords using foreach is not supported!
                // use indexes instead to iterate through the Cells collection on a DataRecord instance."-InfragisticsException
                if (grid.ActiveRecord != null && grid.ActiveCell == null)
                {
                    var dataRecordFrozen = grid.ActiveRecord as DataRecord;
                    {
                        var dataRecord = dataRecordFrozen;
                        if (dataRecord != null && dataRecord.Cells.Any())
                        {
                            // The first cell of the active record is queued through the delay
                            // timer, not activated at once, so quick selection changes collapse
                            // into one activation.
                            RetriggerSelectCellDelayed(dataRecord.Cells[0]);
                        }
                    }
                }
            }
        }


        private void DgrdMainRenameGrid_Sorting(object sender, SortingEventArgs e)
        {
            // An event that is already cancelled or handled is left untouched, including its
            // Cancel flag.
            if (e == null || e.Cancel || e.Handled)
            {
                return;
            }

            // When the arguments are incomplete or the page sort command is missing, only a
            // warning is written. Handled stays false, so the built-in sort runs.
            if (e.SortDescription == null || e.SortDescription.Field == null)
            {
                LantavoTracer.TraceWarning("Can't sort job pages, because the event arguments are incomplete.");
            }
            else if (btnSortJobPagesCommand == null || btnSortJobPagesCommand.Command == null)
            {
                LantavoTracer.TraceWarning("Can't sort job pages, because the command can't be found.");
            }
            else
            {
                // Check whether column is a job page column.
                var sortBy = LantavoSortPagesBy.None;
                try
                {
                    LantavoTracer.TraceInfo("Get sort criterion for job pages");
                    // An InvalidOperationException from GetSortBy is traced at Info level, and
                    // sortBy stays None.
                    sortBy = LantavoSortJobPages.GetSortBy(e.SortDescription.Field);
                }
                catch (InvalidOperationException exception)
                {
                    LantavoTracer.TraceException(LantavoTraceLevels.Info, exception);
                }
              
                if (sortBy == LantavoSortPagesBy.None)
                {
                    LantavoTracer.TraceInfo("Can't sort job pages, because there is no sort criterion.");
            
                }
                else
                {
                    // The command receives the page criterion together with the requested
                    // direction, and the event is marked handled.
                    btnSortJobPagesCommand.Command.Execute(new Tuple<LantavoSortPagesBy, ListSortDirection>(sortBy, e.SortDescription.Direction));
                    e.Handled = true;
                }

                // The field is tried as a job file column only if no page criterion matched, so
                // page sorting takes priority.
                if (!e.Handled)
                {
                    // Check whether column is a job file column.
                    var sortFilesBy = LantavoSortFilesBy.None;

                    try
                    {
                        LantavoTracer.TraceInfo("Get sort criterion for job files");
                        // As with pages, an InvalidOperationException is traced at Info level and
                        // leaves the criterion at None.
                        sortFilesBy = LantavoSortJobFiles.GetSortBy(e.SortDescription.Field);
                    }
                    catch (InvalidOperationException exception)
                    {
                        LantavoTracer.TraceException(LantavoTraceLevels.Info, exception);
                    }

                    if (sortFilesBy == LantavoSortFilesBy.None)
                    {
                        LantavoTracer.TraceInfo("Can't sort job files, because there is no sort criterion.");

                    }
                    else
                    {
                        // The job file sort command gets the criterion and the direction, as the
                        // page command does.
                        btnSortJobFilesCommand.Command.Execute(new Tuple<LantavoSortFilesBy, ListSortDirection>(sortFilesBy, e.SortDescription.Direction));
                        e.Handled = true;
                    }
                }

                // A warning is written only when neither pages nor files had a criterion for the
                // field.
                if (!e.Handled)
                {
                    LantavoTracer.TraceWarning("Can't sort job files or pages, because there is no sort criterion.");
                }
            }

            // The grid's own sort is cancelled whenever a command handled the field; otherwise the
            // built-in sort runs.
            e.Cancel = e.Handled;
        }

        private void DgrdMainRenameGrid_Sorted(object sender, SortedEventArgs e)
        {
            // After a sort, activation of the last pending cell is scheduled again, with the full
            // 400 ms delay.
            RetriggerSelectCellDelayed(_activateCell);
        }
    }
}
