namespace De.Lantavo.Client.RichClient.Views
{
	using De.Lantavo.Client.Common.Views;
	using De.Lantavo.Client.RichClient.ViewModels;
	using De.Lantavo.Client.XamlTools.ViewHelpers;
	using De.DorraRo;
	using De.DorraRo.Model;
	using GalaSoft.MvvmLight.Command;
	using Infragistics.Windows.DataPresenter;
	using Infragistics.Windows.DataPresenter.Events;
	using Infragistics.Windows.DockManager.Events;
	using Infragistics.Windows.Selection;
	using System;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Forms;
	using System.Xml.Linq;

	/// <summary>
	/// Interaction logic for LantavoClientScanJobCreatorControl.xaml
	/// </summary>
	public partial class LantavoClientScanJobCreatorControl : LantavoControl
	{
		#region [fields]

		#region [private]

		/// <summary>
		/// The view model as scan view model base.
		/// </summary>
		private LantavoScanViewModelBase _scanViewModel;

		/// <summary>
		/// Last job-page collection whose CollectionChanged this control subscribed to; kept so the
		/// handler can be detached when the view model swaps collections.
		/// </summary>
		private ObservableCollection<LantavoJobPage> _jobPages;

		/// <summary>
		/// Records marked by the last cut and disabled until a paste or Escape re-enables them;
		/// null means nothing is pending.
		/// </summary>
		private List<ISelectableItem> _records;

		private RelayCommand _cutSelectedItemsCommand;

		private RelayCommand _pasteSelectedItemsCommand;

		/// <summary>
		/// Timestamps of the last two left presses on empty grid space; the earlier one is compared
		/// on mouse up to detect a double click there.
		/// </summary>
		private int _lastMouseDownTime;
		private int _previousMouseDownTime;

		#endregion [private]

		#endregion [fields]

		#region [properties]

		/// <summary>
		/// Gets / sets the records.
		/// </summary>
		private List<ISelectableItem> Records { get { return _records; } set { _records = value; PasteSelectedItemsCommand.RaiseCanExecuteChanged(); } }

		/// <summary>
		/// Gets a RelayCommand to cut the selected element
		/// </summary>
		public RelayCommand CutSelectedItemsCommand
		{
			get
			{
				// Created lazily; its enabled state follows the grid selection and is refreshed
				// from SelectedItemsChanged.
				return _cutSelectedItemsCommand ?? (_cutSelectedItemsCommand = new RelayCommand(() =>
				{
					CutSelectedPages();
				}, () => dgrdMainScanGrid.SelectedItems.Any(), false));
			}
		}

		/// <summary>
		/// Gets a RelayCommand to paste the selected element
		/// </summary>
		public RelayCommand PasteSelectedItemsCommand
		{
			get
			{
				// Enabled only while a non-empty cut is pending; the Records setter raises
				// CanExecuteChanged so bound controls update.
				return _pasteSelectedItemsCommand ?? (_pasteSelectedItemsCommand = new RelayCommand(() =>
				{
					PasteCutedPages();
				}, () =>
				{
					return this.Records != null && this.Records.Any();
				}, false));
			}
		}

		#endregion [properties]

		#region [constructors]

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoClientScanJobCreatorControl"/> class.
		/// </summary>
		public LantavoClientScanJobCreatorControl()
		{
			InitializeComponent();

			// DataContext is read once, right after InitializeComponent, so a view model assigned
			// later is never subscribed to.
			_scanViewModel = (LantavoScanViewModelBase)DataContext;
			if (_scanViewModel != null)
			{
				_scanViewModel.PropertyChanged += ViewModel_PropertyChanged;
			}
			else
			{
				LantavoTracer.TraceError("DataContext could not be casted to LantavoScanViewModelBase. PropertyChanged not registered.");
			}

			KeyBinding cut = new KeyBinding()
			{
				Gesture = new KeyGesture(Key.X, ModifierKeys.Control)
			};
			// The keyboard bindings call the methods directly rather than the public commands, so
			// Ctrl+X cuts even with no selection and clears any earlier cut.
			cut.Command = new RelayCommand(() => { CutSelectedPages(); });
			dgrdMainScanGrid.InputBindings.Add(cut);

			KeyBinding escapeCutPages = new KeyBinding()
			{
				Gesture = new KeyGesture(Key.Escape, ModifierKeys.None)
			};
			escapeCutPages.Command = new RelayCommand(() => { UndoCutSelectedPages(); });
			dgrdMainScanGrid.InputBindings.Add(escapeCutPages);

			KeyBinding paste = new KeyBinding()
			{
				Gesture = new KeyGesture(Key.V, ModifierKeys.Control)
			};
			paste.Command = new RelayCommand(() => { PasteCutedPages(); });
			dgrdMainScanGrid.InputBindings.Add(paste);
		}

		#endregion [constructors]

		#region [methods]

		/// <summary>
		/// Pastes the selected pages into the grid.
		/// </summary>
		private void PasteCutedPages()
		{
			// Nothing to paste when no cut is pending.
			if (Records == null)
			{
				return;
			}

			Record activeRecord = dgrdMainScanGrid.ActiveRecord;
			if (activeRecord != null && activeRecord.IsDataRecord)
			{
				LantavoJobPage jobPage = ((DataRecord)activeRecord).DataItem as LantavoJobPage;
				// The target is the active record's position in the grid's record list, so the cut
				// pages move to where the user last focused.
				int targetIndex = dgrdMainScanGrid.Records.IndexOf(activeRecord);

				if (jobPage != null)
				{
					List<LantavoJobPage> jobPages = new List<LantavoJobPage>();

					foreach (ISelectableItem selectableItem in Records)
					{
						DataRecord dataRecord = (DataRecord)selectableItem;
						// Every cut record is re-enabled whether or not the paste moves anything.
						dataRecord.IsEnabled = true;

						LantavoJobPage page = dataRecord.DataItem as LantavoJobPage;
						if (page != null)
						{
							jobPages.Add(page);
						}
					}

					// Pages are moved within the owning job of the target page, in cut order.
					jobPage.JobItem.JobPages.Move(jobPages, targetIndex, false);
				}
				else
				{
					// The active record holds no job page, so the cut is only cancelled.
					foreach (ISelectableItem selectableItem in Records)
					{
						DataRecord dataRecord = (DataRecord)selectableItem;
						dataRecord.IsEnabled = true;
					}
				}
			}
			else
			{
				foreach (ISelectableItem selectableItem in Records)
				{
					DataRecord dataRecord = (DataRecord)selectableItem;
					dataRecord.IsEnabled = true;
				}
			}

			// Clearing through the property disables the paste command again.
			Records = null;
		}

		/// <summary>
		/// Undone the cut of the selected pages.
		/// </summary>
		private void UndoCutSelectedPages()
		{
			// Escape with no pending cut only resets Records.
			if (Records != null)
			{
				foreach (ISelectableItem selectableItem in Records)
				{
					DataRecord dataRecord = (DataRecord)selectableItem;
					dataRecord.IsEnabled = true;
				}
			}

			Records = null;
		}

		/// <summary>
		/// Cuts the selected pages from the grid
		/// </summary>
		private void CutSelectedPages()
		{
			//Reset enablestate
			foreach (DataRecord item in dgrdMainScanGrid.Records)
			{
				// Re-enabling all rows first ensures a repeated cut does not leave the earlier cut
				// rows disabled.
				item.IsEnabled = true;
			}

			//Get selected pages
			Records = dgrdMainScanGrid.SelectedItems.ToList();

			//Disable them
			foreach (DataRecord c in Records)
			{
				c.IsEnabled = false;
			}
		}

		/// <summary>
		/// Event handler. Called by ViewModel for PropertyChanged events.
		/// </summary>
		/// <param name="sender">
		/// Event sender.
		/// </param>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "JobPages")
			{
				// Runs through the dispatcher so subscribing happens on the UI thread even if the
				// view model raises from elsewhere.
				LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
				{
					// When _jobPages is not null, remove the event handler first
					if (_jobPages != null)
					{
						// Detach before switching so the old collection no longer triggers
						// scrolling in this grid.
						_jobPages.CollectionChanged -= JobPages_CollectionChanged;
					}

					// assign pages
					_jobPages = _scanViewModel.JobPages;

					if (_jobPages != null)
					{
						_jobPages.CollectionChanged += JobPages_CollectionChanged;
					}
				}).WaitNot("LantavoClientScanJobCreatorControl.ViewModel_PropertyChanged");
			}
		}

		/// <summary>
		/// Event handler. Called by _jobPages for CollectionChanged events.
		/// </summary>
		/// <param name="sender">
		/// Event sender.
		/// </param>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		private void JobPages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Move)
			{
				// After a move, the first selected record is scrolled into view so the moved pages
				// stay visible.
				Record rec = dgrdMainScanGrid.SelectedItems.FirstOrDefault() as Record;
				if (rec != null)
				{
					this.dgrdMainScanGrid.BringRecordIntoView(rec);
				}
			}
		}

		/// <summary>
		/// Raises the cut command CanExecuteChanged
		/// </summary>
		/// <param name="sender">
		/// Event sender.
		/// </param>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		private void dgrdMainScanGrid_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
		{
			CutSelectedItemsCommand.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Shows the column chooser of actual selected grid
		/// </summary>
		/// <param name="sender">
		/// Event sender.
		/// </param>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		private void MenuItemColumnChooser_Click(object sender, RoutedEventArgs e)
		{
			this.dgrdMainScanGrid.ShowColumnChooser((sender as System.Windows.Controls.MenuItem)?.Tag);
		}

		/// <summary>
		/// Raised when the edit cell mode is going to be started (immedeatly before the mode is switched to Edit).
		/// </summary>
		/// <param name="sender">
		/// Event sender.
		/// </param>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		/// <remarks>
		/// Possible changes are resetidng the initial edit value (Event argument, StartingEditValue), selecting the text in the edit cell, ...etc.
		/// Event is raised when the cell is clicked (and was already selected) or when the Enter key is pressed.
		/// </remarks>
		private void dgrdMainScanGrid_EditModeStarting(object sender, EditModeStartingEventArgs e)
		{
			// Selecting the record on edit start keeps selection-based commands tied to the row
			// being edited.
			e.Cell.Record.IsSelected = true;
		}

		private void dgrdMainScanGrid_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (e.ChangedButton == MouseButton.Left)
				{
					// A second click on bare ScrollViewer space within the system double-click
					// time clears the selection; clicks on rows are excluded because their source
					// is not the ScrollViewer.
					if (e.Handled == false && e.OriginalSource is ScrollViewer && (e.Timestamp - _previousMouseDownTime < SystemInformation.DoubleClickTime))
					{
						_scanViewModel.SelectNoneCommand.Execute(null);
					}
				}
			}
			catch (Exception ex)
			{
				// Mouse handler exceptions are traced and swallowed so input errors do not escape
				// to the dispatcher.
				LantavoTracer.TraceException(ex);
			}
		}

		private void dgrdMainScanGrid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (e.ChangedButton == MouseButton.Left)
				{
					if (e.Handled == false && e.OriginalSource is ScrollViewer)
					{
						// Only presses on empty space record a timestamp, so a row click followed
						// by an empty-space click does not count as a double click.
						_previousMouseDownTime = _lastMouseDownTime;
						_lastMouseDownTime = e.Timestamp;
					}
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		#endregion [methods]
	}
}
