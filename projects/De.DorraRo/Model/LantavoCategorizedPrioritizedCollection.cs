namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    /// <summary>
    /// A prioritized list read by categories (e.g. printers): each category walks the list from its start and takes the
    /// next item that belongs to it. Items inserted in front of a category's position are seen by that category only if
    /// they are made current.
    /// </summary>
    public class LantavoCategorizedPrioritizedCollection<T, TPriority, TCategory> : LantavoPrioritizedCollection<T, TPriority>
    {
        private readonly Func<int, T, TPriority, TCategory, bool> _isInCategory;
        private readonly bool _replaceLikeAdd;
        private readonly Dictionary<TCategory, int> _positions = new Dictionary<TCategory, int>();

        /// <param name="isInCategory">Whether the item (with its index and priority) belongs to the category.</param>
        /// <param name="priority">The priority of an item.</param>
        /// <param name="replaceLikeAdd">Whether <see cref="Replace"/> puts the new item behind (true) or in front of the items of its priority.</param>
        public LantavoCategorizedPrioritizedCollection(Func<int, T, TPriority, TCategory, bool> isInCategory, Func<T, TPriority> priority, bool replaceLikeAdd)
            : base(priority)
        {
            if (isInCategory == null) throw new ArgumentNullException(nameof(isInCategory));
            _isInCategory = isInCategory;
            _replaceLikeAdd = replaceLikeAdd;
        }

        /// <summary>
        /// Inserts <paramref name="item"/> behind the items of its priority. If <paramref name="makeCurrent"/>, every
        /// category that has passed its index comes back to it, so the item is the next one they may take.
        /// </summary>
        public new int Include(T item, bool makeCurrent)
        {
            var index = base.Include(item, true);
            if (makeCurrent)
            {
                foreach (var category in _positions.Keys.ToList().Where(x => _positions[x] > index))
                {
                    _positions[category] = index;
                }
            }

            return index;
        }

        /// <summary>
        /// Replaces the item at <paramref name="index"/> by <paramref name="item"/>, placed by its priority.
        /// </summary>
        public void Replace(int index, T item)
        {
            this.RemoveAt(index);
            base.Include(item, _replaceLikeAdd);
        }

        /// <summary>
        /// Moves <paramref name="items"/>: by <paramref name="value"/> places if <paramref name="relative"/>, else to
        /// the index <paramref name="value"/> (in the order given).
        /// </summary>
        public void Move(IEnumerable<T> items, int value, bool relative)
        {
            int target = value;
            foreach (var item in (relative && value > 0 ? items.Reverse() : items).ToList())
            {
                int oldIndex = this.IndexOf(item);
                if (oldIndex < 0) continue;
                int newIndex = Math.Max(0, Math.Min(this.Count - 1, relative ? oldIndex + value : target++));
                if (newIndex != oldIndex) this.Move(oldIndex, newIndex);
            }
        }

        public bool ContainsCategory(TCategory category)
        {
            return _positions.ContainsKey(category);
        }

        /// <summary>
        /// Adds <paramref name="category"/>, or sets it back to the start of the list.
        /// </summary>
        public void AddOrResetCategory(TCategory category)
        {
            _positions[category] = 0;
        }

        public bool RemoveCategory(TCategory category)
        {
            return _positions.Remove(category);
        }

        /// <summary>
        /// The next item of <paramref name="category"/> from its position on; the category then stands behind it.
        /// </summary>
        /// <returns>False if the category is unknown or no further item belongs to it.</returns>
        public bool TryGetNextForCategory(TCategory category, out T item)
        {
            item = default(T);
            int position;
            if (!_positions.TryGetValue(category, out position))
            {
                return false;
            }

            for (int index = position; index < this.Count; index++)
            {
                if (_isInCategory(index, this[index], this.PriorityOf(this[index]), category))
                {
                    item = this[index];
                    _positions[category] = index + 1;
                    return true;
                }
            }

            _positions[category] = this.Count;
            return false;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Positions follow the items they stand behind.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                this.ShiftPositions(x => x > e.NewStartingIndex, +1);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                this.ShiftPositions(x => x > e.OldStartingIndex, -1);
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.ShiftPositions(x => true, int.MinValue);
            }

            base.OnCollectionChanged(e);
        }

        private void ShiftPositions(Func<int, bool> affected, int delta)
        {
            foreach (var category in _positions.Keys.ToList().Where(x => affected(_positions[x])))
            {
                _positions[category] = delta == int.MinValue ? 0 : _positions[category] + delta;
            }
        }
    }
}
