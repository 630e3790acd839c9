using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Xml.Serialization;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
	/// <summary>
	/// This class provides the interface to handle (create, read, update, delete) the entries of 
	/// <see cref="T:De.DorraRo.Model.LantavoPageSizeMainGroup" />
	/// </summary>
	/// <seealso cref="T:De.Lantavo.Server.LantavoPresetSubManager`1" />
	/// <seealso cref="T:De.DorraRo.Model.ILantavoListEntryProvider`1" />
	public class LantavoPageSizeMainGroupSubManager : LantavoPresetSubManager<LantavoPageSizeMainGroup>, ILantavoListEntryProvider<LantavoPageSizeMainGroup>
	{
		/// <summary>
		/// System constructor
		/// </summary>
		/// <param name="databaseDirectory">database directory</param>
		/// <param name="readerWriterLock">global database lock object</param>
		[LantavoTraceEntryExit]
		public LantavoPageSizeMainGroupSubManager(string databaseDirectory, ReaderWriterLockSlim readerWriterLock) :
			base(databaseDirectory, "page_size_main_groups.xml", true, readerWriterLock, true)
		{
		}

		#region Overrides of LantavoPresetSubManager<LantavoPageSizeMainGroup>

		/// <exception cref="InvalidOperationException">SystemUserList Is Null</exception>
		protected override void InitSystemList()
		{
			// The system list must exist before seeding, otherwise every AddListEntry call below
			// would fail.
			if (SystemUserList == null)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
			}

			// Ids 1 to 7 are fixed here and tagged as System; code that looks groups up by number
			// relies on these exact values, so they must not be renumbered.
			SystemUserList.AddListEntry(
				new LantavoPageSizeMainGroup
				{
					Id = 1,
					DisplayName = "Unknown",
					LocalizationKey = "PageSizeMainGroup_Unknown_Name",
					IsActive = false,
					TagType = LantavoTagType.System
				});

			SystemUserList.AddListEntry(
				new LantavoPageSizeMainGroup
				{
					Id = 2,
					DisplayName = "User Defined",
					LocalizationKey = "PageSizeMainGroup_UserDefined_Name",
					IsActive = true,
					TagType = LantavoTagType.System
				});

			SystemUserList.AddListEntry(
				new LantavoPageSizeMainGroup
				{
					Id = 3,
					DisplayName = "ISO",
					LocalizationKey = "PageSizeMainGroup_Iso_Name",
					IsActive = true,
					TagType = LantavoTagType.System
				});

			SystemUserList.AddListEntry(
				new LantavoPageSizeMainGroup
				{
					Id = 4,
					DisplayName = "Inch",
					LocalizationKey = "PageSizeMainGroup_Inch_Name",
					IsActive = true,
					TagType = LantavoTagType.System
				});

			SystemUserList.AddListEntry(
				new LantavoPageSizeMainGroup
				{
					Id = 5,
					DisplayName = "CHN",
					LocalizationKey = "PageSizeMainGroup_Chn_Name",
					IsActive = true,
					TagType = LantavoTagType.System
				});

			SystemUserList.AddListEntry(
				new LantavoPageSizeMainGroup
				{
					Id = 6,
					DisplayName = "JIS",
					LocalizationKey = "PageSizeMainGroup_Jis_Name",
					IsActive = true,
					TagType = LantavoTagType.System
				});

			SystemUserList.AddListEntry(
				new LantavoPageSizeMainGroup
				{
					Id = 7,
					DisplayName = "Microsoft Forms",
					LocalizationKey = "PageSizeMainGroup_MicrosoftForms_Name",
					IsActive = true,
					TagType = LantavoTagType.System
				});
		}

		#endregion

		#region Implementation of ILantavoListEntryProvider<LantavoPageSizeMainGroup>

		/// <summary>
		/// Gets all entries any [IsActive] and [IsVisible].
		/// </summary>
		/// <value>
		/// All active entries.
		/// </value>
		public ObservableCollection<LantavoPageSizeMainGroup> ActiveListEntries
		{
			get
			{
				// Unlike the lookup methods, this property returns null instead of throwing when
				// disposed or not initialized, so callers must check for null.
				if (Disposed || !Initialized)
				{
					return null;
				}

				// The read lock is the database-wide lock passed to the constructor, so reads here
				// can run alongside other readers while any writer is blocked.
				ReaderWriterLock.EnterReadLock();
				try
				{
					// The snapshot is copied under the read lock so callers can enumerate it after
					// the lock is released; later edits to the store do not show up in it.
					return new ObservableCollection<LantavoPageSizeMainGroup>(ListOfEntries.Where(x => x.IsActive && x.IsVisible));
				}
				finally
				{
					ReaderWriterLock.ExitReadLock();
				}
			}
		}

		/// <summary>
		/// Finds the [active] and [visible] list entry by example entries identifier [where the primary key is [Id]].
		/// </summary>
		/// <param name="id">The Entry ID.</param>
		/// <returns>
		/// <see cref="T:De.DorraRo.Model.LantavoPageSizeMainGroup" />
		/// </returns>
		/// <exception cref="T:System.ObjectDisposedException">Singleton already Destroyed</exception>
		/// <exception cref="T:System.InvalidOperationException">Singleton not initialized</exception>
		public LantavoPageSizeMainGroup FindActiveListEntryById(
			int id)
		{
			// Disposed is checked before Initialized so a disposed instance reports
			// ObjectDisposedException rather than a misleading not-initialized error.
			if (Disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (!Initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			ReaderWriterLock.EnterReadLock();
			try
			{
				// Returns null both when the id does not exist and when the entry exists but is
				// inactive or hidden.
				return ListOfEntries.FirstOrDefault(x => x.Id == id && x.IsVisible && x.IsActive);
			}
			finally
			{
				ReaderWriterLock.ExitReadLock();
			}
		}

		/// <summary>Finds the list entry by [Any] example entries identifier [where the primary key is [Id]].</summary>
		/// <param name="id">The Entry ID.</param>
		/// <returns>
		/// <see cref="T:De.DorraRo.Model.LantavoPageSizeMainGroup" />
		/// </returns>
		/// <exception cref="T:System.ObjectDisposedException">Singleton already Destroyed</exception>
		/// <exception cref="T:System.InvalidOperationException">Singleton not initialized</exception>
		public LantavoPageSizeMainGroup FindAllListEntryById(
			int id)
		{
			if (Disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (!Initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			ReaderWriterLock.EnterReadLock();
			try
			{
				// This lookup ignores IsActive and IsVisible, so it also finds the inactive
				// "Unknown" group (Id 1), which FindActiveListEntryById never returns.
				return ListOfEntries.FirstOrDefault(x => x.Id == id);
			}
			finally
			{
				ReaderWriterLock.ExitReadLock();
			}
		}

		#endregion
	}
}
