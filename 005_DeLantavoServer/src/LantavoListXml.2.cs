using System;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public partial class LantavoListXml<T>
    {
        /// <summary>
        /// Adds an entry and writes the file. An entry without id (0) gets the next free id of the
        /// list's range. False when the list already holds the id or the range is full.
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
                    var nextId = _list.Count > 0 ? Math.Max(_list.Max(e => e.Id) + 1, _baseId) : _baseId;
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
                _list.Sort((x, y) => x.Id.CompareTo(y.Id));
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
        /// Replaces the entry with the same id and writes the file; false when the list has no
        /// entry with this id.
        /// </summary>
        public virtual bool UpdateListEntry(T listEntry)
        {
            if (listEntry == null)
                throw new ArgumentNullException("listEntry");

            _readerWriterLock.EnterWriteLock();
            try
            {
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
        /// Removes the entry with the id of the given one from the stored list and writes the file.
        /// </summary>
        protected bool RemoveFromList(T listEntry)
        {
            _readerWriterLock.EnterWriteLock();
            try
            {
                if (_list.RemoveAll(e => e.Id == listEntry.Id) == 0)
                {
                    return false;
                }

                WriteXmlFile();
                return true;
            }
            finally
            {
                _readerWriterLock.ExitWriteLock();
            }
        }
    }
}
