/*
 * Generic contract for a list of entries with an exposed ReaderWriterLockSlim, a read-only view, a
 * change event, separate add and update methods returning bool, and two Initialize overloads.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public interface ILantavoSystemUserSubManager<T> where T : ILantavoListEntry
    {
        ReaderWriterLockSlim ReaderWriterLock { get; }

        ReadOnlyCollection<T> ListOfEntries { get; }

        event EventHandler<EventArgs> EntriesChanged;

        bool AddEntry(T entry);
        bool UpdateEntry(T entry);
        void Initialize();

        void Initialize(bool doCheckList);
    }
}
