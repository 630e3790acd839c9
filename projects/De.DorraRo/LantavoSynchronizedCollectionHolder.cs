namespace De.DorraRo
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Mirrors a source collection as a collection of wrapped items (e.g. checkable presets) and
    /// holds the selected wrapped item. Each wrapped item is made by convertFrom; when it leaves the
    /// mirror, clean gets it with its source item (from convertTo).
    /// </summary>
    public sealed class LantavoSynchronizedCollectionHolder<TSource, TTarget> : INotifyPropertyChanged
    {
        private readonly Func<TSource, TTarget> _convertFrom;
        private readonly Func<TTarget, TSource> _convertTo;
        private readonly Action<TSource, TTarget> _clean;
        private IEnumerable<TSource> _sourceItems;
        private TTarget _selectedItem;

        public LantavoSynchronizedCollectionHolder(Func<TSource, TTarget> convertFrom, Func<TTarget, TSource> convertTo, Action<TSource, TTarget> clean)
        {
            this._convertFrom = convertFrom ?? throw new ArgumentNullException(nameof(convertFrom));
            this._convertTo = convertTo ?? throw new ArgumentNullException(nameof(convertTo));
            this._clean = clean;
            this.Items = new ObservableCollection<TTarget>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The wrapped items, in the order of the source.
        /// </summary>
        public ObservableCollection<TTarget> Items { get; }

        /// <summary>
        /// The source; a source that reports its changes (INotifyCollectionChanged) is followed.
        /// </summary>
        public IEnumerable<TSource> SourceItems
        {
            get { return this._sourceItems; }
            set
            {
                if (ReferenceEquals(this._sourceItems, value))
                {
                    return;
                }

                this.Detach();
                this._sourceItems = value;
                if (this._sourceItems is INotifyCollectionChanged observable)
                {
                    observable.CollectionChanged += this.SourceItems_CollectionChanged;
                }

                this.Rebuild();
                this.OnPropertyChanged(nameof(this.SourceItems));
            }
        }

        /// <summary>
        /// The selected wrapped item (null when it left the mirror).
        /// </summary>
        public TTarget SelectedItem
        {
            get { return this._selectedItem; }
            set
            {
                if (EqualityComparer<TTarget>.Default.Equals(this._selectedItem, value))
                {
                    return;
                }

                this._selectedItem = value;
                this.OnPropertyChanged(nameof(this.SelectedItem));
            }
        }

        /// <summary>
        /// Stops following the source and cleans and drops all wrapped items.
        /// </summary>
        public void Cleanup()
        {
            this.Detach();
            this._sourceItems = null;
            this.RemoveAll();
        }

        private void Detach()
        {
            if (this._sourceItems is INotifyCollectionChanged observable)
            {
                observable.CollectionChanged -= this.SourceItems_CollectionChanged;
            }
        }

        private void SourceItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
                    this.Insert(e.NewStartingIndex, e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0:
                    this.RemoveAt(e.OldStartingIndex, e.OldItems.Count);
                    break;
                case NotifyCollectionChangedAction.Replace when e.NewStartingIndex >= 0:
                    this.RemoveAt(e.NewStartingIndex, e.OldItems.Count);
                    this.Insert(e.NewStartingIndex, e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Move when e.OldStartingIndex >= 0 && e.NewItems.Count == 1:
                    this.Items.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                default:
                    this.Rebuild();
                    break;
            }
        }

        private void Insert(int index, IList newItems)
        {
            foreach (TSource item in newItems)
            {
                this.Items.Insert(index++, this._convertFrom(item));
            }
        }

        private void RemoveAt(int index, int count)
        {
            for (int i = 0; i < count; i++)
            {
                var target = this.Items[index];
                this.Items.RemoveAt(index);
                this.Clean(target);
            }
        }

        private void Rebuild()
        {
            this.RemoveAll();
            if (this._sourceItems != null)
            {
                this.Insert(0, this._sourceItems.ToList());
            }
        }

        private void RemoveAll()
        {
            var targets = this.Items.ToList();
            this.Items.Clear();
            targets.ForEach(this.Clean);
        }

        private void Clean(TTarget target)
        {
            if (EqualityComparer<TTarget>.Default.Equals(this._selectedItem, target))
            {
                this.SelectedItem = default(TTarget);
            }

            this._clean?.Invoke(this._convertTo(target), target);
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
