namespace De.DorraRo
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;

    /// <summary>
    /// An observable collection of the project (<see cref="LantavoNewTools.ClearAndAdd{T}"/> refills it).
    /// </summary>
    public class LantavoObservableCollection<T> : ObservableCollection<T>
    {
        public LantavoObservableCollection()
        {
        }

        public LantavoObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }

        /// <summary>
        /// Replaces all items by the given ones and tells the listeners once (a reset).
        /// </summary>
        public void ReplaceAllRange(IEnumerable<T> items)
        {
            this.CheckReentrancy();
            this.Items.Clear();
            foreach (var item in items)
            {
                this.Items.Add(item);
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
