/*
 * Keeps an in-memory list of entries that mirrors one XML file. A caller-supplied
 * ReaderWriterLockSlim guards the list and is shared with every entry. The constructor loads the
 * file once, orders the entries by Id and hands each entry the lock. After that, reads take the
 * read lock and return copies or single entries. AddListEntry and UpdateListEntry take the write
 * lock, change the list, rewrite the whole file and raise ListChanged only after the lock is
 * released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public partial class LantavoListXml<T> : ILantavoList<T> 
        where T : ILantavoListEntry
    {
        private readonly string _targetXmlPath;
        private readonly bool _enableWrite;
        private readonly bool _enableRead;
        private bool _locked;
        protected ReaderWriterLockSlim ReaderWriterLock
        {
            get { return _readerWriterLock; }
        }
        // List
        private readonly List<T> _list;

        // sync
        private readonly ReaderWriterLockSlim _readerWriterLock;

        /// <summary>
        /// Smallest id that AddListEntry generates. Together with _maximumCountEntries it limits
        /// generated ids to the range baseId to baseId + maximumCountEntries - 1.
        /// </summary>
        private readonly int _baseId;

        private readonly int _maximumCountEntries;

        private readonly bool _ignoreIsActive;

        // header
        private readonly LantavoHeader _xmlHeader;

        [LantavoTraceEntryExit]
        public LantavoListXml(string listDirectory, string listFileName, int version,
            bool enableRead, bool enableWrite,
            int baseId, int maximumCountEntries,
            bool ignoreIsActive,
            ReaderWriterLockSlim readerWriterLock)
        {
            if (readerWriterLock == null)
                throw new ArgumentNullException("readerWriterLock");

            _targetXmlPath = LantavoHelperListXml<T>.GetXmlFilePath(listDirectory, listFileName);
            if (baseId <= 0)
                throw new ArgumentOutOfRangeException("baseId");
            if (maximumCountEntries <= 0)
                throw new ArgumentOutOfRangeException("maximumCountEntries");

            // These fields must be set before ReadXmlFile runs below, because that method reads
            // _enableRead and _targetXmlPath.
            _enableRead = enableRead;
            _enableWrite = enableWrite;
            _baseId = baseId;
            _maximumCountEntries = maximumCountEntries;
            _ignoreIsActive = ignoreIsActive;
            _readerWriterLock = readerWriterLock;
            
            // read file and retrieve header and list
            var xmlData = ReadXmlFile();

            // retrieve header from file or create new if file doesn't exists or exception was thrown
            _xmlHeader = xmlData != null && xmlData.XmlHeader != null ? xmlData.XmlHeader : LantavoHelperListXml<T>.GetXmlHeader(listFileName, version);
            
            // Entries are ordered by Id here, and AddListEntry re-sorts after each add, so List
            // returns them in ascending Id order.
            _list =
                xmlData != null
                    ? xmlData.List.OrderBy(l => l.Id).ToList()
                    : null;

            if (_list == null)
            {
                _list = new List<T>();
            }

            // Loaded entries get the same lock as the list, as do entries that are added or
            // updated later.
            foreach (var entry in _list)
            {
                entry.ReaderWriterLock = _readerWriterLock;
            }
        }

        /// <summary>
        /// Returns null when reading is disabled. The constructor treats that like a missing file
        /// and builds a new header from GetXmlHeader with an empty list.
        /// </summary>
        private LantavoHelperListXml<T> ReadXmlFile()
        {
            if (_enableRead)
            {
                return LantavoHelperListXml<T>.ReadXmlFile(_targetXmlPath);
            }

            return null;
        }

        /// <summary>
        /// Rewrites the header and the whole list, or returns false without touching the disk when
        /// writing is disabled. Callers ignore the result, so an add or update still reports true
        /// in that case.
        /// </summary>
        private bool WriteXmlFile()
        {
            if (_enableWrite)
            {
                return LantavoHelperListXml<T>.WriteXmlFile(_targetXmlPath, _xmlHeader, _list);
            }

            return false;
        }

        /// <summary>
        /// Only stores a flag under the lock; nothing in this class reads it before adding or
        /// updating.
        /// </summary>
        public bool Locked
        {
            get
            {
                _readerWriterLock.EnterReadLock();
                try
                {
                    return _locked;
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
            }
            set
            {
                _readerWriterLock.EnterWriteLock();
                try
                {
                    _locked = value;
                }
                finally
                {
                    _readerWriterLock.ExitWriteLock();
                }
            }
        }

        public bool ListIsEmpty
        {
            get
            {
                _readerWriterLock.EnterReadLock();
                try
                {
                    return !_list.Any();
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
            }
        }

        public IList<T> List
        {
            get
            {
                _readerWriterLock.EnterReadLock();
                try
                {
                    // Returns a new list so callers can enumerate it without holding the lock, but
                    // the entries are the same objects the list holds.
                    return new List<T>(_list);
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
            }
        }

        public T GetListElement(int id)
        {
            _readerWriterLock.EnterReadLock();
            try
            {
                // Single throws InvalidOperationException when no entry, or more than one entry,
                // has this id.
                return _list.Single(e => e.Id == id);
            }
            finally
            {
                _readerWriterLock.ExitReadLock();
            }
        }

        public T GetListElementOrDefault(int index)
        {
            _readerWriterLock.EnterReadLock();
            try
            {
                // Matches on BaseIndex, not Id. Returns default(T) when nothing matches and throws
                // if several entries share the index.
                return _list.SingleOrDefault(e => e.BaseIndex == index);
            }
            finally
            {
                _readerWriterLock.ExitReadLock();
            }
        }

        public event EventHandler<EventArgs> ListChanged;

        protected void OnListChanged(EventArgs e)
        {
            ListChanged.Raise(this, e);
        }

        protected void OnListChanged()
        {
            OnListChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Adds an entry and writes the file; an entry without id (0) gets the next free id of the list's range.
        /// False when an entry with its id is already in the list or the range is full.
        /// </summary>
        public virtual bool AddListEntry(T listEntry)
        {
            if (listEntry == null)
                throw new ArgumentNullException("listEntry");

            _readerWriterLock.EnterWriteLock();
            try
            {
                if (listEntry.Id == 0)
                {
                    // Example with baseId 100 and maximumCountEntries 10: an empty list gives 100,
                    // and ids 100, 101 and 104 give 105. Taking the maximum with _baseId keeps
                    // lower ids from producing a generated id below the base.
                    var nextId = _list.Count > 0 ? Math.Max(_list.Max(e => e.Id) + 1, _baseId) : _baseId;
                    // Only the highest id counts, so gaps in the range are not reused. If the
                    // highest id is 109, the next id 110 gives 110 - 100 = 10 >= 10, and the add
                    // is refused.
                    if (nextId - _baseId >= _maximumCountEntries)
                    {
                        LantavoTracer.TraceWarning("The list {0} is full.", _targetXmlPath);
                        return false;
                    }
                    listEntry.Id = nextId;
                }
                else if (_list.Any(e => e.Id == listEntry.Id))
                {
                    return false;
                }

                listEntry.ReaderWriterLock = _readerWriterLock;
                _list.Add(listEntry);
                // Re-sorting keeps the ascending Id order even when an explicit id falls between
                // existing ones.
                _list.Sort((x, y) => x.Id.CompareTo(y.Id));
                WriteXmlFile();
            }
            finally
            {
                _readerWriterLock.ExitWriteLock();
            }

            // Raised only on success and after the write lock is released, so handlers can call
            // the list's locked members without this call still holding the lock.
            OnListChanged();
            return true;
        }

        /// <summary>
        /// Replaces the entry with the same id and writes the file; false when the list has no entry with its id.
        /// </summary>
        public virtual bool UpdateListEntry(T listEntry)
        {
            if (listEntry == null)
                throw new ArgumentNullException("listEntry");

            _readerWriterLock.EnterWriteLock();
            try
            {
                // Replaces the entry in place with the same id, so the list stays sorted without a
                // new sort.
                var index = _list.FindIndex(e => e.Id == listEntry.Id);
                if (index < 0)
                {
                    return false;
                }

                listEntry.ReaderWriterLock = _readerWriterLock;
                _list[index] = listEntry;
                WriteXmlFile();
            }
            finally
            {
                _readerWriterLock.ExitWriteLock();
            }

            OnListChanged();
            return true;
        }

        /// <summary>
        /// Hook for derived lists; the base version does nothing.
        /// </summary>
        public virtual void CheckList()
        {
            // To be overridden
        }
    }
}
