/*
 * Abstract base for preset sub-managers that passes its list location, single-active-item flag,
 * shared lock and user-file flag to LantavoSystemUserSubManager, fixing its third argument to 3.
 */
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
  public abstract class LantavoPresetSubManager<T>
    : LantavoSystemUserSubManager<T>
    where T : ILantavoListEntry
  {
    protected LantavoPresetSubManager(string listDirectory, string listFileName, bool enforceOneActiveItem, ReaderWriterLockSlim readerWriterLock, bool userFileEnabled)
      : base(listDirectory, listFileName, 3, enforceOneActiveItem, readerWriterLock, userFileEnabled)
    {
    }
  }
}
