/*
 * Generic preset list contract for ILantavoListEntry types: batch add-or-update, a read-only view,
 * an exposed lock and two Initialize overloads, one taking doCheckList.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public interface ILantavoPresetManager<T>
        where T : ILantavoListEntry
    {
        void AddUpdatePresets(IEnumerable<T> entries);
        ReadOnlyCollection<T> Presets { get; }
        void Initialize();
        void Initialize(bool doCheckList);
        ReaderWriterLockSlim ReaderWriterLock { get; }
        
    }
}
