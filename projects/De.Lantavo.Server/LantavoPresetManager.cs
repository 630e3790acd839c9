using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// An adapter providing an <see cref="ILantavoPresetManager{T}"/> interface on top of a
    /// <see cref="ILantavoPresetSubManager{T}"/>.
    /// </summary>
    /// <typeparam name="T">
    /// The <typeparamref name="T"/>.
    /// </typeparam>
    public abstract class LantavoPresetManager<T> : LantavoPresetSubManager<T>, ILantavoListEntryProvider<T>, ILantavoPresetManager<T> where T : ILantavoListEntry
    {
        /// <summary>
        /// Gets a set of bit flags describing what has changed when something is added,
        /// removed or updated in this manager.
        /// </summary>
        protected LantavoChanges Changes { get; }
        /// <summary>
        /// Gets the session manager used for propagating changes to clients.
        /// </summary>
        protected ILantavoSessionManager SessionManager { get; }
        /// <summary>
        /// Gets the setting manager.
        /// </summary>
        protected ILantavoSettingManager SettingManager { get; }
        /// <summary>
        /// Creates an instance of class <see cref="LantavoPresetManager{T}"/>.
        /// </summary>
        /// <param name="changes">
        /// Indicates the kind of Entity manageed by this instance.
        /// </param>
        /// <param name="listFileName">
        /// The name of the list file or <see langword="null"/>.
        /// </param>
        /// <param name="sessionManager">
        /// A <see cref="ILantavoSessionManager"/> instance used to notify all other clients of new or
        /// removed users.
        /// </param>
        protected LantavoPresetManager(LantavoChanges changes, string listDirectory, string listFileName, ILantavoSessionManager sessionManager, bool enforceOneActiveItem, ReaderWriterLockSlim readerWriterLock, bool userFileEnabled) : base(listDirectory, listFileName, enforceOneActiveItem, readerWriterLock, userFileEnabled)
        {
            // The session manager is used after every change to notify all clients, so it is
            // required here rather than checked at each use.
            if (sessionManager == null) {
                throw new ArgumentNullException(nameof(sessionManager));
            }
            Changes = changes;
            SessionManager = sessionManager;
            // This constructor leaves SettingManager null; only the overload that takes a setting
            // manager assigns it.
            SettingManager = null;
        }
        /// <summary>
        /// Creates an instance of class <see cref="LantavoPresetManager{T}"/>
        /// with the content type <see cref="LantavoServerDatabaseContent.Default"/>.
        /// </summary>
        /// <param name="changes">
        /// Indicates the kind of Entity manageed by this instance.
        /// </param>
        /// <param name="listFileName">
        /// The name of the list file or <see langword="null"/>.
        /// </param>
        /// <param name="sessionManager">
        /// A <see cref="ILantavoSessionManager"/> instance used to notify all other clients of new or
        /// removed users.
        /// </param>
        /// <param name="settingManager">
        /// A <see cref="ILantavoSettingManager"/> instance used to to get server settings.
        /// </param>
        protected LantavoPresetManager(LantavoChanges changes, string listFileName, ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager, bool enforceOneActiveItem, ReaderWriterLockSlim readerWriterLock, bool userFileEnabled) : this(changes, settingManager != null ? settingManager.ServerSetting.DatabaseDirectory : null, listFileName, sessionManager, enforceOneActiveItem, readerWriterLock, userFileEnabled)
        {
            // The directory is read from settingManager before this check runs, so a null setting
            // manager reaches the chained constructor with a null directory first and is rejected
            // only here.
            SettingManager = settingManager != null ? settingManager : throw new ArgumentNullException("settingManager");
        }
        #region ILantavoPresetManager<T> methods
        /// <summary>
        /// This method adds a list of <see cref="T"/> instances to this manager.
        /// </summary>
        /// <param name="entries">The list of <see cref="T"/> instances.</param>
        /// <exception cref="ObjectDisposedException">If the object is already disposed.</exception>
        /// <exception cref="InvalidOperationException">If the object is not yet fully initialized.</exception>
        public virtual void AddUpdatePresets(IEnumerable<T> entries)
        {
            if (Disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized) {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            // A null sequence is ignored: nothing is locked, nothing is raised and no clients are
            // notified.
            if (entries != null) {
                var result = false;
                ReaderWriterLock.EnterWriteLock();
                try {
                    // A null result from the inner add is treated as "nothing done" and does not
                    // count as a change.
                    Tuple<bool, T> add;
                    foreach (var entry in entries) {
                        add = AddUpdatePresetInternal(entry);
                        if (add != null) {
                            // The flag only becomes true once some entry changed; later entries
                            // that change nothing cannot reset it.
                            result = result || add.Item1;
                        }
                    }
                    // The activation check runs once after the whole batch, still under the write
                    // lock, and the non-short-circuiting "|" makes it run even when the flag is
                    // already true.
                    result = CheckPresetActivation() | result;
                } finally {
                    // Notifications happen after the lock is released, so change handlers and
                    // client updates never run while the write lock is held.
                    ReaderWriterLock.ExitWriteLock();
                }
                // Listeners and clients are told only once per batch, and only if something
                // actually changed.
                if (result) {
                    OnEntriesChanged();
                    SessionManager.AddChangeInfoToAllClients(Changes);
                }
            }
        }
        /// <summary>
        /// This method adds a single <see cref="T"/> instance to this manager.
        /// </summary>
        /// <param name="preset">The single <see cref="T"/> instance.</param>
        /// <exception cref="ObjectDisposedException">If the object is already disposed.</exception>
        /// <exception cref="InvalidOperationException">If the object is not yet fully initialized.</exception>
        public virtual T AddUpdatePreset(T preset)
        {
            if (Disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized) {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            // Stays null when preset is null, which makes the method return the default value
            // without locking or notifying.
            Tuple<bool, T> add = null;
            if (preset != null) {
                ReaderWriterLock.EnterWriteLock();
                try {
                    // Unlike the batch method, this path does not call CheckPresetActivation.
                    add = AddUpdatePresetInternal(preset);
                } finally {
                    ReaderWriterLock.ExitWriteLock();
                }
            }
            if (add != null) {
                if (add.Item1) {
                    OnEntriesChanged();
                    SessionManager.AddChangeInfoToAllClients(Changes);
                }
                // Returns the entry reported by the inner add, which is returned even when nothing
                // changed.
                return add.Item2;
            }
            return default(T);
        }
        /// <summary>
        /// Gets a list of all LantavoPresets.
        /// </summary>
        public ReadOnlyCollection<T> Presets
        {
            get
            {
                // A disposed or not yet initialized manager yields null here instead of throwing,
                // unlike the Find methods.
                if (Disposed || !Initialized) {
                    return null;
                }
                try {
                    return ListOfEntries;
                } catch (InvalidOperationException ioe) {
                    // cannot happen but wrap it up anyway...
                    throw new LantavoOperationFailedException("Operation failed!", ioe);
                }
            }
        }
        /// <summary>
        /// Gets a list of visible and active preset.
        /// </summary>
        public ObservableCollection<T> ActiveListEntries
        {
            get {
                if (Disposed || !Initialized) {
                    return null;
                }

                ReaderWriterLock.EnterReadLock();
                try {
                    // A new collection is built under the read lock, so callers get a snapshot
                    // that later adds or updates do not alter.
                    return new ObservableCollection<T>(SystemUserList.InnerList.Where(x => x.IsVisible && x.IsActive));
                } finally {
                    ReaderWriterLock.ExitReadLock();
                }
            }
        }
        /// <summary>
        /// Find active list entry by id.
        /// </summary>
        /// <param name="id">The id of the list entry to find.</param>
        /// <returns>The list entryor null if not found.</returns>
        public T FindActiveListEntryById(int id)
        {
            if (Disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized) {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            ReaderWriterLock.EnterReadLock();
            try {
                // An entry that exists but is hidden or inactive is reported as not found, the
                // same as a missing id.
                return SystemUserList.InnerList.Where(x => x.IsVisible && x.IsActive).FirstOrDefault(x => x.Id == id);
            } finally {
                ReaderWriterLock.ExitReadLock();
            }
        }
        /// <summary>
        /// Find all list entry by id.
        /// </summary>
        /// <param name="id">The id of the list entry to find.</param>
        /// <returns>The list entry or null if not found.</returns>
        public T FindAllListEntryById(int id)
        {
            if (Disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized) {
                throw new InvalidOperationException(DorraRoResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            ReaderWriterLock.EnterReadLock();
            try {
                // Searches every entry, visible or not; if ids repeat, the first match in list
                // order is returned.
                return SystemUserList.InnerList.FirstOrDefault(x => x.Id == id);
            } finally {
                ReaderWriterLock.ExitReadLock();
            }
        }
        /// <summary>
        /// Continue adding or updating the given preset after this inner preset was checked/inserted/updated.
        /// </summary>
        protected virtual bool CheckPresetActivation()
        {
            // Reports no change by default; derived managers override it to adjust activation and
            // return true when they changed something.
            return false;
        }
        #endregion
    }
}
