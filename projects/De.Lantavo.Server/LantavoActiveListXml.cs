/*
 * Keeps an XML-backed list whose entries take their active flag and order from a second file,
 * named "active_" plus the list file name, that is keyed by entry id. The constructor loads the
 * base list, opens the id file under the same lock, and then syncs every loaded entry with it.
 * Adding uses the same sync, so an id the id file already knows keeps its stored flag and order.
 * Updating writes the entry's current values back to the id file. Removal runs under an
 * upgradeable read lock and raises the change notification only after that lock is released.
 */
namespace De.Lantavo.Server
{
    using System;
    using System.Threading;

    using De.DorraRo;
    using De.DorraRo.Model;

    public sealed class LantavoActiveListXml<T> : LantavoListXml<T> where T : ILantavoListEntry
    {
        private readonly LantavoIdActiveListXml _idActiveList;

        [LantavoTraceEntryExit]
        public LantavoActiveListXml(string listDirectory, string listFileName, int version, bool enableRead, bool enableWrite, int baseId, int maximumCountEntries, ReaderWriterLockSlim readerWriterLock)
            : base(listDirectory, listFileName, version, enableRead, enableWrite, baseId, maximumCountEntries, true, readerWriterLock)
        {
            // The id file is always opened with reading and writing enabled, whatever enableRead
            // and enableWrite say, and it shares the list's lock. It must exist before the loop
            // below, because ApplyIsActive reads from it.
            this._idActiveList = new LantavoIdActiveListXml(listDirectory, "active_" + listFileName, enableRead: true, enableWrite: true, readerWriterLock: readerWriterLock);
            foreach (var listEntry in this.List)
            {
                this.ApplyIsActive(listEntry);
            }
        }

        /// <summary>
        /// Adds an entry; its active flag and order come from the "active_" file when that file knows its id.
        /// </summary>
        public override bool AddListEntry(T listEntry)
        {
            var result = base.AddListEntry(listEntry);
            if (result)
            {
                this.ApplyIsActive(listEntry);
            }

            return result;
        }

        /// <summary>
        /// Replaces an entry and keeps its active flag and order in the "active_" file.
        /// </summary>
        public override bool UpdateListEntry(T listEntry)
        {
            var result = base.UpdateListEntry(listEntry);
            if (result)
            {
                this._idActiveList.SetIsActive(listEntry.Id, listEntry.IsActive, listEntry.Order);
            }

            return result;
        }

        /// <summary>
        /// For an id the id file knows, the stored values overwrite the entry's values. For an
        /// unknown id, the entry's own values are recorded in the file, so later loads see them.
        /// </summary>
        private void ApplyIsActive(T listEntry)
        {
            if (this._idActiveList.CheckIsActive(listEntry.Id))
            {
                listEntry.IsActive = this._idActiveList.GetIsActive(listEntry.Id);
                listEntry.Order = this._idActiveList.GetOrder(listEntry.Id);
            }
            else
            {
                this._idActiveList.SetIsActive(listEntry.Id, listEntry.IsActive, listEntry.Order);
            }
        }

        public bool RemoveListEntry(T listEntrySource)
        {
            if (listEntrySource == null)
            {
                throw new ArgumentNullException("listEntrySource");
            }

            var result = false;

            // RemoveFromList takes the write lock for the removal inside this upgradeable read lock.
            this.ReaderWriterLock.EnterUpgradeableReadLock();
            try
            {
                result = this.RemoveFromList(listEntrySource);
            }
            finally
            {
                this.ReaderWriterLock.ExitUpgradeableReadLock();
            }

            // OnListChanged runs outside the lock, and only when RemoveFromList reported that
            // something was removed.
            if (result)
            {
                OnListChanged();
            }

            return result;
        }
    }
}
