using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Ein ObservableCollection, das beim Hinzufügen überprüft, ob der Eintrag schon in der Collection vorhanden ist.
    /// </summary>
    [System.Serializable]
    public class FixupCollection<T> : ObservableCollection<T>
    {
        protected override void ClearItems()
        {
            // Snapshot first, because removing while enumerating would throw. Each Remove then
            // raises its own removal event.
            foreach (T item in new List<T>(this))
            {
                Remove(item);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            // Duplicates are dropped silently.
            if (!Contains(item))
            {
                base.InsertItem(index, item);
            }
        }
    }
}
