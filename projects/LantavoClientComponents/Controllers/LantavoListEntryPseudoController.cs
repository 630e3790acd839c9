/*
 * Keeps three layered observable collections of list entries: all entries, visible entries (those
 * with IsVisible set that the exclusion filter does not reject) and active entries (visible ones
 * with IsActive set). Subclasses supply entries through RetrieveListEntries and handle additions
 * in the abstract AddOrUpdateListEntries. UpdateCollectionsAsync runs a worker through a task
 * execution helper. The worker retrieves entries, refreshes each collection from the one before it
 * on the dispatcher, and then raises an event for each collection reported as changed, plus
 * ListEntriesUpdated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common.Controllers
{
	public abstract class LantavoListEntryPseudoController<T> : LantavoControllerBase, ILantavoListEntryController<T> where T : class, ILantavoListEntry
	{
		/// <summary>
		/// Decides which entries are kept out of the visible collection; a null filter passed to
		/// the constructor becomes one that excludes nothing.
		/// </summary>
		private readonly Func<T, Boolean> _excludeFromVisibleListEntries;

		private readonly LantavoTaskExecutionHelper _executorUpdateCollections;
		private readonly ObservableCollection<T> _allListEntries;
		private readonly ObservableCollection<T> _visibleListEntries;
		private readonly ObservableCollection<T> _activeListEntries;
		public ObservableCollection<T> AllListEntries { get { return _allListEntries; } }
		public ObservableCollection<T> VisibleListEntries { get { return _visibleListEntries; } }
		public ObservableCollection<T> ActiveListEntries { get { return _activeListEntries; } }

		protected LantavoListEntryPseudoController() : this(null) { }
		protected LantavoListEntryPseudoController(Func<T, Boolean> excludeFromVisibleListEntries) : base(true)
		{
			_excludeFromVisibleListEntries = excludeFromVisibleListEntries ?? (x => false);
			_allListEntries = new ObservableCollection<T>();
			_visibleListEntries = new ObservableCollection<T>();
			_activeListEntries = new ObservableCollection<T>();
			// The helper is bound to the private worker, and UpdateCollectionsAsync is the only
			// caller of RunAsync here.
			_executorUpdateCollections = new LantavoTaskExecutionHelper("ListEntryPseudoController-UpdateCollections").SetWorker(UpdateCollectionsViaExecutionHelperAsync);
		}

		/// <summary>
		/// Clears all three collections without raising any of this controller's update events.
		/// </summary>
		public void Reset()
		{
			AllListEntries.Clear();
			VisibleListEntries.Clear();
			ActiveListEntries.Clear();
		}

		/// <summary>
		/// Searches only the active collection and returns null when no entry has the id.
		/// </summary>
		public T FindActiveListEntryById(Int32 id)
		{
			return ActiveListEntries.FirstOrDefault(x => x.Id == id);
		}

		public T FindAllListEntryById(Int32 id)
		{
			return AllListEntries.FirstOrDefault(x => x.Id == id);
		}

		public void AddOrUpdateListEntry(T entry)
		{
			AddOrUpdateListEntries(new[] { entry });
		}

		/// <summary>
		/// INTERFACE METHOD
		/// </summary>
		public void AddOrUpdateListEntries(IEnumerable<ILantavoListEntry> entries)
		{
			// Each element that is not a T, including a null element, is skipped with a warning,
			// so a mixed sequence is only partly applied.
			var entriesList = new List<T>();
			foreach (var e in entries)
			{
				var entry = e as T;
				if (entry != null) { entriesList.Add(entry); }
				else { LantavoTracer.TraceWarning("Unexpected data type"); }
			}
			// Because entriesList is a List<T>, this resolves to the abstract typed overload
			// rather than recursing.
			AddOrUpdateListEntries(entriesList);
		}
		public abstract void AddOrUpdateListEntries(IEnumerable<T> entries);

		protected Task UpdateCollectionsAsync()
		{
			return _executorUpdateCollections.RunAsync();
		}

		private async Task UpdateCollectionsViaExecutionHelperAsync()
		{
			// Retrieval runs before the dispatcher call, and a null result is treated as an empty
			// sequence.
			var retrievedListEntries = RetrieveListEntries() ?? new T[0];
			var tempResult = await LantavoDispatcherHelper.RunNormalPriorityAsync<LantavoListEntryControllerDispatcherHelperResult>(delegate
			{
				var result = new LantavoListEntryControllerDispatcherHelperResult();
				var nonNullEntries = retrievedListEntries.Where(x => x != null).ToList();
				// Entries are matched by IdComparer, and CopyContentFrom is passed as the callback
				// for matched pairs.
				result.AllListEntriesUpdated = _allListEntries.UpdateFrom(nonNullEntries, LantavoListEntry.IdComparer, (entry, other) => entry.CopyContentFrom(other));
				// Visible entries are taken from the freshly updated all-collection and active
				// entries from the visible one, so this order matters. For example, an entry with
				// IsVisible false and IsActive true never reaches the active collection.
				var visibleEntries = _allListEntries.Where(x => x.IsVisible && !_excludeFromVisibleListEntries(x)).ToList();
				result.VisibleListEntriesUpdated = _visibleListEntries.UpdateCollectionFrom(visibleEntries, LantavoListEntry.IdComparer);
				var activeEntries = _visibleListEntries.Where(x => x.IsActive).ToList();
				result.ActiveListEntriesUpdated = _activeListEntries.UpdateCollectionFrom(activeEntries, LantavoListEntry.IdComparer);
				return result;
			});
			// The events are raised after the dispatcher work returns, and ListEntriesUpdated is
			// raised even when no collection changed.
			if (tempResult.AllListEntriesUpdated) { OnAllListEntriesUpdatedSuccessfully(); }
			if (tempResult.VisibleListEntriesUpdated) { OnVisibleListEntriesUpdatedSuccessfully(); }
			if (tempResult.ActiveListEntriesUpdated) { OnActiveListEntriesUpdatedSuccessfully(); }
			OnListEntriesUpdated();
		}

		public event EventHandler<EventArgs> AllListEntriesUpdatedSuccessfully;
		private void OnAllListEntriesUpdatedSuccessfully() { AllListEntriesUpdatedSuccessfully.Raise(this, EventArgs.Empty); }

		public event EventHandler<EventArgs> VisibleListEntriesUpdatedSuccessfully;
		private void OnVisibleListEntriesUpdatedSuccessfully() { VisibleListEntriesUpdatedSuccessfully.Raise(this, EventArgs.Empty); }

		public event EventHandler<EventArgs> ListEntriesUpdated;
		private void OnListEntriesUpdated() { ListEntriesUpdated.Raise(this, EventArgs.Empty); }

		public event EventHandler<EventArgs> ActiveListEntriesUpdatedSuccessfully;
		private void OnActiveListEntriesUpdatedSuccessfully() { ActiveListEntriesUpdatedSuccessfully.Raise(this, EventArgs.Empty); }

		public abstract IEnumerable<T> RetrieveListEntries();
	}
}
