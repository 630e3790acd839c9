// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Infragistics.Windows.DataPresenter.Events;

    /// <summary>
    /// A grid over the items of its <see cref="DataSource"/>: one <see cref="DataRecord"/> per
    /// item, an active record and cell, selected records and edit mode through
    /// <see cref="ExecuteCommand"/>.
    /// </summary>
    public class XamDataGrid : Control
    {
        #region Fields

        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register(nameof(DataSource), typeof(IEnumerable), typeof(XamDataGrid), new PropertyMetadata(null, OnDataSourceChanged));

        private readonly List<Record> _records = new List<Record>();
        private Record _activeRecord;
        private Cell _activeCell;

        #endregion

        #region Construction

        public XamDataGrid()
        {
            this.Records = new RecordCollection(this._records);
            this.SelectedItems = new SelectedItemHolder(this);
            this.FieldLayouts = new ObservableCollection<FieldLayout>();
        }

        #endregion

        #region Events

        public event EventHandler<SelectedItemsChangedEventArgs> SelectedItemsChanged;

        public event EventHandler<EditModeStartingEventArgs> EditModeStarting;

        public event EventHandler<InitializeRecordEventArgs> InitializeRecord;

        public event EventHandler<RecordExpandedEventArgs> RecordExpanded;

        public event EventHandler<RecordCollapsedEventArgs> RecordCollapsed;

        public event EventHandler<SortingEventArgs> Sorting;

        public event EventHandler<SortedEventArgs> Sorted;

        #endregion

        #region Properties

        public IEnumerable DataSource
        {
            get { return (IEnumerable)this.GetValue(DataSourceProperty); }
            set { this.SetValue(DataSourceProperty, value); }
        }

        public ObservableCollection<FieldLayout> FieldLayouts { get; }

        public RecordCollection Records { get; }

        public SelectedItemHolder SelectedItems { get; }

        public Record ActiveRecord
        {
            get
            {
                return this._activeRecord;
            }

            set
            {
                if (this._activeRecord != value)
                {
                    this._activeRecord = value;
                    if (this._activeCell != null && this._activeCell.Record != value)
                    {
                        this.ActiveCell = null;
                    }
                }
            }
        }

        /// <summary>
        /// The active cell; activating a cell activates its record. A cell that loses the focus
        /// leaves edit mode.
        /// </summary>
        public Cell ActiveCell
        {
            get
            {
                return this._activeCell;
            }

            set
            {
                if (this._activeCell == value)
                {
                    return;
                }

                if (this._activeCell != null)
                {
                    this._activeCell.IsInEditMode = false;
                }

                this._activeCell = value;
                if (value != null)
                {
                    this.ActiveRecord = value.Record;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes one of the <see cref="DataPresenterCommands"/> on the active cell; returns
        /// whether it did anything.
        /// </summary>
        public bool ExecuteCommand(RoutedCommand command)
        {
            Cell cell = this.ActiveCell;
            if (cell == null)
            {
                return false;
            }

            if (command == DataPresenterCommands.StartEditMode && !cell.IsInEditMode)
            {
                var e = new EditModeStartingEventArgs(cell);
                this.EditModeStarting?.Invoke(this, e);
                cell.IsInEditMode = !e.Cancel;
                return cell.IsInEditMode;
            }

            if (command == DataPresenterCommands.EndEditModeAndAcceptChanges && cell.IsInEditMode)
            {
                cell.IsInEditMode = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scrolls the record into view; returns false for a record that is not in this grid.
        /// </summary>
        public bool BringRecordIntoView(Record record)
        {
            return record != null && record.DataPresenter == this;
        }

        internal void OnSelectedItemsChanged()
        {
            this.SelectedItemsChanged?.Invoke(this, new SelectedItemsChangedEventArgs());
        }

        internal void OnRecordExpandedChanged(DataRecord record)
        {
            if (record.IsExpanded)
            {
                this.RecordExpanded?.Invoke(this, new RecordExpandedEventArgs(record));
            }
            else
            {
                this.RecordCollapsed?.Invoke(this, new RecordCollapsedEventArgs(record));
            }
        }

        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (XamDataGrid)d;
            if (e.OldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= grid.DataSource_CollectionChanged;
            }

            if (e.NewValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += grid.DataSource_CollectionChanged;
            }

            grid.CreateRecords();
        }

        private void DataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.CreateRecords();
        }

        /// <summary>
        /// Makes one record per item of the data source; the selection and the active record
        /// keep the records whose items are still there.
        /// </summary>
        private void CreateRecords()
        {
            var oldRecords = new Dictionary<object, Record>();
            foreach (DataRecord record in this._records)
            {
                if (record.DataItem != null && !oldRecords.ContainsKey(record.DataItem))
                {
                    oldRecords.Add(record.DataItem, record);
                }
            }

            this._records.Clear();
            foreach (object item in this.DataSource ?? new object[0])
            {
                if (item != null && oldRecords.TryGetValue(item, out Record existing))
                {
                    this._records.Add(existing);
                    oldRecords.Remove(item);
                    continue;
                }

                var record = new DataRecord(this, null, item);
                this._records.Add(record);
                this.InitializeRecord?.Invoke(this, new InitializeRecordEventArgs(record));
            }

            foreach (Record removed in oldRecords.Values)
            {
                this.SelectedItems.Records.Remove(removed);
                if (this.ActiveRecord == removed)
                {
                    this.ActiveRecord = null;
                }
            }
        }

        #endregion
    }
}
