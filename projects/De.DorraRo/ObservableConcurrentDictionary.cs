namespace De.DorraRo
{
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;

    /// <summary>
    /// A thread-safe dictionary that reports its changes (CollectionChanged, and PropertyChanged of
    /// Count, Keys and Values).
    /// </summary>
    public class ObservableConcurrentDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly ConcurrentDictionary<TKey, TValue> _dictionary = new ConcurrentDictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Count
        {
            get { return this._dictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public ICollection<TKey> Keys
        {
            get { return this._dictionary.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return this._dictionary.Values; }
        }

        public TValue this[TKey key]
        {
            get { return this._dictionary[key]; }
            set { this.AddOrReplace(key, value); }
        }

        /// <summary>
        /// Adds the entry; throws ArgumentException when the key exists.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            if (!this.TryAdd(key, value))
            {
                throw new System.ArgumentException("An item with the same key has already been added.", nameof(key));
            }
        }

        public bool TryAdd(TKey key, TValue value)
        {
            if (!this._dictionary.TryAdd(key, value))
            {
                return false;
            }

            this.OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
            return true;
        }

        public bool Remove(TKey key)
        {
            TValue value;
            if (!this._dictionary.TryRemove(key, out value))
            {
                return false;
            }

            this.OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, value)));
            return true;
        }

        public bool ContainsKey(TKey key)
        {
            return this._dictionary.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return this._dictionary.TryGetValue(key, out value);
        }

        public void Clear()
        {
            this._dictionary.Clear();
            this.OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            this.Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)this._dictionary).Contains(item);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)this._dictionary).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)this._dictionary).Contains(item) && this.Remove(item.Key);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return this._dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private void AddOrReplace(TKey key, TValue value)
        {
            TValue oldValue;
            if (this._dictionary.TryGetValue(key, out oldValue))
            {
                this._dictionary[key] = value;
                this.OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                    new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, oldValue)));
            }
            else
            {
                this.TryAdd(key, value);
            }
        }

        private void OnChanged(NotifyCollectionChangedEventArgs e)
        {
            this.CollectionChanged?.Invoke(this, e);
            if (e.Action != NotifyCollectionChangedAction.Replace)
            {
                this.OnPropertyChanged(nameof(this.Count));
                this.OnPropertyChanged(nameof(this.Keys));
            }

            this.OnPropertyChanged(nameof(this.Values));
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
