using System;

namespace De.Lantavo.Server
{
    public partial class LantavoListXml<T>
    {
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
