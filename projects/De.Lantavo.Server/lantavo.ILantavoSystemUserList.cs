/*
 * Internal generic list contract with a settable SystemLocked flag, a read-only view, a change
 * event, and add, update and add-or-update methods that return bool.
 */
using System;
using System.Collections.ObjectModel;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    internal interface ILantavoSystemUserList<T>
        where T : ILantavoListEntry
    {
        bool SystemLocked { get; set; }
        ReadOnlyCollection<T> InnerList { get; }
        event EventHandler<EventArgs> SystemUserListChanged;
        bool AddUpdateListEntry(T listEntry);
        bool AddListEntry(T listEntry);
        bool UpdateListEntry(T listEntry);
    }
}
