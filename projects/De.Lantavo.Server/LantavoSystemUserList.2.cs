using System;
using System.Linq;

using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public partial class LantavoSystemUserList<T>
    {
        #region AddListEntry

        /// <summary>
        /// Adds an entry to the system list (system entries) or the user list (all others).
        /// </summary>
        public bool AddListEntry(T listEntry)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (listEntry == null) throw new ArgumentNullException(nameof(listEntry));

            bool result = GetList(listEntry).AddListEntry(listEntry);
            result = DoEnforceOneActiveItem() || result;
            return result;
        }

        #endregion // AddListEntry

        #region AddUpdateListEntry

        /// <summary>
        /// Updates the entry when its list holds one with its id, else adds it.
        /// </summary>
        public bool AddUpdateListEntry(T listEntry)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (listEntry == null) throw new ArgumentNullException(nameof(listEntry));

            if (listEntry.Id != 0 && GetList(listEntry).List.Any(x => x.Id == listEntry.Id))
            {
                return UpdateListEntry(listEntry);
            }

            return AddListEntry(listEntry);
        }

        #endregion // AddUpdateListEntry

        #region DoUpdateListEntry

        private bool DoUpdateListEntry(T listEntry)
        {
            return GetList(listEntry).UpdateListEntry(listEntry);
        }

        private LantavoActiveListXml<T> GetList(T listEntry)
        {
            // An id decides by its range (system ids lie below the user range); a new entry (id 0) by its classification.
            bool isSystem = listEntry.Id != 0 ? listEntry.Id < USER_BASE_ID : listEntry.Classification == LantavoClassificationType.System;
            return isSystem ? _systemList : _userList;
        }

        #endregion // DoUpdateListEntry
    }
}
