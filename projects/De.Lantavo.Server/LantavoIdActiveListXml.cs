/*
 * Keeps an in-memory list of id entries, each with an active flag and an order value, mirrored to
 * an XML file. The constructor reads the file once when reading is enabled. After that, lookups
 * use only memory, and each change that really alters the list rewrites the whole file and raises
 * ListChanged. All access goes through the ReaderWriterLockSlim the caller passes in, so instances
 * given the same lock also exclude each other. An id with no entry reads as active with order 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using De.DorraRo;

namespace De.Lantavo.Server
{
	public sealed class LantavoIdActiveListXml
	{
		private readonly string _targetXmlPath;
		/// <summary>
		/// When false, WriteXmlFile returns false without touching the disk, so changes stay in
		/// memory only.
		/// </summary>
		private readonly bool _enableWrite;
		/// <summary>
		/// When false, the constructor starts from an empty list and a default header instead of
		/// reading the file.
		/// </summary>
		private readonly bool _enableRead;
		private readonly List<LantavoHelperIdActive> _list;
		private readonly ReaderWriterLockSlim _readerWriterLock;
		private readonly LantavoHeader _xmlHeader;

		// ----------------------------------------------------------------------
		[LantavoTraceEntryExit]
		public LantavoIdActiveListXml(string listDirectory, string listFileName, bool enableRead, bool enableWrite, ReaderWriterLockSlim readerWriterLock)
		{
			if (readerWriterLock == null)
			{
				throw new ArgumentNullException("readerWriterLock");
			}

			_targetXmlPath = LantavoHelperListXml<LantavoHelperIdActive>.GetXmlFilePath(listDirectory, listFileName);
			_enableRead = enableRead;
			_enableWrite = enableWrite;
			_readerWriterLock = readerWriterLock;

			LantavoHelperListXml<LantavoHelperIdActive> listXml = ReadXmlFile();

			// A header read from the file is kept so later writes reuse it; otherwise a fresh one
			// is built from the file name.
			_xmlHeader = (listXml != null ? listXml.XmlHeader : null) ?? LantavoHelperListXml<LantavoHelperIdActive>.GetXmlHeader(listFileName, 3);

			// Only the loaded entries are sorted by Id; entries added later are appended at the
			// end.
			var foundList = listXml != null ? listXml.List.OrderBy(x => x.Id).ToList() : null;

			_list = foundList ?? new List<LantavoHelperIdActive>();
		}

		// ----------------------------------------------------------------------
		private LantavoHelperListXml<LantavoHelperIdActive> ReadXmlFile()
		{
			return _enableRead ? LantavoHelperListXml<LantavoHelperIdActive>.ReadXmlFile(_targetXmlPath) : null;
		}

		// -------------------------------------------------------------
		private bool WriteXmlFile()
		{
			return _enableWrite
				   &&
				   LantavoHelperListXml<LantavoHelperIdActive>.WriteXmlFile(_targetXmlPath, _xmlHeader, _list);
		}

		// -------------------------------------------------------------
		public int IdActiveListCount
		{
			get
			{
				_readerWriterLock.EnterReadLock();
				try
				{
					return _list.Count;
				}
				finally
				{
					_readerWriterLock.ExitReadLock();
				}
			}
		}

		// -------------------------------------------------------------
		public bool GetIsActive(int id)
		{
			LantavoHelperIdActive listEntry = null;

			// An id with no entry counts as active; for example, GetIsActive(7) on an empty list
			// returns true.
			var targetIsActive = true;
			_readerWriterLock.EnterReadLock();
			try
			{
				listEntry = _list.FirstOrDefault(x => x.Id == id);
				if (listEntry != null)
				{
					targetIsActive = listEntry.IsActive;
				}
			}
			finally
			{
				_readerWriterLock.ExitReadLock();
			}

			return targetIsActive;
		}

		// -------------------------------------------------------------
		public int GetOrder(int id)
		{
			LantavoHelperIdActive listEntry = null;

			// An id with no entry reports order 0.
			var order = 0;
			_readerWriterLock.EnterReadLock();
			try
			{
				listEntry = _list.FirstOrDefault(x => x.Id == id);
				if (listEntry != null)
				{
					order = listEntry.Order;
				}
			}
			finally
			{
				_readerWriterLock.ExitReadLock();
			}

			return order;
		}

		// -------------------------------------------------------------
		public bool CheckIsActive(int id)
		{
			_readerWriterLock.EnterReadLock();
			try
			{
				// True when an entry with this id exists, whatever its IsActive value, so an entry
				// stored as inactive still yields true.
				return _list.FirstOrDefault(x => x.Id == id) != null;
			}
			finally
			{
				_readerWriterLock.ExitReadLock();
			}
		}

		// -------------------------------------------------------------
		public bool SetIsActive(int id, bool active, int order)
		{
			// For a new id, this new object itself is stored; for a known id, only its values are
			// copied onto the existing entry.
			return UpdateOrAddEntryInList(new LantavoHelperIdActive(id, active, order));
		}

		public event EventHandler<EventArgs> ListChanged;

		// ----------------------------------------------------------------------
		private void OnListChanged(EventArgs e)
		{
			ListChanged.Raise(this, e);
		}

		// ----------------------------------------------------------------------
		private void OnListChanged()
		{
			OnListChanged(EventArgs.Empty);
		}


		// -------------------------------------------------------------
		private bool UpdateOrAddEntryInList(LantavoHelperIdActive listEntrySource)
		{
			if (listEntrySource == null)
			{
				throw new ArgumentNullException("listEntrySource");
			}

			var updateOrAddEntrySucceed = false;
			// An upgradeable lock admits only one such caller at a time while readers continue,
			// and can be raised to the write lock taken for the add below.
			_readerWriterLock.EnterUpgradeableReadLock();
			try
			{
				var foundList = _list.Where(x => listEntrySource.Id == x.Id);
				// Duplicates are only traced, not removed; the first match is the one updated, so
				// later duplicates keep their old values.
				if (foundList.Count() > 1)
				{
					LantavoTracer.TraceWarning("More then one entry found (ID={0})", listEntrySource.Id);
				}

				var foundEntry = foundList.FirstOrDefault();

				if (foundEntry != null)
				{
					if (!foundEntry.IsEqualTo(listEntrySource))
					{
						foundEntry.CopyFrom(listEntrySource);
						updateOrAddEntrySucceed = true;
					}
				}
				else
				{
					// Guards the add against a list already at its int size limit, and throws
					// instead of returning false.
					if (_list.Count >= int.MaxValue - 1)
					{
						throw new OverflowException(
							"The requested list-entry could not be put into the list because the list is full.");
					}

					_readerWriterLock.EnterWriteLock();
					try
					{
						_list.Add(listEntrySource);
					}
					finally
					{
						_readerWriterLock.ExitWriteLock();
					}

					updateOrAddEntrySucceed = true;
				}
			}
			finally
			{
				_readerWriterLock.ExitUpgradeableReadLock();
			}

			// The file write runs under a read lock and the event runs after it, both only on a real
			// change, so setting an identical entry returns false and does nothing. The result of
			// the write is ignored.
			if (updateOrAddEntrySucceed)
			{
				_readerWriterLock.EnterReadLock();
				try
				{
					WriteXmlFile();
				}
				finally
				{
					_readerWriterLock.ExitReadLock();
				}

				OnListChanged();
			}

			return updateOrAddEntrySucceed;
		}
	}
}
