/*
 * Keeps three linked lists (page sizes, page-size groups and main groups) in three sub managers
 * that all share one recursive ReaderWriterLockSlim made in the constructor, and joins them by id
 * into helper objects for callers. Initialize must run once before any list getter or add/update
 * call: it initializes the sub managers, creates the two inner providers and registers the manager
 * on the shared provider registry. An add/update call holds an upgradeable read lock and walks
 * each entry from its main group up through its group to its page size. It enters the write lock
 * around each single add or update and ORs together change flags. OnChanged then turns those flags
 * into events and notices to all client sessions. The inner providers read through the manager's
 * helper lists under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Server
{
    #region Manager

    /// <summary>
    /// Exposes itself both as the manager and, once initialized, as the page-size provider in the
    /// registry. Every public list or add/update member throws InvalidOperationException until
    /// Initialize has completed.
    /// </summary>
    public sealed class LantavoPageSizeManager : ILantavoPageSizeManager, ILantavoPageSizeProvider, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Guards only Initialize and Dispose, so the two cannot interleave; list reads and writes
        /// use _readerWriterLock instead.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// The sub managers own the stored entries; this class never edits their lists directly and
        /// only calls AddEntry, UpdateEntry and ListOfEntries.
        /// </summary>
        private readonly LantavoPageSizeSubManager _pageSizeSubManager;
        private readonly LantavoPageSizeGroupSubManager _pageSizeGroupSubManager;
        private readonly LantavoPageSizeMainGroupSubManager _pageSizeMainGroupSubManager;
        /// <summary>
        /// Set as the very last step of Initialize and never cleared, not even by Dispose, so
        /// members that check it still pass after disposal.
        /// </summary>
        private bool _initialized;
        private readonly ILantavoSessionManager _sessionManager;

        /// <summary>
        /// One lock instance is shared by the three sub managers, the inner providers and every
        /// helper object the lists hand out, so a write anywhere excludes reads everywhere.
        /// </summary>
        private readonly ReaderWriterLockSlim _readerWriterLock;

        /// <summary>
        /// Gets the lock object.
        /// </summary>
        /// <value>
        /// The lock object.
        /// </value>
        public ReaderWriterLockSlim ReaderWriterLock { get { return _readerWriterLock; } }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        public bool Initialized { get { return _initialized; } }

        /// <summary>
        /// Stays null until Initialize, so the provider properties return null before that.
        /// </summary>
        private LantavoPageSizeGroupProviderInternal _pageSizeGroupProvider;
        private LantavoPageSizeProviderInternal _pageSizeProvider;

        /// <summary>
        /// Registry that Initialize writes this instance into as PageSizeProvider.
        /// </summary>
        private readonly ILantavoProviders _providers;

        private bool _disposed;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the PageSizeManager class.
        /// </summary>
        /// <param name="sessionManager">The session manager singleton.</param>
        /// <param name="settingManager">The server setting singleton.</param>
        /// <param name="providers"></param>
        /// <exception cref="System.ArgumentNullException">providers</exception>
        [Inject]
        [LantavoTraceEntryExit]
        public LantavoPageSizeManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager, ILantavoProviders providers)
        {
            // All three arguments are checked before any field is assigned, so a null argument
            // leaves no partly built manager behind.
            if (sessionManager == null)
                throw new ArgumentNullException("sessionManager");

            if (settingManager == null)
                throw new ArgumentNullException("settingManager");

            if (providers == null)
                throw new ArgumentNullException("providers");

            _sessionManager = sessionManager;
            _providers = providers;

            // SupportsRecursion is required: provider methods hold the read lock and then call
            // helper-list getters that enter it again on the same thread, and add/update code
            // re-enters while holding the upgradeable lock. With the default policy those nested
            // calls would throw LockRecursionException.
            _readerWriterLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

            // Each sub manager gets the same database directory and the same lock object, so all
            // three lists are protected as one unit.
            _pageSizeSubManager = new LantavoPageSizeSubManager(settingManager.ServerSetting.DatabaseDirectory,
                _readerWriterLock);
            _pageSizeGroupSubManager = new LantavoPageSizeGroupSubManager(settingManager.ServerSetting.DatabaseDirectory,
                _readerWriterLock);
            _pageSizeMainGroupSubManager = new LantavoPageSizeMainGroupSubManager(
                settingManager.ServerSetting.DatabaseDirectory, _readerWriterLock);
            
        }

        #endregion

        #region Methods

        #region Internal

        #region Initialization

        [LantavoTraceEntryExit]
        public void Initialize()
        {
            // Holding _syncRoot keeps a concurrent Dispose from tearing down the sub managers
            // halfway through initialization.
            lock (_syncRoot)
            {
                if (_disposed)
                    throw new ObjectDisposedException(GetType().FullName);

                // Initialization is one-shot; a second call throws rather than reloading the
                // lists.
                if (_initialized)
                    throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonAlreadyInitialized,
                        GetType().FullName));

                // The order matters: the sub managers load first so the providers created next
                // have data behind them, and registration comes after that.
                _pageSizeSubManager.Initialize(false);
                _pageSizeGroupSubManager.Initialize();
                _pageSizeMainGroupSubManager.Initialize();


                _pageSizeGroupProvider = new LantavoPageSizeGroupProviderInternal(this, _readerWriterLock);
                _pageSizeProvider = new LantavoPageSizeProviderInternal(this, _readerWriterLock);

                // Publishes this instance to other components through the shared registry; its
                // list members still throw until the flag below is set.
                _providers.PageSizeProvider = this;


                // Set only after every step succeeded; if a sub manager throws, the flag stays
                // false.
                _initialized = true;
            }
        }

        #endregion

        #region Lists

        #region Current Live Lists

        public ReadOnlyCollection<LantavoPageSizeMainGroup> PageSizeMainGroupList
        {
            get
            {
                // Checked without taking any lock; _initialized is only ever switched from false
                // to true.
                if (!_initialized)
                    throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(
                        DorraRoResource.SingletonNotInitialized, GetType().FullName));

                _readerWriterLock.EnterReadLock();
                try
                {
                    // The read lock is released when the getter returns, so it guards only
                    // fetching the collection, not the caller's later enumeration of it.
                    return _pageSizeMainGroupSubManager.ListOfEntries;
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
            }
        }

        #endregion

        #region Helper Lists

        /// <summary>
        /// Builds a new joined snapshot on every call. For each page size it looks up the group by
        /// GroupId and that group's main group by MainGroupId, so a call costs pages times groups
        /// plus groups times main groups comparisons.
        /// </summary>
        public ReadOnlyCollection<LantavoPageSizeHelper> PageSizeHelperList
        {
            get
            {
                if (!_initialized)
                    throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(
                        DorraRoResource.SingletonNotInitialized, GetType().FullName));

                _readerWriterLock.EnterReadLock();
                try
                {
                    // Only fully resolved helpers go in here; orphaned page sizes are traced and
                    // left out rather than returned with null parts.
                    var hereCanBeNoNulls = new List<LantavoPageSizeHelper>();

                    // Example: a page size with GroupId 3, a group with Id 3 and MainGroupId 1,
                    // and a main group with Id 1 give one helper. If no group with Id 3 exists,
                    // the page size is skipped with a trace. With duplicate ids, FirstOrDefault
                    // takes the first match in list order.
                    foreach (LantavoPageSize pageSize in _pageSizeSubManager.ListOfEntries)
                    {
                        //sheck pageSizeGroup
                        LantavoPageSizeGroup pageSizeGroup =
                            _pageSizeGroupSubManager.ListOfEntries.FirstOrDefault(x => pageSize.GroupId == x.Id);
                        // An orphaned page size does not stop the loop; it is only missing from
                        // the result.
                        if (pageSizeGroup == null) //true if no coresponding group entry exist
                        {
                            LantavoTracer.TraceError("LantavoPageSizeHelper incorrect (pageSizeGroup == null).");
                        }
                        else
                        {
                            //sheck pageSizeMainGroup
                            LantavoPageSizeMainGroup pageSizeMainGroup =
                                _pageSizeMainGroupSubManager.ListOfEntries.FirstOrDefault(
                                    x => pageSizeGroup.MainGroupId == x.Id);
                            if (pageSizeMainGroup == null) //true if no coresponding main group entry exist
                            {
                                LantavoTracer.TraceError("LantavoPageSizeHelper incorrect (pageSizeMainGroup == null).");
                            }
                            else
                            {
                                // The helper is only added when its group helper and that helper's
                                // main group came out non-null.
                                var ps = new LantavoPageSizeHelper(pageSize, pageSizeGroup, pageSizeMainGroup);
                                if (ps != null && ps.PageSizeGroupHelper != null &&
                                    ps.PageSizeGroupHelper.PageSizeMainGroup != null)
                                {
                                    //Copy lock object
                                    ps.ReaderWriterLock = _readerWriterLock;
                                    // Hands the shared lock to the helper and to each nested part,
                                    // so all three objects carry the same lock instance as the
                                    // manager.
                                    ps.PageSizeGroupHelper.ReaderWriterLock = _readerWriterLock;
                                    ps.PageSizeGroupHelper.PageSizeMainGroup.ReaderWriterLock = _readerWriterLock;

                                    hereCanBeNoNulls.Add(ps);
                                }
                                else
                                {
                                    LantavoTracer.TraceError("LantavoPageSizeHelper incorrect.");
                                }
                            }
                        }
                    }

                    // Read-only view over the freshly built list; it is not tied to the sub
                    // managers' stored lists.
                    return hereCanBeNoNulls.AsReadOnly();
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
            }
        }

        #endregion

        /// <summary>
        /// Same join as PageSizeHelperList, one level lower: each group is paired with its main
        /// group by MainGroupId.
        /// </summary>
        public ReadOnlyCollection<LantavoPageSizeGroupHelper> PageSizeGroupHelperList
        {
            get
            {
                if (!_initialized)
                    throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(
                        DorraRoResource.SingletonNotInitialized, GetType().FullName));

                _readerWriterLock.EnterReadLock();
                try
                {
                    var hereCanBeNoNulls = new List<LantavoPageSizeGroupHelper>();
                    // Unlike PageSizeHelperList, a group whose main group is missing is dropped
                    // without any trace message.
                    foreach (LantavoPageSizeGroup pageSizeGroup in _pageSizeGroupSubManager.ListOfEntries)
                    {
                        //sheck pageSizeMainGroup
                        LantavoPageSizeMainGroup pageSizeMainGroup =
                            _pageSizeMainGroupSubManager.ListOfEntries.FirstOrDefault(
                                x => pageSizeGroup.MainGroupId == x.Id);
                        if (pageSizeMainGroup != null) //init manager
                        {
                            // Added only when the helper's PageSizeMainGroup came out non-null;
                            // otherwise a trace is written.
                            var psgh = new LantavoPageSizeGroupHelper(pageSizeGroup, pageSizeMainGroup);
                            if (psgh != null && psgh.PageSizeMainGroup != null)
                            {
                                //Copy lock object
                                psgh.ReaderWriterLock = _readerWriterLock;
                                // Copies the shared lock into the group helper and its nested main
                                // group.
                                psgh.PageSizeMainGroup.ReaderWriterLock = _readerWriterLock;

                                hereCanBeNoNulls.Add(psgh);
                            }
                            else
                            {
                                LantavoTracer.TraceError("LantavoPageSizeGroupHelper incorrect.");
                            }
                        }
                    }

                    // Read-only view over a fresh list, rebuilt on every call.
                    return hereCanBeNoNulls.AsReadOnly();
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
            }
        }
        #endregion
        /// <summary>
        /// Raised through OnChanged only after a completed add/update call whose flags included
        /// this list.
        /// </summary>
        public event EventHandler<EventArgs> PageSizesChanged;

        public event EventHandler<EventArgs> PageSizeGroupsChanged;
        /// <summary>
        /// Raised once per add/update call whenever at least one of the three lists changed.
        /// </summary>
        public event EventHandler<EventArgs> PageSizeAnyListChanged;
        public event EventHandler<EventArgs> PageSizeMainGroupsChanged;

        private void OnPageSizesChanged(EventArgs e)
        {
            // After disposal neither local events nor client notices go out.
            if (_disposed)
                return;
            LantavoNewToolsPortable.Raise(PageSizesChanged, this, e);
            // Besides the local event, queues a page-size update notice for every connected client
            // through the session manager.
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.PageSizeHelperUpdate);
        }

        private void OnPageSizeAnyListChanged(EventArgs e)
        {
            if (_disposed)
                return;
            // This event has no client notice of its own; clients learn of changes through the
            // list-specific notices.
            LantavoNewToolsPortable.Raise(PageSizeAnyListChanged, this, e);
        }

        private void OnPageSizeGroupsChanged(EventArgs e)
        {
            if (_disposed)
                return;
            LantavoNewToolsPortable.Raise(PageSizeGroupsChanged, this, e);
            // Queues a group update notice for all clients.
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.PageSizeGroupHelperUpdate);
        }

        private void OnPageSizeMainGroupsChanged(EventArgs e)
        {
            if (_disposed)
                return;
            LantavoNewToolsPortable.Raise(PageSizeMainGroupsChanged, this, e);
            // Queues a main-group update notice for all clients.
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.PageSizeMainGroupUpdate);
        }

        /// <summary>
        /// Bit flags so each level's result can be ORed together. Example: adding a page size whose
        /// group and main group are both new yields 0x0001 | 0x0002 | 0x0004 = 0x0007.
        /// </summary>
        [Flags]
        enum LantavoUpdateFlagField
        {
            PageSizeAnyListUnchanged = 0x0000,
            PageSizesChanged = 0x0001,
            PageSizeGroupsChanged = 0x0002,
            PageSizeMainGroupsChanged = 0x0004
        }

        /// <summary>
        /// Raises events parent-first: main groups, then groups, then page sizes, then the any-list
        /// event once. Example: 0x0006 raises the main-group event, the group event and the
        /// any-list event, but no page-size event.
        /// </summary>
        private void OnChanged(LantavoUpdateFlagField changed, EventArgs e)
        {
            if (changed.HasFlag(LantavoUpdateFlagField.PageSizeMainGroupsChanged))
                OnPageSizeMainGroupsChanged(e);
            if (changed.HasFlag(LantavoUpdateFlagField.PageSizeGroupsChanged))
                OnPageSizeGroupsChanged(e);
            if (changed.HasFlag(LantavoUpdateFlagField.PageSizesChanged))
                OnPageSizesChanged(e);

            // Zero means nothing was added or updated, so no event at all is raised.
            if (changed != LantavoUpdateFlagField.PageSizeAnyListUnchanged)
                OnPageSizeAnyListChanged(e);
        }

        #region AddUpdate

        #region public


        /// <summary>
        /// Adds or updates each helper together with its group and main group. Each entry object is
        /// modified in place, taking the stored id, tag or content that it was matched to.
        /// </summary>
        public void AddUpdatePageSizeHelper(IEnumerable<LantavoPageSizeHelper> entries)
        {
            // The initialized check comes first; after Dispose the flag is still true, so the
            // disposed check below is what rejects calls then.
            if (!_initialized)
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(
                    DorraRoResource.SingletonNotInitialized, GetType().FullName));

            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (entries == null)
                throw new ArgumentNullException("entries");

            // Only one thread can hold upgradeable mode at a time, so concurrent add/update calls
            // run one after another while plain readers continue. The private add and update
            // methods step up to the write lock only for each single change.
            _readerWriterLock.EnterUpgradeableReadLock();
            try
            {
                // Events are raised while the upgradeable lock is still held, so handlers run
                // under it; a handler reading the lists on the same thread is allowed by the
                // recursion policy. If any entry throws, earlier entries stay stored but no event
                // is raised, because OnChanged is never reached.
                OnChanged(AddUpdatePageSizeHelperListInternal(entries), EventArgs.Empty);
            }
            finally
            {
                _readerWriterLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Same flow as AddUpdatePageSizeHelper, starting at the group level; it may also add or
        /// update the main group of each entry.
        /// </summary>
        public void AddUpdatePageSizeGroupHelper(IEnumerable<LantavoPageSizeGroupHelper> entries)
        {
            if (!_initialized)
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(
                    DorraRoResource.SingletonNotInitialized, GetType().FullName));

            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (entries == null)
                throw new ArgumentNullException("entries");

            _readerWriterLock.EnterUpgradeableReadLock();
            try
            {
                OnChanged(AddUpdatePageSizeGroupHelperListInternal(entries), EventArgs.Empty);
            }
            finally
            {
                _readerWriterLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Works on plain main-group entries, which have no parent level to resolve first.
        /// </summary>
        public void AddUpdatePageSizeMainGroup(IEnumerable<LantavoPageSizeMainGroup> entries)
        {
            if (!_initialized)
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(
                    DorraRoResource.SingletonNotInitialized, GetType().FullName));

            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (entries == null)
                throw new ArgumentNullException("entries");

            _readerWriterLock.EnterUpgradeableReadLock();
            try
            {
                OnChanged(AddUpdatePageSizeMainGroupHelperListInternal(entries), EventArgs.Empty);
            }
            finally
            {
                _readerWriterLock.ExitUpgradeableReadLock();
            }
        }
        #endregion

        #region private
        /// <summary>
        /// Returns false without storing anything when an equal entry already exists; in that case
        /// the caller's entry takes that entry's Id and TagType.
        /// </summary>
        private bool AddPageSizeInternal(LantavoPageSizeHelper entry)
        {
            _readerWriterLock.EnterWriteLock();
            try
            {
                // SingleOrDefault throws InvalidOperationException if more than one stored entry
                // matches ValueEquals with these flags.
                LantavoPageSize oldVersion = _pageSizeSubManager.ListOfEntries.SingleOrDefault(
                    item => entry.ValueEquals(item, true, false));

                if (oldVersion != null)
                {
                    entry.TagType = oldVersion.TagType;
                    entry.Id = oldVersion.Id;
                    return false;
                }
                // Tagged before the copy so the stored copy carries ForceNewEntry too.
                entry.TagType = LantavoTagType.ForceNewEntry;

                // A fresh LantavoPageSize is stored instead of the helper object, so the list
                // holds its own type and not the caller's helper.
                var newEntryCopy = new LantavoPageSize();
                newEntryCopy.CopyContentFrom(entry, false);

                bool check = _pageSizeSubManager.AddEntry(newEntryCopy);

                // Copies the stored entry back so the caller's helper picks up what AddEntry set
                // on the copy. The group path relies on this for the id check that follows it.
                entry.CopyContentFrom(newEntryCopy, false);

                return check;
            }
            catch (ArgumentNullException ex)
            {
                // Any null argument reported from inside is rethrown under the parameter name
                // entry, with the original as inner exception.
                throw new ArgumentNullException("entry", ex);
            }
            finally
            {
                _readerWriterLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Same steps as AddPageSizeInternal for groups, storing a fresh LantavoPageSizeGroup copy
        /// of the helper.
        /// </summary>
        private bool AddPageSizeGroupInternal(LantavoPageSizeGroupHelper entry)
		{
            _readerWriterLock.EnterWriteLock();
            try
            {
                LantavoPageSizeGroup oldVersion = _pageSizeGroupSubManager.ListOfEntries.SingleOrDefault(
                    item => entry.ValueEquals(item, true, false));

                if (oldVersion != null)
                {
                    entry.TagType = oldVersion.TagType;
                    entry.Id = oldVersion.Id;
                    return false;
                }
                entry.TagType = LantavoTagType.ForceNewEntry;

                var newEntryCopy = new LantavoPageSizeGroup();
                newEntryCopy.CopyContentFrom(entry, false);

                bool check = _pageSizeGroupSubManager.AddEntry(newEntryCopy);

                // Copy-back that gives the group helper its stored id, which
                // AddUpdatePageSizeGroupHelperInternal's caller then checks against zero.
                entry.CopyContentFrom(newEntryCopy, false);

                return check;
            }
            catch (ArgumentNullException ex)
            {
                throw new ArgumentNullException("entry", ex);
            }
            finally
            {
                _readerWriterLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Same duplicate check as the other add methods, but the passed entry object itself is
        /// stored, not a copy.
        /// </summary>
        private bool AddPageSizeMainGroupInternal(LantavoPageSizeMainGroup entry)
        {
            _readerWriterLock.EnterWriteLock();
            try
            {
                LantavoPageSizeMainGroup oldVersion = _pageSizeMainGroupSubManager.ListOfEntries.SingleOrDefault(
                    item => entry.ValueEquals(item, true, false));

                if (oldVersion != null)
                {
                    entry.TagType = oldVersion.TagType;
                    entry.Id = oldVersion.Id;
                    return false;
                }
                entry.TagType = LantavoTagType.ForceNewEntry;
                // Since no copy is made, the caller's object becomes the stored list entry.
                return _pageSizeMainGroupSubManager.AddEntry(entry);
            }
            catch (ArgumentNullException ex)
            {
                throw new ArgumentNullException("entry", ex);
            }
            finally
            {
                _readerWriterLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Returns the result of UpdateEntry.
        /// </summary>
        private bool UpdatePageSizeInternal(LantavoPageSize entry)
		{
            _readerWriterLock.EnterWriteLock();
            try
            {
                // The list stores its own type (as AddPageSizeInternal does), so its file can be written.
                var entryCopy = new LantavoPageSize();
                entryCopy.CopyContentFrom(entry, false);
                // The update is applied from a fresh copy, so the helper object itself never
                // enters the list.
                return _pageSizeSubManager.UpdateEntry(entryCopy);
            }
            catch (ArgumentNullException ex)
            {
                throw new ArgumentNullException("entry", ex);
            }
            catch (ArgumentException ex)
            {
                // The sub manager's ArgumentException is rethrown with a not-in-list message. This
                // catch must follow the ArgumentNullException one, because ArgumentNullException
                // derives from ArgumentException and C# rejects a more specific catch placed after
                // a general one.
                throw new ArgumentException(@"The specified listEntry is not in the list.", "entry", ex);
            }
            finally
            {
                _readerWriterLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Same as UpdatePageSizeInternal for groups.
        /// </summary>
        private bool UpdatePageSizeGroupInternal(LantavoPageSizeGroup entry)
        {
            _readerWriterLock.EnterWriteLock();
            try
            {
                // Copy into the stored type, as for page sizes.
                var entryCopy = new LantavoPageSizeGroup();
                entryCopy.CopyContentFrom(entry, false);
                return _pageSizeGroupSubManager.UpdateEntry(entryCopy);
            }
            catch (ArgumentNullException ex)
            {
                throw new ArgumentNullException("entry", ex);
            }
            catch (ArgumentException ex)
            {
                throw new ArgumentException(@"The specified listEntry is not in the list.", "entry", ex);
            }
            finally
            {
                _readerWriterLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Main groups are updated with the passed object directly, with no copy.
        /// </summary>
        private bool UpdatePageSizeMainGroupInternal(LantavoPageSizeMainGroup entry)
        {
            _readerWriterLock.EnterWriteLock();
            try
            {
                return _pageSizeMainGroupSubManager.UpdateEntry(entry);
            }
            catch (ArgumentNullException ex)
            {
                throw new ArgumentNullException("entry", ex);
            }
            catch (ArgumentException ex)
            {
                throw new ArgumentException(@"The specified listEntry is not in the list.", "entry", ex);
            }
            finally
            {
                _readerWriterLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Resolves one page-size helper from the top down: main group, then group, then the page
        /// size itself. The helper is rewritten in place with whatever entry it was matched to.
        /// </summary>
        private LantavoUpdateFlagField AddUpdatePageSizeHelperInternal(LantavoPageSizeHelper pageSizeHelperEntry)
        {
            if (pageSizeHelperEntry == null)
            {
                throw new ArgumentNullException("pageSizeHelperEntry");
            }

            // A helper without a group cannot be linked to any group id, so it is rejected before
            // anything is stored.
            LantavoPageSizeGroupHelper pageSizeGroupHelperEntry = pageSizeHelperEntry.PageSizeGroupHelper;

            if (pageSizeGroupHelperEntry == null)
            {
                throw new ArgumentException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        "The requested property {0} is null.", "PageSizeGroupHelper"),
                    "pageSizeHelperEntry");
            }
            var changed = LantavoUpdateFlagField.PageSizeAnyListUnchanged;

            // The group chain is handled first so its Id is known; an Id still at zero or below
            // afterwards means the group could not be stored, and the call throws before the page
            // size is touched.
            changed |= AddUpdatePageSizeGroupHelperInternal(pageSizeGroupHelperEntry);
            //ok "pageSizeHelperEntry.Entry.PageSizeGroupHelper.Id" is valid
            if (pageSizeGroupHelperEntry.Id <= 0)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat("{0} has an invalid id ({1}).",
                                                        "pageSizeGroupHelperEntry", pageSizeGroupHelperEntry.Id));
            }
            // Links the page size to the group id just resolved, overwriting any GroupId the
            // caller supplied.
            pageSizeHelperEntry.GroupId = pageSizeGroupHelperEntry.Id;

            // PageSize - Algo

            //TagType.ForceNewEntry
            if (pageSizeHelperEntry.Id <= 0) //new or grouphelper is new
            {
                // First pass for entries without an id: a hidden entry tagged ForceNewEntry with
                // the same name (compared ignoring case) or equal content lends its Id and
                // TagType. Example: a hidden "A4" with Id 7 and an incoming "a4" with Id 0 give
                // the entry Id 7, so it then goes to the update branch.
                LantavoPageSize tobeChangeListEntryTemp = _pageSizeSubManager.ListOfEntries.FirstOrDefault(item => !item.IsVisible && item.TagType == LantavoTagType.ForceNewEntry && (string.Compare(pageSizeHelperEntry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) == 0 || pageSizeHelperEntry.ContentEquals(item)));
                if (tobeChangeListEntryTemp != null)
                {
                    pageSizeHelperEntry.TagType = tobeChangeListEntryTemp.TagType;
                    pageSizeHelperEntry.Id = tobeChangeListEntryTemp.Id;
                }
            }
            // Still no id: a visible entry with the same name or equal content wins, and the
            // incoming entry is overwritten with its stored content and nothing is written; only
            // when none matches is a new entry added.
            if (pageSizeHelperEntry.Id <= 0) //new or grouphelper is new
            {
                LantavoPageSize tobeChangeListEntry = _pageSizeSubManager.ListOfEntries.FirstOrDefault(item => item.IsVisible && (string.Compare(pageSizeHelperEntry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) == 0 || pageSizeHelperEntry.ContentEquals(item)));
                if (tobeChangeListEntry == null)
                {
                    pageSizeHelperEntry.TagType = LantavoTagType.ForceNewEntry;
                    if (AddPageSizeInternal(pageSizeHelperEntry))
                        changed |= LantavoUpdateFlagField.PageSizesChanged;
                }
                else
                    pageSizeHelperEntry.CopyContentFrom(tobeChangeListEntry, false);
            }
            else
            {
                // The entry has an id: look for a different visible entry (not the same id and
                // tag) with the same name or equal content.
                LantavoPageSize tobeChangeListEntry = _pageSizeSubManager.ListOfEntries.FirstOrDefault(item => item.IsVisible && (!pageSizeHelperEntry.IsSameIdAndTagType(item) && (string.Compare(pageSizeHelperEntry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) == 0 || pageSizeHelperEntry.ContentEquals(item))));
                // No clash, so the stored entry with this id is updated. On a clash, the incoming
                // entry takes the other entry's content and nothing is written, so this update
                // does not create a second visible entry with the same name or content.
                if (tobeChangeListEntry == null) //not used group!
                {
                    if (UpdatePageSizeInternal(pageSizeHelperEntry))
                        changed |= LantavoUpdateFlagField.PageSizesChanged;
                }
                else
                    pageSizeHelperEntry.CopyContentFrom(tobeChangeListEntry, false);
            }
            // Flags from the group chain are included, so one call can report changes on all three
            // levels.
            return changed;
        }

        /// <summary>
        /// Group-level counterpart of AddUpdatePageSizeHelperInternal: resolves the main group
        /// first, then matches, adds or updates the group.
        /// </summary>
        private LantavoUpdateFlagField AddUpdatePageSizeGroupHelperInternal(LantavoPageSizeGroupHelper pageSizeGroupHelperEntry)
        {
            //throws ArgumentNullException
            if (pageSizeGroupHelperEntry == null)
            {
                throw new ArgumentNullException("pageSizeGroupHelperEntry");
            }
            LantavoPageSizeMainGroup pageSizeMainGroupEntry = pageSizeGroupHelperEntry.PageSizeMainGroup;
            if (pageSizeMainGroupEntry == null)
            {
                throw new ArgumentException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        "The requested property {0} is null.", "PageSizeMainGroup"),
                    "pageSizeGroupHelperEntry");
            }
            var changed = LantavoUpdateFlagField.PageSizeAnyListUnchanged;

            // Main group first, so its Id is set before it is copied into MainGroupId below.
            changed |= AddUpdatePageSizeMainGroupHelperInternal(pageSizeMainGroupEntry);
            //ok "pageSizeGroupHelperEntry.Entry.PageSizeMainGroup.Id" is valid
            if (pageSizeMainGroupEntry.Id <= 0)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat("{0} has an invalid id ({1}).",
                        "pageSizeMainGroupEntry", pageSizeMainGroupEntry.Id));
            }
            // Links the group to the resolved main-group id, replacing the caller's value.
            pageSizeGroupHelperEntry.MainGroupId = pageSizeMainGroupEntry.Id;

            // PageSizeGroup - Algo

            //TagType.ForceNewEntry
            if (pageSizeGroupHelperEntry.Id <= 0) //new or grouphelper is new
            {
                // Because && binds tighter than ||, the ForceNewEntry tag is required here only
                // for the name match; a hidden group with equal content matches whatever its tag.
                LantavoPageSizeGroup tobeChangeListEntryTemp = _pageSizeGroupSubManager.ListOfEntries.FirstOrDefault(item => !item.IsVisible && (item.TagType == LantavoTagType.ForceNewEntry && string.Compare(pageSizeGroupHelperEntry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) == 0 || pageSizeGroupHelperEntry.ContentEquals(item)));
                if (tobeChangeListEntryTemp != null)
                {
                    pageSizeGroupHelperEntry.TagType = tobeChangeListEntryTemp.TagType;
                    pageSizeGroupHelperEntry.Id = tobeChangeListEntryTemp.Id;
                }
            }
            // Same visible-entry match or add as on the page-size level.
            if (pageSizeGroupHelperEntry.Id <= 0) //new or grouphelper is new
            {
                LantavoPageSizeGroup tobeChangeListEntry = _pageSizeGroupSubManager.ListOfEntries.FirstOrDefault(item => item.IsVisible && (string.Compare(pageSizeGroupHelperEntry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) == 0 || pageSizeGroupHelperEntry.ContentEquals(item)));
                if (tobeChangeListEntry == null)
                {
                    pageSizeGroupHelperEntry.TagType = LantavoTagType.ForceNewEntry;
                    if (AddPageSizeGroupInternal(pageSizeGroupHelperEntry))
                        changed |= LantavoUpdateFlagField.PageSizeGroupsChanged;
                }
                else
                    pageSizeGroupHelperEntry.CopyContentFrom(tobeChangeListEntry, false);
            }
            else
            {
                // Same clash check as on the page-size level: a different visible group with the
                // same name or content replaces the incoming content instead of an update.
                LantavoPageSizeGroup tobeChangeListEntry = _pageSizeGroupSubManager.ListOfEntries.FirstOrDefault(item => item.IsVisible && (!pageSizeGroupHelperEntry.IsSameIdAndTagType(item) && (string.Compare(pageSizeGroupHelperEntry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) == 0 || pageSizeGroupHelperEntry.ContentEquals(item))));
                if (tobeChangeListEntry == null) //not used group!
                {
                    if (UpdatePageSizeGroupInternal(pageSizeGroupHelperEntry))
                        changed |= LantavoUpdateFlagField.PageSizeGroupsChanged;
                }
                else
                    pageSizeGroupHelperEntry.CopyContentFrom(tobeChangeListEntry, false);
            }
            return changed;
        }
        /// <summary>
        /// Top level of the chain: no parent to resolve, only the match, add or update of the main
        /// group itself.
        /// </summary>
        private LantavoUpdateFlagField AddUpdatePageSizeMainGroupHelperInternal(LantavoPageSizeMainGroup pageSizeMainGroupEntry)
        {
            //throws ArgumentNullException
            if (pageSizeMainGroupEntry == null)
            {
                throw new ArgumentNullException("pageSizeMainGroupEntry");
            }
            var changed = LantavoUpdateFlagField.PageSizeAnyListUnchanged;

            // PageSizeMainGroup - Algo

            //TagType.ForceNewEntry
            if (pageSizeMainGroupEntry.Id <= 0) //new or grouphelper is new
            {
                // As on the group level, the ForceNewEntry tag only narrows the name match; equal
                // content matches any hidden main group.
                LantavoPageSizeMainGroup tobeChangeListEntryTemp = _pageSizeMainGroupSubManager.ListOfEntries.FirstOrDefault(item => !item.IsVisible && (item.TagType == LantavoTagType.ForceNewEntry && string.Compare(pageSizeMainGroupEntry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) == 0 || pageSizeMainGroupEntry.ContentEquals(item)));
                if (tobeChangeListEntryTemp != null)
                {
                    pageSizeMainGroupEntry.TagType = tobeChangeListEntryTemp.TagType;
                    pageSizeMainGroupEntry.Id = tobeChangeListEntryTemp.Id;
                }
            }
            if (pageSizeMainGroupEntry.Id <= 0) //new or grouphelper is new
            {
                // A visible main group with the same name or content is reused by copying its
                // content into the incoming entry; otherwise the entry is added.
                LantavoPageSizeMainGroup tobeChangeListEntry = _pageSizeMainGroupSubManager.ListOfEntries.FirstOrDefault(item => item.IsVisible && (string.Compare(pageSizeMainGroupEntry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) == 0 || pageSizeMainGroupEntry.ContentEquals(item)));
                if (tobeChangeListEntry == null)
                {
                    pageSizeMainGroupEntry.TagType = LantavoTagType.ForceNewEntry;
                    if (AddPageSizeMainGroupInternal(pageSizeMainGroupEntry))
                        changed |= LantavoUpdateFlagField.PageSizeMainGroupsChanged;
                }
                else
                    pageSizeMainGroupEntry.CopyContentFrom(tobeChangeListEntry, false);
            }
            else
            {
                // The update is skipped when another visible main group already has this name or
                // content.
                LantavoPageSizeMainGroup tobeChangeListEntry = _pageSizeMainGroupSubManager.ListOfEntries.FirstOrDefault(item => item.IsVisible && (!pageSizeMainGroupEntry.IsSameIdAndTagType(item) && (string.Compare(pageSizeMainGroupEntry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) == 0 || pageSizeMainGroupEntry.ContentEquals(item))));
                if (tobeChangeListEntry == null) //not used group!
                {
                    if (UpdatePageSizeMainGroupInternal(pageSizeMainGroupEntry))
                        changed |= LantavoUpdateFlagField.PageSizeMainGroupsChanged;
                }
                else
                    pageSizeMainGroupEntry.CopyContentFrom(tobeChangeListEntry, false);
            }
            return changed;
        }

        /// <summary>
        /// An empty sequence returns zero and leads to no events. A null element throws from the
        /// per-entry method, and entries before it stay stored.
        /// </summary>
        private LantavoUpdateFlagField AddUpdatePageSizeHelperListInternal(IEnumerable<LantavoPageSizeHelper> entries)
        {
            var changed = LantavoUpdateFlagField.PageSizeAnyListUnchanged;
            foreach (var entry in entries)
            {
                changed |= AddUpdatePageSizeHelperInternal(entry);
            }
            return changed;
        }

        /// <summary>
        /// Same accumulation for group helpers.
        /// </summary>
        private LantavoUpdateFlagField AddUpdatePageSizeGroupHelperListInternal(IEnumerable<LantavoPageSizeGroupHelper> entries)
        {
            var changed = LantavoUpdateFlagField.PageSizeAnyListUnchanged;
            foreach (var entry in entries)
            {
                changed |= AddUpdatePageSizeGroupHelperInternal(entry);
            }
            return changed;
        }

        /// <summary>
        /// Same accumulation for main groups.
        /// </summary>
        private LantavoUpdateFlagField AddUpdatePageSizeMainGroupHelperListInternal(IEnumerable<LantavoPageSizeMainGroup> entries)
        {
            var changed = LantavoUpdateFlagField.PageSizeAnyListUnchanged;
            foreach (var entry in entries)
            {
                changed |= AddUpdatePageSizeMainGroupHelperInternal(entry);
            }
            return changed;
        }
        #endregion

        #endregion

        #endregion

        #region Dispose

        /// <summary>
        /// Runs under _syncRoot so it cannot interleave with Initialize; a repeated call does
        /// nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            lock (_syncRoot)
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        // Sub managers are disposed before the lock they share.
                        if (_pageSizeSubManager != null)
                            _pageSizeSubManager.Dispose();
                        if (_pageSizeGroupSubManager != null)
                            _pageSizeGroupSubManager.Dispose();
                        if (_pageSizeMainGroupSubManager != null)
                            _pageSizeMainGroupSubManager.Dispose();
                        // After this, any member that enters the lock throws
                        // ObjectDisposedException from ReaderWriterLockSlim, even though the
                        // initialized flag is still true.
                        if (_readerWriterLock != null)
                            _readerWriterLock.Dispose();
                    }


                    // Set whether or not managed disposal ran, so later event helpers and
                    // add/update calls see the disposed state.
                    _disposed = true;
                }
            }
        }

        #region Public

        [LantavoTraceEntryExit]
        public void Dispose()
        {
            // Managed cleanup path.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

		#endregion

        #endregion

        #endregion
        #region Properties
        #region ProviderProperties

        /// <summary>
        /// Returns null before Initialize, since the inner provider is created there.
        /// </summary>
        public ILantavoListEntryProvider<LantavoPageSizeHelper> PageSizeHelperProvider
        {
            get { return _pageSizeProvider; }
        }

        public ILantavoListEntryProvider<LantavoPageSizeGroupHelper> PageSizeGroupHelperProvider
        {
            get { return _pageSizeGroupProvider; }
        }

        public ILantavoListEntryProvider<LantavoPageSizeMainGroup> PageSizeMainGroupProvider
        {
            // The main-group provider is the sub manager itself, with no join to other lists, so
            // it exists from construction on.
            get { return _pageSizeMainGroupSubManager; }
        }
        #endregion

        #endregion

        #region Inner Types

        /// <summary>
        /// Read-only provider view over PageSizeGroupHelperList; each call rebuilds the joined list
        /// through the manager.
        /// </summary>
        private class LantavoPageSizeGroupProviderInternal : ILantavoListEntryProvider<LantavoPageSizeGroupHelper>
        {
            /// <summary>
            /// Used only to reach PageSizeGroupHelperList, which also throws if the manager is not
            /// initialized.
            /// </summary>
            private LantavoPageSizeManager _manager;
            private readonly ReaderWriterLockSlim _readerWriterLock;

            /// <summary>
            /// Gets the active list entries.
            /// </summary>
            /// <value>
            /// The list entries which are active and visible.
            /// </value>
            public ObservableCollection<LantavoPageSizeGroupHelper> ActiveListEntries
            {
                get
                {
                    _readerWriterLock.EnterReadLock();
                    try
                    {
                        // The outer read lock plus the getter's own read lock nest on one thread,
                        // which relies on the recursion policy. The result is a new collection
                        // holding only entries that are both active and visible.
                        return new ObservableCollection<LantavoPageSizeGroupHelper>(_manager.PageSizeGroupHelperList.Where(x => x.IsActive && x.IsVisible));
                    }
                    finally
                    {
                        _readerWriterLock.ExitReadLock();
                    }
                }
            }

            /// <summary>
            /// Returns null when no active, visible entry has this id.
            /// </summary>
            public LantavoPageSizeGroupHelper FindActiveListEntryById(int id)
            {
                _readerWriterLock.EnterReadLock();
                try
                {
                    return _manager.PageSizeGroupHelperList.FirstOrDefault(x => x.Id == id && x.IsVisible && x.IsActive);
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
            }
            /// <summary>
            /// Unlike FindActiveListEntryById, ignores IsActive and IsVisible, so hidden or
            /// inactive entries can be found too.
            /// </summary>
            public LantavoPageSizeGroupHelper FindAllListEntryById(int id)
            {
                _readerWriterLock.EnterReadLock();
                try
                {
                    return _manager.PageSizeGroupHelperList.FirstOrDefault(x => x.Id == id);
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
            }
            /// <summary>
            /// The lock passed in is the manager's own shared lock.
            /// </summary>
            public LantavoPageSizeGroupProviderInternal(LantavoPageSizeManager manager, ReaderWriterLockSlim readerWriterLock)
            {
                if (manager == null)
                    throw new ArgumentNullException("manager");
                if (readerWriterLock == null)
                    throw new ArgumentNullException("readerWriterLock");

                _manager = manager;
                _readerWriterLock = readerWriterLock;
            }
        }
        /// <summary>
        /// Page-size counterpart of the group provider, reading through PageSizeHelperList, so
        /// orphaned page sizes are never returned.
        /// </summary>
        private class LantavoPageSizeProviderInternal : ILantavoListEntryProvider<LantavoPageSizeHelper>
        {
            private readonly LantavoPageSizeManager _manager;
            private readonly ReaderWriterLockSlim _readerWriterLock;

            /// <summary>
            /// Gets the active list entries.
            /// </summary>
            /// <value>
            /// The list entries which are active and visible.
            /// </value>
            public ObservableCollection<LantavoPageSizeHelper> ActiveListEntries
            {
                get
                {
                    _readerWriterLock.EnterReadLock();
                    try
                    {
                        // New collection of active and visible helpers; changing it does not
                        // change the stored lists.
                        return new ObservableCollection<LantavoPageSizeHelper>(_manager.PageSizeHelperList.Where(x => x.IsActive && x.IsVisible));
                    }
                    finally
                    {
                        _readerWriterLock.ExitReadLock();
                    }
                }
            }

            /// <summary>
            /// Returns null if nothing active and visible has this id.
            /// </summary>
            public LantavoPageSizeHelper FindActiveListEntryById(int id)
            {
                _readerWriterLock.EnterReadLock();
                try
                {
                    return _manager.PageSizeHelperList.FirstOrDefault(x => x.Id == id && x.IsVisible && x.IsActive);
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
            }
            /// <summary>
            /// Searches every joined helper whatever its active or visible state.
            /// </summary>
            public LantavoPageSizeHelper FindAllListEntryById(int id)
            {
                _readerWriterLock.EnterReadLock();
                try
                {
                    return _manager.PageSizeHelperList.FirstOrDefault(x => x.Id == id);
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
            }
            /// <summary>
            /// Both arguments are required; the manager supplies itself and its shared lock.
            /// </summary>
            public LantavoPageSizeProviderInternal(LantavoPageSizeManager manager, ReaderWriterLockSlim readerWriterLock)
            {
                if (manager == null)
                    throw new ArgumentNullException("manager");
                if (readerWriterLock == null)
                    throw new ArgumentNullException("readerWriterLock");

                _manager = manager;
                _readerWriterLock = readerWriterLock;
            }
        }
        #endregion
    }
    #endregion
}
