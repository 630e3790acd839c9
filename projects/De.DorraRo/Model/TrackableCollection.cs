namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// An observable collection whose Clear reports each removed item (so change trackers see
    /// every removal) and which holds each item once.
    /// </summary>
    [System.Serializable]
    public class TrackableCollection<T> : ObservableCollection<T>
    {
        protected override void ClearItems()
        {
            new List<T>(this).ForEach(item => this.Remove(item));
        }

        protected override void InsertItem(int index, T item)
        {
            if (!this.Contains(item))
            {
                base.InsertItem(index, item);
            }
        }
    }
}
