/*
 * Contract for a manager holding three read-only lists of page-size data: main groups, single
 * sizes and size groups. Each list has its own batch AddUpdate method, and three change events are
 * declared beside them. One ReaderWriterLockSlim is exposed to callers for all the lists, and
 * Initialize is a step separate from construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public interface ILantavoPageSizeManager
    {
        ReaderWriterLockSlim ReaderWriterLock { get; }
        ReadOnlyCollection<LantavoPageSizeMainGroup> PageSizeMainGroupList { get; }
        ReadOnlyCollection<LantavoPageSizeHelper> PageSizeHelperList { get; }
        ReadOnlyCollection<LantavoPageSizeGroupHelper> PageSizeGroupHelperList { get; }
        event EventHandler<EventArgs> PageSizesChanged;
        event EventHandler<EventArgs> PageSizeGroupsChanged;
        event EventHandler<EventArgs> PageSizeMainGroupsChanged;
        void AddUpdatePageSizeHelper(IEnumerable<LantavoPageSizeHelper> entries);
        void AddUpdatePageSizeGroupHelper(IEnumerable<LantavoPageSizeGroupHelper> entries);
        void AddUpdatePageSizeMainGroup(IEnumerable<LantavoPageSizeMainGroup> entries);
        void Initialize();
    }
}
