namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Specialized;

    /// <summary>
    /// The children of a job definition entity: sets an added child's parent link to the owner and clears it when the
    /// child is removed. A copy of the collection made by serialization links nothing.
    /// </summary>
    [Serializable]
    public class LantavoChildCollection<T> : FixupCollection<T> where T : class
    {
        [NonSerialized]
        private readonly Action<T, bool> _setParent;

        /// <summary>
        /// A collection that links nothing (made by the serializer; the owner takes over its items).
        /// </summary>
        public LantavoChildCollection()
            : this((x, add) => { })
        {
        }

        /// <param name="setParent">Sets (true) or clears (false) the parent link of a child.</param>
        public LantavoChildCollection(Action<T, bool> setParent)
        {
            _setParent = setParent;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (T item in e.OldItems) _setParent?.Invoke(item, false);
            }

            if (e.NewItems != null)
            {
                foreach (T item in e.NewItems) _setParent?.Invoke(item, true);
            }

            base.OnCollectionChanged(e);
        }
    }
}
