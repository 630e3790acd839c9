namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// A list kept in the order of its items' priorities (the lowest value first); items of the same priority keep the
    /// order in which they came.
    /// </summary>
    public class LantavoPrioritizedCollection<T, TPriority> : ObservableCollection<T>
    {
        private readonly Func<T, TPriority> _priority;
        private readonly IComparer<TPriority> _comparer = Comparer<TPriority>.Default;

        public LantavoPrioritizedCollection(Func<T, TPriority> priority)
        {
            if (priority == null) throw new ArgumentNullException(nameof(priority));
            _priority = priority;
        }

        /// <summary>
        /// Inserts <paramref name="item"/> by its priority: behind the items of the same priority if
        /// <paramref name="includeLikeAdd"/>, else in front of them.
        /// </summary>
        /// <returns>The index of the item.</returns>
        public int Include(T item, bool includeLikeAdd)
        {
            var index = this.IndexForPriority(_priority(item), includeLikeAdd);
            this.Insert(index, item);
            return index;
        }

        /// <summary>
        /// The first item (the one of the highest priority), if there is one.
        /// </summary>
        public bool TryGetFirst(out T item)
        {
            item = this.Count > 0 ? this[0] : default(T);
            return this.Count > 0;
        }

        /// <returns>The number of items removed.</returns>
        public int RemoveAll(Func<T, bool> predicate)
        {
            var items = this.Where(predicate).ToList();
            items.ForEach(x => this.Remove(x));
            return items.Count;
        }

        protected TPriority PriorityOf(T item)
        {
            return _priority(item);
        }

        /// <summary>
        /// The index behind (<paramref name="behindSamePriority"/>) or in front of the items of <paramref name="priority"/>.
        /// </summary>
        protected int IndexForPriority(TPriority priority, bool behindSamePriority)
        {
            int index = 0;
            while (index < this.Count)
            {
                var compared = _comparer.Compare(_priority(this[index]), priority);
                if (compared > 0 || (compared == 0 && !behindSamePriority))
                {
                    break;
                }

                index++;
            }

            return index;
        }
    }
}
