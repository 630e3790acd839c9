/*
 * Keeps three nested observable lists of server list entries for one entry type and sends new or
 * changed entries back through a transmit delegate. The updateChange value is paired with a task
 * helper whose worker is UpdateCollectionsViaExecutionHelperAsync. That worker fetches entries
 * through the retrieval delegate. Then, on the main window thread, it refreshes all entries,
 * derives visible entries from them and active entries from the visible ones. Afterwards it may
 * write XML files for some entry types and raises events for the lists that changed. Subclasses
 * supply the delegates and must call FinalizeConstructor once their constructor has run.
 */
namespace De.Lantavo.Client.Common.Controllers {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;
	using De.DorraRo;
	using De.DorraRo.Model;

	public abstract class LantavoListEntryController<T> : LantavoController, ILantavoListEntryController<T> where T : class, ILantavoListEntry {
		/// <summary>
		/// Keeps an entry out of VisibleListEntries even when IsVisible is true. It is never null
		/// after construction, because a null argument is replaced by a predicate that excludes
		/// nothing.
		/// </summary>
		private readonly Func<T, bool> _excludeFromVisibleListEntries;
		/// <summary>
		/// May be null. Then no retrieval is attempted and the lists are refreshed from an empty
		/// list; the same is true for the transmit delegate, which then sends nothing.
		/// </summary>
		private readonly Func<ILantavoCommunicationContext, IEnumerable<T>> _retrieveListEntries;
		private readonly Action<ILantavoCommunicationContext, IEnumerable<T>> _transmitListEntries;
		private readonly LantavoChanges _updateChange;
		/// <summary>
		/// Runs the collection refresh. It is created in the constructor with
		/// UpdateCollectionsViaExecutionHelperAsync as its worker and reaches the base class only
		/// through FinalizeConstructor.
		/// </summary>
		private readonly LantavoTaskExecutionHelper _executorUpdateCollections;

		private readonly System.Collections.ObjectModel.ObservableCollection<T> _allListEntries = new System.Collections.ObjectModel.ObservableCollection<T>();
		public System.Collections.ObjectModel.ObservableCollection<T> AllListEntries {
			get {
				return _allListEntries;
			}
		}

		private readonly System.Collections.ObjectModel.ObservableCollection<T> _visibleListEntries = new System.Collections.ObjectModel.ObservableCollection<T>();
		public System.Collections.ObjectModel.ObservableCollection<T> VisibleListEntries {
			get {
				return _visibleListEntries;
			}
		}

		private readonly System.Collections.ObjectModel.ObservableCollection<T> _activeListEntries = new System.Collections.ObjectModel.ObservableCollection<T>();
		public System.Collections.ObjectModel.ObservableCollection<T> ActiveListEntries {
			get {
				return _activeListEntries;
			}
		}

		/// <summary>
		/// Overload without an exclusion predicate, so visible entries are filtered by IsVisible
		/// alone.
		/// </summary>
		protected LantavoListEntryController(ILantavoCommunicationContext communicationContext
			, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController
			, Func<ILantavoCommunicationContext, IEnumerable<T>> retrieveListEntries
			, Action<ILantavoCommunicationContext, IEnumerable<T>> transmitListEntries
			, LantavoChanges updateChange)
			: this(communicationContext, changesManager, connectionController, (Func<T, bool>)null, retrieveListEntries, transmitListEntries, updateChange) {
			// Nothing to do.
		}

		protected LantavoListEntryController(ILantavoCommunicationContext communicationContext
			, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController
			, Func<T, bool> excludeFromVisibleListEntries
			, Func<ILantavoCommunicationContext, IEnumerable<T>> retrieveListEntries
			, Action<ILantavoCommunicationContext, IEnumerable<T>> transmitListEntries
			, LantavoChanges updateChange)
			: base(communicationContext, changesManager, connectionController) {
			_excludeFromVisibleListEntries = excludeFromVisibleListEntries ?? (x => false);
			_retrieveListEntries = retrieveListEntries;
			_transmitListEntries = transmitListEntries;
			_updateChange = updateChange;
			_executorUpdateCollections = new LantavoTaskExecutionHelper("ListEntryController-UpdateCollections").SetWorker(UpdateCollectionsViaExecutionHelperAsync);
		}

		/// <summary>
		/// Puts the pair of updateChange and the refresh helper first, then copies in any pairs a
		/// subclass passes. The subclasses here call it as the last step of their constructor,
		/// after all fields are set.
		/// </summary>
		protected override bool FinalizeConstructor(Func<System.Threading.Tasks.Task> doSomethingAsync = null, ChangeDictionary changeDictionary = null, params LantavoTaskExecutionHelper[] additionalExecutionHelpers) {
			var changeDictionary2 = new ChangeDictionary {{_updateChange, _executorUpdateCollections}};

			if (changeDictionary != null) {
				foreach (var pair in changeDictionary) {
					changeDictionary2.Add(pair.Key, pair.Value);
				}
			}

			return base.FinalizeConstructor(doSomethingAsync, changeDictionary2, additionalExecutionHelpers);
		}

		/// <summary>
		/// Returns the first matching entry, or null when no id matches; FindAllListEntryById does
		/// the same over all entries.
		/// </summary>
		public T FindActiveListEntryById(int id) {
			return ActiveListEntries.FirstOrDefault(x => x.Id == id);
		}

		public T FindAllListEntryById(int id) {
			return AllListEntries.FirstOrDefault(x => x.Id == id);
		}

		public void AddOrUpdateListEntry(T entry) {
			AddOrUpdateListEntries(new [] { entry });
		}

		/// <summary>
		/// Drops null items and sends the rest through the transmit delegate. Nothing is sent when
		/// the delegate or the input is null, or when no items remain; the local lists are not
		/// changed here.
		/// </summary>
		public void AddOrUpdateListEntries(IEnumerable<T> entries) {
			if (_transmitListEntries != null && entries != null) {
				var items = entries.Where(x => x != null).ToList();
				if (items.Any()) {
					CheckAndUpdateDisplayName(items);
					_transmitListEntries(CommunicationContext, items);
				}
			}
		}

		/// <summary>
		/// Entries that are not of type T are left out with a warning, and the remaining ones go
		/// through the typed overload.
		/// </summary>
		public void AddOrUpdateListEntries(IEnumerable<ILantavoListEntry> entries) {
			var items = new List<T>();
			foreach (var entry in entries) {
				var item = entry as T;
				if (item != null) {
					items.Add(item);
				} else {
					LantavoTracer.TraceWarning("Unexpected data type");
				}
			}
			AddOrUpdateListEntries(items);
		}

		/// <summary>
		/// Only entries with Id zero or below are renamed, getting a counter suffix on the original
		/// name until it is unique among visible entries with the same UserSid. With visible names
		/// "A4" and "A4 (1)", "A4" is tried as "A4 (1)", then "A4 (2)", which is free and kept.
		/// </summary>
		private void CheckAndUpdateDisplayName(IEnumerable<T> entries) {
			foreach (var item in entries) {
				if (item.Id <= 0) {
					var i = 1;
					var displayName = item.DisplayName;
					while (VisibleListEntries.FirstOrDefault(x => x.DisplayName == displayName && x.UserSid == item.UserSid) != null) {
						displayName = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", item.DisplayName, i++);
					}
					item.DisplayName = displayName;
				}
			}
		}

		private async System.Threading.Tasks.Task UpdateCollectionsViaExecutionHelperAsync() {
			// A null result from retrieval is treated as an empty list, just like the case of not
			// being logged on.
			var isRetrievalPossible = ConnectionController.IsLoggedOn && _retrieveListEntries != null;
			var retrievedListEntries = isRetrievalPossible ? (_retrieveListEntries(CommunicationContext) ?? new List<T>()).ToList() : new List<T>();

			// Perform collection updates on MainWindow thread
			var result = await LantavoDispatcherHelper.RunNormalPriorityAsync(
				() => {
					var dispatcherResult = new LantavoListEntryControllerDispatcherHelperResult();
					#region AllListEntriesUpdatedSuccessfully

					// All entries are merged by id, copying content into existing items, and then
					// sorted. Visible and active lists follow in this order because each one is
					// filtered from the list updated just before it.
					var nonNullEntries = retrievedListEntries.Where(x => x != null).ToList();
					dispatcherResult.AllListEntriesUpdated = _allListEntries.UpdateFrom(nonNullEntries, LantavoListEntry.IdComparer , (entry, other) => entry.CopyContentFrom(other));
					_allListEntries.ReorderCollection(LantavoListEntry.SortComparer);
					#endregion

					#region VisibleListEntriesUpdated

					var visibleEntries = _allListEntries.Where(x => x.IsVisible && !_excludeFromVisibleListEntries(x)).ToList();
					dispatcherResult.VisibleListEntriesUpdated = _visibleListEntries.UpdateCollectionFrom(visibleEntries, LantavoListEntry.IdComparer);
					_visibleListEntries.ReorderCollection(LantavoListEntry.SortComparer);
					#endregion

					#region ActiveListEntriesUpdated

					var activeEntries = _visibleListEntries.Where(x => x.IsActive).ToList();
					dispatcherResult.ActiveListEntriesUpdated = _activeListEntries.UpdateCollectionFrom(activeEntries, LantavoListEntry.IdComparer);
					_activeListEntries.ReorderCollection(LantavoListEntry.SortComparer);
					#endregion

					return dispatcherResult;
				});

			// XML files are written only after a real retrieval. ListEntriesUpdated is raised
			// every time, and the other events only when their list reported a change.
			if (isRetrievalPossible) {
				WriteListEntriesIfRequired(retrievedListEntries);
			}
			if (result.AllListEntriesUpdated) {
				OnAllListEntriesUpdatedSuccessfully();
			}
			if (result.VisibleListEntriesUpdated) {
				OnVisibleListEntriesUpdatedSuccessfully();
			}
			if (result.ActiveListEntriesUpdated) {
				OnActiveListEntriesUpdatedSuccessfully();
			}
			OnListEntriesUpdated();
		}

		private void WriteListEntriesIfRequired(IEnumerable<T> entries) {
			// Runs only for a client type with the Diginav flag and a server that is not offline.
			// The type name picks the model written, with the helper types mapped to
			// LantavoPageSize and LantavoPageSizeGroup.
			if (ConnectionController.ClientType.HasFlag(LantavoClientTypes.Diginav) && !CommunicationContext.ServerType.IsOffline()) {
				switch (typeof(T).Name) {
				case "LantavoScanQualityPreset":
					WriteXmlFiles<LantavoScanQualityPreset>(entries);
					break;
				case "LantavoFontEntry":
					WriteXmlFiles<LantavoFontEntry>(entries);
					break;
				case "LantavoImageEntry":
					WriteXmlFiles<LantavoImageEntry>(entries);
					break;
				case "LantavoStampPreset":
					WriteXmlFiles<LantavoStampPreset>(entries);
					break;
				case "LantavoPageSizeHelper":
					WriteXmlFiles<LantavoPageSize>(entries);
					break;
				case "LantavoPageSizeGroupHelper":
					WriteXmlFiles<LantavoPageSizeGroup>(entries);
					break;
				case "LantavoPageSizeMainGroup":
					WriteXmlFiles<LantavoPageSizeMainGroup>(entries);
					break;
				case "LantavoFileFormatOutputPreset":
					WriteXmlFiles<LantavoFileFormatOutputPreset>(entries);
					break;
				default:
					LantavoTracer.TraceDebug("{0}: writing XML files not required.", typeof(T).Name);
					break;
				}
			}
		}

		/// <summary>
		/// Copies each entry into a new TItem through CopyContentFrom and orders the copies by id
		/// before writing. A result without a value is only traced, and the trace names TItem as
		/// well when it differs from T.
		/// </summary>
		private void WriteXmlFiles<TItem>(IEnumerable<T> entries) where TItem : class, ILantavoListEntry, new() {
			var items = (entries == null) ? null : entries.Select(entry => {
				TItem item = null;
				if (entry != null) {
					item = new TItem();
					item.CopyContentFrom(entry);
				}
				return item;
			}).OrderBy(x => x.Id).ToList();
			var result = CommunicationContext.WriteXmlFiles(items);
			if (!result.HasValue) {
				LantavoTracer.TraceDebug("{0}: writing XML files not possible.{1}", typeof(T).Name, (typeof(T) == typeof(TItem)) ? string.Empty : LantavoTracer.Format(" ({0})", typeof(TItem).Name));
			}
		}

		public event EventHandler<EventArgs> AllListEntriesUpdatedSuccessfully;
		private void OnAllListEntriesUpdatedSuccessfully() {
			AllListEntriesUpdatedSuccessfully.Raise(this);
		}

		public event EventHandler<EventArgs> VisibleListEntriesUpdatedSuccessfully;
		private void OnVisibleListEntriesUpdatedSuccessfully() {
			VisibleListEntriesUpdatedSuccessfully.Raise(this);
		}

		public event EventHandler<EventArgs> ActiveListEntriesUpdatedSuccessfully;
		private void OnActiveListEntriesUpdatedSuccessfully() {
			ActiveListEntriesUpdatedSuccessfully.Raise(this);
		}
		
		public event EventHandler<EventArgs> ListEntriesUpdated;
		private void OnListEntriesUpdated() {
			ListEntriesUpdated.Raise(this);
		}
	}
}
