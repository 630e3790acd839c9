namespace De.Lantavo.Server
{
    using System;
    using System.Threading;

    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Entry list kept in XML, with a companion "active_" file for the active ids that shares the
    /// same lock.
    /// </summary>
    public sealed class LantavoActiveListXml<T> : LantavoListXml<T> where T : ILantavoListEntry
    {
        private readonly LantavoIdActiveListXml _idActiveList;

        [LantavoTraceEntryExit]
        public LantavoActiveListXml(string listDirectory, string listFileName, int version, bool enableRead, bool enableWrite, int baseId, int maximumCountEntries, ReaderWriterLockSlim readerWriterLock)
            : base(listDirectory, listFileName, version, enableRead, enableWrite, baseId, maximumCountEntries, true, readerWriterLock)
        {
            this._idActiveList = new LantavoIdActiveListXml(listDirectory, "active_" + listFileName, readWrite: true, createIfNotFound: true, readerWriterLock: readerWriterLock);
        }

        public event EventHandler<EventArgs> ListChanged;

        private void OnListChanged(EventArgs e)
        {
            LantavoNewToolsPortable.Raise(ListChanged, this, e);
        }

        private void OnListChanged()
        {
            OnListChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Raises ListChanged only when an entry was actually removed, and only after the lock has
        /// been released.
        /// </summary>
        public bool RemoveListEntry(T listEntrySource)
        {
            if (listEntrySource == null)
            {
                throw new ArgumentNullException("listEntrySource");
            }

            var result = false;

            // The removal happens while only an upgradeable read lock is held, not a write lock.
            this.ReaderWriterLock.EnterUpgradeableReadLock();
            try
            {
                result = this.List.Remove(listEntrySource);
            }
            finally
            {
                this.ReaderWriterLock.ExitUpgradeableReadLock();
            }

            if (result)
            {
                OnListChanged();
            }

            return result;
        }
    }
}
