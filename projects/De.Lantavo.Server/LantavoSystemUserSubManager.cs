/*
 * Generic base for managers that keep entries of type T in a LantavoSystemUserList. Adds and
 * updates are serialised through a reader/writer lock, which is either supplied by the caller and
 * shared, or created and owned here. Derived classes fill the system list in InitSystemList and
 * may extend FinalizeInitialization. The list's change handler forwards to the EntriesChanged
 * event. Dispose detaches that handler, disposes the list and disposes the lock only when it is
 * owned here.
 */
namespace De.Lantavo.Server {
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using De.DorraRo;
    using De.DorraRo.Model;

    public abstract partial class LantavoSystemUserSubManager< T > : IDisposable, ILantavoSystemUserSubManager< T > where T : ILantavoListEntry {
        #region Fields

        private LantavoSystemUserList< T > _systemUserList;
        private bool _initialized;
        private readonly ReaderWriterLockSlim _readerWriterLock;
        /// <summary>
        /// True when the constructor created the lock itself. Dispose checks it so that a lock
        /// shared with other managers is not disposed from here.
        /// </summary>
        private readonly bool _readerWriterLockIsLocal;
        private readonly int _version;
        private readonly bool _enforceOneActiveItem;
        private readonly bool _userFileEnabled;
        private bool _disposed;

        #endregion Fields

        #region Properties

        public ReaderWriterLockSlim ReaderWriterLock {
            get {
                return _readerWriterLock;
            }
        }

        public LantavoSystemUserList< T > SystemUserList {
            get {
                return _systemUserList;
            }
        }

        public bool Initialized {
            get {
                return _initialized;
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the manager is uninitialized or disposed, so
        /// callers must check for null.
        /// </summary>
        public ReadOnlyCollection< T > ListOfEntries {
            get {
                if (!_disposed && _initialized) {
                    return _systemUserList.InnerList;
                }

                return null;
            }
        }

        #endregion Properties

        #region Construction and Initializiation

        private readonly string _listFileName = string.Empty;
        private readonly string _listDirectory = string.Empty;

        [LantavoTraceEntryExit]
        protected LantavoSystemUserSubManager( string listDirectory, string listFileName, int version, bool enforceOneActiveItem, ReaderWriterLockSlim readerWriterLock, bool userFileEnabled ) {
            _listDirectory = listDirectory;
            _listFileName = listFileName;

            // A caller-supplied lock lets several sub-managers serialise on one lock. Otherwise a
            // private lock is created with recursion enabled, so the same thread may enter it
            // again while already holding it.
            if (readerWriterLock != null) {
                _readerWriterLock = readerWriterLock;
                _readerWriterLockIsLocal = false;
            } else {
                _readerWriterLock = new ReaderWriterLockSlim( LockRecursionPolicy.SupportsRecursion );
                _readerWriterLockIsLocal = true;
            }

            _version = version;
            _enforceOneActiveItem = enforceOneActiveItem;
            _userFileEnabled = userFileEnabled;
        }

        [LantavoTraceEntryExit]
        public void Initialize() {
            // Delegates to the Initialize(bool) overload, passing true.
            Initialize( true );
        }

        /// <summary>
        /// Derived classes add their built-in entries to SystemUserList here.
        /// </summary>
        protected abstract void InitSystemList();

        /// <summary>
        /// Empty by default; derived classes may override it to add steps.
        /// </summary>
        protected virtual void FinalizeInitialization() {
        }

        #endregion Construction and Initializiation

        #region Event Recievers

        /// <summary>
        /// An exception from an EntriesChanged subscriber is traced and swallowed, so a failing
        /// subscriber does not propagate back into the list operation that raised the change.
        /// </summary>
        private void SystemUserList_SystemUserListChanged( object sender, EventArgs e ) {
            try {
                OnEntriesChanged( e );
            } catch ( Exception tracedException ) {
                LantavoTracer.TraceException( tracedException );
            }
        }

        #endregion Event Recievers

        #region Operations

        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We catch this general exception to write it in the tracer, " +
            "because otherwise it could end up somewhere where it isn't traced properly." )]
        public bool AddEntry( T entry ) {
            // The checks run in this order: not initialized, then disposed, then null entry.
            if (!_initialized) {
                throw new InvalidOperationException( LantavoNewToolsPortable.ExceptionFormat( DorraRoResource.SingletonNotInitialized, GetType().FullName ) );
            }

            if (_disposed) {
                throw new ObjectDisposedException( GetType().FullName );
            }

            if (entry == null) {
                throw new ArgumentNullException( "entry" );
            }

            // Only one thread at a time can hold an upgradeable read lock, while plain readers can
            // still proceed, so concurrent adds are serialised. The result of AddListEntry is
            // passed through unchanged.
            _readerWriterLock.EnterUpgradeableReadLock();
            try {
                return _systemUserList.AddListEntry( entry );
            } finally {
                _readerWriterLock.ExitUpgradeableReadLock();
            }
        }

        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We rely on the end-user client, " +
            "to know if new settings are set correctly or not. So always return true for update and not throw exceptions on this level." )]
        public bool UpdateEntry( T entry ) {
            if (!_initialized) {
                throw new InvalidOperationException( LantavoNewToolsPortable.ExceptionFormat( DorraRoResource.SingletonNotInitialized, GetType().FullName ) );
            }

            if (_disposed) {
                throw new ObjectDisposedException( GetType().FullName );
            }

            if (entry == null) {
                throw new ArgumentNullException( "entry" );
            }

            // Same locking as AddEntry; the boolean from UpdateListEntry is returned as is.
            _readerWriterLock.EnterUpgradeableReadLock();
            try {
                return _systemUserList.UpdateListEntry( entry );
            } finally {
                _readerWriterLock.ExitUpgradeableReadLock();
            }
        }

        #endregion Operations

        #region Events to HOST I/F

        public event EventHandler< EventArgs > EntriesChanged;

        protected void OnEntriesChanged( EventArgs e ) {
            // After disposal the event is no longer raised.
            if (_disposed) {
                return;
            }

            LantavoNewToolsPortable.Raise( EntriesChanged, this, e );
        }

        protected void OnEntriesChanged() {
            OnEntriesChanged( EventArgs.Empty );
        }

        #endregion Events to HOST I/F

        #region Cleanup

        private static readonly object _syncRoot = new object();

        protected bool Disposed {
            get {
                return _disposed;
            }
        }

        protected virtual void Dispose( bool disposing ) {
            if (!_disposed) {
                if (disposing) {
                    if (_systemUserList != null) {
                        // The handler is removed before the list is disposed, so the list no
                        // longer holds a reference back to this manager.
                        _systemUserList.SystemUserListChanged -= new EventHandler< EventArgs >( SystemUserList_SystemUserListChanged );
                        _systemUserList.Dispose();
                        _systemUserList = null;
                    }

                    if (_readerWriterLock != null && _readerWriterLockIsLocal) {
                        _readerWriterLock.Dispose();
                    }
                }

                // Set even when disposing is false; any later Dispose call does nothing.
                _disposed = true;
            }
        }

        [LantavoTraceEntryExit]
        public void Dispose() {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        #endregion Cleanup
    }
}
