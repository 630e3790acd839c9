/*
 * Declares a generic keyed store: items go in by key through Store and come out by one or more
 * keys, by a predicate over items, or all together.
 */
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    public interface ILantavoCacheStore<TKeyType, TItemType>
    {
        bool IsEmpty { get; }
        void Store(TKeyType key, TItemType data);

        IEnumerable<TItemType> TakeMany(System.Func<TItemType, bool> predicate);
        IEnumerable<TItemType> TakeAll();
        TItemType Take(TKeyType key);
        IEnumerable<TItemType> Take(params TKeyType[] keys);
        void Clear();
        IEnumerable<TKeyType> Keys();
    }
}
