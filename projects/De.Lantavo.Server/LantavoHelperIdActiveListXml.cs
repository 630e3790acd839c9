/*
 * Keeps an in-memory list of entries, each with an ID and a unique name, that can be loaded from
 * and saved to an XML file. Every access goes through a ReaderWriterLockSlim that the caller
 * supplies. Lookups take the read lock and return new instances built from the stored entries.
 * GetOrAddByUniqueName and UpdateOrAddEntryInList hold the upgradeable lock while they search and
 * take the write lock only to change the list. Each change sets a dirty flag and raises
 * ListChanged, and the list reaches disk only through WriteIfDirty when writing is enabled; a
 * successful save clears the flag.
 */
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public sealed class LantavoHelperIdActiveListXml
    {
        private readonly String _targetXmlPath;
        private readonly Boolean _enableWrite;
        private readonly Boolean _enableRead;
        /// <summary>
        /// The stored entries; callers never receive these objects directly, only new instances
        /// built from them.
        /// </summary>
        private readonly List<LantavoHelperIdActive> _list;
        /// <summary>
        /// Supplied by the caller, so other code holding the same lock is serialized with this
        /// list.
        /// </summary>
        private readonly ReaderWriterLockSlim _readerWriterLock;
        private readonly LantavoHeader _xmlHeader;
        /// <summary>
        /// Lower bound for generated IDs; the constructor rejects values below 1.
        /// </summary>
        private readonly Int32 _idOffset;
        /// <summary>
        /// Maximum number of entries; adding beyond it throws OverflowException.
        /// </summary>
        private readonly Int32 _capacity;
        /// <summary>
        /// Set after each add, update or removal and cleared only by a successful save.
        /// </summary>
        private Boolean _dirty;

        /// <summary>
        /// idOffset must be at least 1 and capacity must not be negative. When ReadXmlFile gives
        /// null, the header is built from the file name and the list starts empty, so a later save
        /// writes a fresh file.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoHelperIdActiveListXml(String listDirectory, String listFileName, Boolean enableRead, 
            Boolean enableWrite, ReaderWriterLockSlim readerWriterLock, 
            Int32 idOffset, Int32 capacity)
        {
            if (readerWriterLock == null)
            {
                throw new ArgumentNullException("readerWriterLock");
            }

            if (idOffset < 1)
            {
                throw new ArgumentException("Invalid ID-offset", "idOffset");
            }

            if (capacity < 0)
            {
                throw new ArgumentException("Invalid capacity", "capacity");
            }

            this._targetXmlPath = LantavoHelperListXml<LantavoHelperIdActive>.GetXmlFilePath(listDirectory, listFileName);
            this._enableRead = enableRead;
            this._enableWrite = enableWrite;
            this._idOffset = idOffset;
            this._capacity = capacity;
            this._readerWriterLock = readerWriterLock;
            
            var content = this.ReadXmlFile();
            this._xmlHeader = content?.XmlHeader ?? 
                LantavoHelperListXml<LantavoHelperIdActive>.GetXmlHeader(listFileName, 3);
            this._list = content?.List ?? new List<LantavoHelperIdActive>();
        }

        /// <summary>
        /// Returns null when reading is disabled, which the constructor treats like a missing file.
        /// </summary>
        private LantavoHelperListXml<LantavoHelperIdActive> ReadXmlFile()
        {
            return this._enableRead ? LantavoHelperListXml<LantavoHelperIdActive>.ReadXmlFile(this._targetXmlPath) : null;
        }

        /// <summary>
        /// Returns false without touching the file when writing is disabled. The dirty flag is
        /// cleared only after a successful write, so a failed save is tried again on the next
        /// WriteIfDirty.
        /// </summary>
        private Boolean WriteXmlFile()
        {
            if (!this._enableWrite)
            {
                return false;
            }
            
            var result = LantavoHelperListXml<LantavoHelperIdActive>.WriteXmlFile(this._targetXmlPath, this._xmlHeader, this._list);
            if (result)
            {
                this._dirty = false;
            }
            return result;
        }

        public Int32 ListCount
        {
            get
            {
                Int32 listCount;
                this._readerWriterLock.EnterReadLock();
                try
                {
                    listCount = this._list.Count;
                }
                finally
                {
                    this._readerWriterLock.ExitReadLock();
                }

                return listCount;
            }
        }

        /// <summary>
        /// Searches under the read lock and returns null or a new instance built from the match, so
        /// the caller never holds the entry stored in the list.
        /// </summary>
        public LantavoHelperIdActive GetById(Int32 id)
        {
            LantavoHelperIdActive listEntry = null;
            this._readerWriterLock.EnterReadLock();
            try
            {
                listEntry = this._list.FirstOrDefault(x => x.Id == id);
            }
            finally
            {
                this._readerWriterLock.ExitReadLock();
            }
            return listEntry == null ? null : new LantavoHelperIdActive(listEntry);
        }

        public LantavoHelperIdActive GetByUniqueName(String uniqueName)
        {
            LantavoHelperIdActive listEntry = null;
            this._readerWriterLock.EnterReadLock();
            try
            {
                // Names match ordinally and without regard to case, so "Abc" and "ABC" find the
                // same entry.
                listEntry = this._list.FirstOrDefault(x => String.Compare(x.UniqueName, uniqueName, StringComparison.OrdinalIgnoreCase) == 0);
            }
            finally
            {
                this._readerWriterLock.ExitReadLock();
            }
            return listEntry == null ? null : new LantavoHelperIdActive(listEntry);
        }

        public LantavoHelperIdActive GetOrAddByUniqueName(global::System.String uniqueName)
        {
            // Only one thread can hold the upgradeable lock at a time, so two callers asking for
            // the same new name cannot both miss the lookup and both add it. The nested
            // GetByUniqueName, ListCount and UpdateOrAddEntryInList calls all run while this lock
            // is held.
            this._readerWriterLock.EnterUpgradeableReadLock();
            try
            {
                LantavoHelperIdActive listEntry = this.GetByUniqueName(uniqueName);
                if (listEntry == null)
                {
                    // The new ID is idOffset + count + 1; for example offset 100 with 5 entries
                    // gives 106. If an entry already holds that ID or higher, the highest ID + 1 is used.
                    Int32 maxId = this._list.Count == 0 ? 0 : this._list.Max(x => x.Id);
                    // The new ID is above every stored ID, so UpdateOrAddEntryInList finds no
                    // match by ID and adds an entry. The caller gets this instance, while the list
                    // stores a separate one built from it. If the list is already at capacity, the
                    // add throws OverflowException.
                    listEntry = new LantavoHelperIdActive(Math.Max(this._idOffset + this.ListCount, maxId) + 1, true, 0, uniqueName);
                    this.UpdateOrAddEntryInList(new LantavoHelperIdActive(listEntry));
                }

                return listEntry;
            }
            finally
            {
                this._readerWriterLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Matches by ID when it is non-zero, otherwise by unique name. Returns true when an entry
        /// was added or changed, and false when the match already equals the source.
        /// </summary>
        public Boolean UpdateOrAddEntryInList(LantavoHelperIdActive listEntrySource)
        {
            if (listEntrySource == null)
            {
                throw new ArgumentNullException("listEntrySource");
            }

            Boolean list_changed = false;
            this._readerWriterLock.EnterUpgradeableReadLock();
            try
            {
                IEnumerable<LantavoHelperIdActive> matchingListEntries;

                if (listEntrySource.Id != 0)
                {
                    matchingListEntries = from x in this._list where listEntrySource.Id == x.Id select x;
                }
                else if (!String.IsNullOrWhiteSpace(listEntrySource.UniqueName))
                {
                    matchingListEntries = from x in this._list where String.Compare(x.UniqueName, listEntrySource.UniqueName, StringComparison.OrdinalIgnoreCase) == 0 select x;
                }
                else
                {
                    throw new ArgumentException("ID or UniqueName is invalid", "listEntrySource");
                }

                LantavoHelperIdActive matchingListEntry;

                // More than one match, such as duplicate IDs or names equal apart from case,
                // throws instead of picking one.
                if (matchingListEntries.Count() <= 1)
                {
                    matchingListEntry = matchingListEntries.FirstOrDefault();
                }
                else
                {
                    throw new ArgumentException("More then one entry found", "listEntrySource");
                }

                if (matchingListEntry != null)
                {
                    // entry found

                    if (matchingListEntry.IsEqualTo(listEntrySource))
                    {
                        // no update needed
                    }
                    else
                    {
                        // An update changes the entry in place under the write lock, so no save
                        // under the read lock runs at the same time.
                        this._readerWriterLock.EnterWriteLock();
                        try
                        {
                            matchingListEntry.CopyFrom(listEntrySource);
                        }
                        finally
                        {
                            this._readerWriterLock.ExitWriteLock();
                        }
                        list_changed = true;
                    }
                }
                else
                {
                    // entry not found

                    if (this._list.Count >= this._capacity)
                    {
                        throw new OverflowException("The requested list-entry could not be put into the list because the list is full.");
                    }

                    this._readerWriterLock.EnterWriteLock();
                    try
                    {
                        // Stores a new instance built from the source, not the caller's object, so
                        // later changes by the caller do not reach the list.
                        this._list.Add(new LantavoHelperIdActive(listEntrySource));
                    }
                    finally
                    {
                        this._readerWriterLock.ExitWriteLock();
                    }

                    list_changed = true;
                }
            }
            finally
            {
                this._readerWriterLock.ExitUpgradeableReadLock();
            }

            // The flag and the event are set after every lock is released, so ListChanged handlers
            // run without this lock held.
            if (list_changed)
            {
                this._dirty = true;
                this.OnListChanged();
            }

            return list_changed;
        }

        /// <summary>
        /// Takes the write lock from the start because a found match is removed right away. Uses
        /// the same matching rules as UpdateOrAddEntryInList and returns false when nothing
        /// matches.
        /// </summary>
        public Boolean DeleteEntryFromList(LantavoHelperIdActive listEntrySource)
        {
            if (listEntrySource == null)
            {
                throw new ArgumentNullException("listEntrySource");
            }

            Boolean list_changed = false;
            this._readerWriterLock.EnterWriteLock();
            try
            {
                IEnumerable<LantavoHelperIdActive> matchingListEntries;

                if (listEntrySource.Id != 0)
                {
                    matchingListEntries = from x in this._list where listEntrySource.Id == x.Id select x;
                }
                else if (!String.IsNullOrWhiteSpace(listEntrySource.UniqueName))
                {
                    matchingListEntries = from x in this._list where String.Compare(x.UniqueName, listEntrySource.UniqueName, StringComparison.OrdinalIgnoreCase) == 0 select x;
                }
                else
                {
                    throw new ArgumentException("ID or UniqueName is invalid", "listEntrySource");
                }

                LantavoHelperIdActive matchingListEntry;

                if (matchingListEntries.Count() <= 1)
                {
                    matchingListEntry = matchingListEntries.FirstOrDefault();
                }
                else
                {
                    throw new ArgumentException("More then one entry found", "listEntrySource");
                }

                if (matchingListEntry != null)
                {
                    // entry found
                    list_changed = this._list.Remove(matchingListEntry);
                }
            }
            finally
            {
                this._readerWriterLock.ExitWriteLock();
            }

            if (list_changed)
            {
                this._dirty = true;
                this.OnListChanged();
            }

            return list_changed;
        }

        /// <summary>
        /// The read lock keeps writers out while the list is being serialized. When writing is
        /// disabled the flag stays set.
        /// </summary>
        public void WriteIfDirty()
        {
            this._readerWriterLock.EnterReadLock();
            try
            {
                if (this._dirty)
                {
                    this.WriteXmlFile();
                }
            }
            finally
            {
                this._readerWriterLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Raised after each add, update or removal that changed the list.
        /// </summary>
        public event EventHandler<EventArgs> ListChanged;

        private void OnListChanged()
        {
            this.ListChanged.Raise(this, EventArgs.Empty);
        }
    }
}
