/*
 * Combines a built-in system list and a user list of T entries behind one ReaderWriterLockSlim and
 * presents them as a single sorted list. The constructor creates two LantavoActiveListXml
 * instances in the same directory with the prefixes "system_" and "user_"; the system file is
 * never read or written, and the user file only when userFileEnabled is true. Each list receives a
 * separate id range, and ListChanged from either list is passed on as SystemUserListChanged. After
 * Dispose the properties return fixed values, while UpdateListEntry and CheckList throw
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public partial class LantavoSystemUserList<T> : ILantavoSystemUserList<T>, IDisposable where T : ILantavoListEntry
    {
        #region Constructors

        /// <summary>
        /// Only listFileName is checked for null; the same readerWriterLock is passed to both lists
        /// and kept for this class's own locking.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoSystemUserList
        (
            string listDirectory,
            string listFileName,
            int version,
            bool enforceOneActiveItem,
            ReaderWriterLockSlim readerWriterLock,
            bool userFileEnabled
        )
        {
            if (listFileName == null) throw new ArgumentNullException(nameof(listFileName));

            _systemList = new LantavoActiveListXml<T>(listDirectory, $"system_{listFileName}", version, enableRead: false, enableWrite: false, baseId: SYSTEM_BASE_ID, SYSTEM_MAXIMUM_COUNT_ENTRIES, readerWriterLock: readerWriterLock);
            // Both lists report to the same handler, so a change in either raises a single
            // SystemUserListChanged.
            _userList = new LantavoActiveListXml<T>(listDirectory, $"user_{listFileName}", version, enableRead: userFileEnabled, enableWrite: userFileEnabled, baseId: USER_BASE_ID, USER_MAXIMUM_COUNT_ENTRIES, readerWriterLock: readerWriterLock);

            _enforceOneActiveItem = enforceOneActiveItem;
            _readerWriterLock = readerWriterLock;

            _systemList.ListChanged += SystemUserList_ListChanged;
            _userList.ListChanged += SystemUserList_ListChanged;
        }

        #endregion // Constructors

        #region Members

        /// <summary>
        /// The system range starts at 1 and holds int.MaxValue / 2 = 1073741823 entries, so
        /// USER_BASE_ID is 1073741824; if ids run from the base to base + count - 1, user ids end
        /// at 2147483646, within int range.
        /// </summary>
        private const int SYSTEM_BASE_ID = 1;
        private const int USER_BASE_ID = SYSTEM_BASE_ID + SYSTEM_MAXIMUM_COUNT_ENTRIES;
        
        private const int SYSTEM_MAXIMUM_COUNT_ENTRIES = int.MaxValue / 2;
        private const int USER_MAXIMUM_COUNT_ENTRIES = SYSTEM_MAXIMUM_COUNT_ENTRIES;

        private readonly LantavoActiveListXml<T> _userList;
        private readonly LantavoActiveListXml<T> _systemList;

        private readonly ReaderWriterLockSlim _readerWriterLock;
        private readonly bool _enforceOneActiveItem;
        private bool _disposed;

        #endregion // Members

        #region SystemLocked

        /// <summary>
        /// Reading takes the read lock and changing takes the write lock; after Dispose the getter
        /// returns false and the setter is ignored.
        /// </summary>
        public bool SystemLocked
        {
            get
            {
                bool result;

                if (!_disposed)
                {
                    _readerWriterLock.EnterReadLock();
                    try
                    {
                        result = _systemList.Locked;
                    }
                    finally
                    {
                        _readerWriterLock.ExitReadLock();
                    }
                }
                else
                {
                    return false;
                }
                return result;
            }
            set
            {
                if (!_disposed)
                {
                    _readerWriterLock.EnterWriteLock();
                    try
                    {
                        _systemList.Locked = value;
                    }
                    finally
                    {
                        _readerWriterLock.ExitWriteLock();
                    }
                }
            }
        }

        #endregion // SystemLocked

        #region SystemListIsEmpty

        /// <summary>
        /// Gets whether the system list is empty.
        /// </summary>
        public bool SystemListIsEmpty
        {
            // Reports true after Dispose, as if the list were empty.
            get
            {
                bool result;

                if (!_disposed)
                {
                    _readerWriterLock.EnterReadLock();
                    try
                    {
                        result = _systemList.ListIsEmpty;
                    }
                    finally
                    {
                        _readerWriterLock.ExitReadLock();
                    }
                }
                else
                {
                    return true;
                }

                return result;
            }
        }

        #endregion // SystemListIsEmpty

        #region InnerList

        /// <summary>
        /// Each read builds a fresh snapshot: system entries, then user entries, sorted with
        /// LantavoListEntry.SortComparer. Later list changes do not show up in a snapshot already
        /// returned, and after Dispose the result is null.
        /// </summary>
        public ReadOnlyCollection<T> InnerList
        {
            get
            {
                List<T> allItems;
                ReadOnlyCollection<T> roAllItems;

                if (!_disposed)
                {
                    _readerWriterLock.EnterReadLock();
                    try
                    {
                        allItems = new List<T>();
                        foreach (var item in _systemList.List) allItems.Add(item);
                        foreach (var item in _userList.List) allItems.Add(item);
                        allItems.Sort(LantavoListEntry.SortComparer as IComparer<T>);

                        roAllItems = allItems.AsReadOnly();
                    }
                    finally
                    {
                        _readerWriterLock.ExitReadLock();
                    }
                }
                else
                {
                    // ReSharper disable once AssignNullToNotNullAttribute
                    roAllItems = null;
                }
                return roAllItems;
            }
        }

        #endregion // InnerList


        #region Code ...

        /// <summary>
        /// Exceptions thrown by subscribers are traced and swallowed here, so they do not propagate
        /// back into the list that raised ListChanged.
        /// </summary>
        private void SystemUserList_ListChanged(object sender, EventArgs e)
        {
            try
            {
                OnSystemUserListChanged(e);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion // Code ...


        #region SystemUserListChanged

        public event EventHandler<EventArgs> SystemUserListChanged;

        /// <summary>
        /// Does not raise after Dispose, even if a list still reports a change.
        /// </summary>
        private void OnSystemUserListChanged(EventArgs e)
        {
            if (_disposed)
            {
                return;
            }

            LantavoNewToolsPortable.Raise(SystemUserListChanged, this, e);
        }

        private void OnSystemUserListChanged()
        {
            OnSystemUserListChanged(EventArgs.Empty);
        }

        #endregion // SystemUserListChanged

        #region UpdateListEntry

        /// <summary>
        /// DoEnforceOneActiveItem is placed on the left of the ||, so it runs even when the update
        /// itself returned true; the result is true if either step reported a change.
        /// </summary>
        public bool UpdateListEntry(T listEntry)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (listEntry == null) throw new ArgumentNullException(nameof(listEntry));

            bool result = DoUpdateListEntry(listEntry);
            result = DoEnforceOneActiveItem() || result;
            return result;
        }

        #endregion // UpdateListEntry

        #region CheckList

        /// <summary>
        /// Both lists are checked under the read lock, the system list first.
        /// </summary>
        public void CheckList()
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            _readerWriterLock.EnterReadLock();
            try
            {
                _systemList.CheckList();
                _userList.CheckList();
            }
            finally
            {
                _readerWriterLock.ExitReadLock();
            }
        }

        #endregion // CheckList

        #region DoEnforceOneActiveItem

        /// <summary>
        /// When enforcement is on and no visible, non-private entry is active, the first such entry
        /// in sort order is activated and saved. Example: with A (visible, inactive) and B
        /// (private, active), B does not count, so A is activated. With no visible non-private
        /// entries, nothing changes and the result is false.
        /// </summary>
        private bool DoEnforceOneActiveItem()
        {
            bool result = false;

            if (_enforceOneActiveItem)
            {
                var visibleItems = InnerList.Where(x => !x.IsPrivate && x.IsVisible);
                if (!visibleItems.Any(x => x.IsActive))
                {
                    var item = visibleItems.FirstOrDefault();
                    if (item != null)
                    {
                        item.IsActive = true;
                        result = DoUpdateListEntry(item);
                    }
                }
            }

            return result;
        }

        #endregion // DoEnforceOneActiveItem


        #region Dispose

        /// <summary>
        /// Calling this more than once does nothing after the first call; it detaches the handler
        /// from both lists, so later list changes no longer reach this object.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_systemList != null)
                    {
                        _systemList.ListChanged -= SystemUserList_ListChanged;
                    }

                    if (_userList != null)
                    {
                        _userList.ListChanged -= SystemUserList_ListChanged;
                    }
                }
                _disposed = true;
            }
        }

        [LantavoTraceEntryExit]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion // Dispose
    }
}
