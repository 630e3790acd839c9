/*
 * Exposes two tag lists, media tags and print-mode tags, each held by its own sub-manager built
 * from the same session and setting managers. Initialize sets up both sub-managers under a lock
 * and only then marks this manager as ready. The read properties and the AddUpdate methods require
 * that state and pass straight through to the matching sub-manager. Dispose, under the same lock,
 * disposes both sub-managers and drops them.
 */
namespace De.Lantavo.Server {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using De.DorraRo;
    using De.DorraRo.Model;

    public sealed class LantavoTagManager : ILantavoTagManager {
        #region Fields

        private LantavoTagMediaSubManager _tagMediaSubManager;
        private LantavoTagPrintModeSubManager _tagPrintModeSubManager;

        /// <summary>
        /// Static, so every LantavoTagManager instance shares this one lock for Initialize and Dispose.
        /// </summary>
        private static object _syncRoot = new object();

        private bool _initialized;

        private bool _disposed;
        #endregion Fields

        #region Properties

        public bool Initialized {
            get {
                return _initialized;
            }
        }

        #endregion

        #region Construction and Initialization
        [Ninject.Inject]
        [LantavoTraceEntryExit]
        public LantavoTagManager( ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager ) {
            if (sessionManager == null) {
                throw new ArgumentNullException( "sessionManager" );
            }

            if (settingManager == null) {
                throw new ArgumentNullException( "settingManager" );
            }

            // The sub-managers are created here but not initialized; that waits for Initialize.
            _tagMediaSubManager = new LantavoTagMediaSubManager( sessionManager, settingManager );
            _tagPrintModeSubManager = new LantavoTagPrintModeSubManager( sessionManager, settingManager );
        }

        [LantavoTraceEntryExit]
        public void Initialize() {
            // Disposal is checked before initialization, so a disposed instance reports
            // ObjectDisposedException even if it had been initialized.
            lock (_syncRoot) {
                if (_disposed) {
                    throw new ObjectDisposedException( GetType().FullName );
                }

                if (_initialized) {
                    throw new InvalidOperationException( LantavoNewToolsPortable.ExceptionFormat( DorraRoResource.SingletonAlreadyInitialized, GetType().FullName ) );
                }

                // Media first, then print mode. If either throws, _initialized stays false and the
                // exception reaches the caller.
                _tagMediaSubManager.Initialize();
                _tagPrintModeSubManager.Initialize();

                _initialized = true;
            }
        }

        #endregion Construction and Initialization

        #region Operations

        public ReadOnlyCollection< LantavoTag > MediaTags {
            get {
                if (!_initialized) {
                    throw new InvalidOperationException( LantavoNewToolsPortable.ExceptionFormat( DorraRoResource.SingletonNotInitialized, GetType().FullName ) );
                }

                // Copies the entries into a new list, so the returned read-only collection is a
                // snapshot. Later adds or updates do not change its membership.
                return _tagMediaSubManager.ListOfEntries.ToList().AsReadOnly();
            }
        }

        public ReadOnlyCollection< LantavoPrintModeTag > PrintModeTags {
            get {
                if (!_initialized) {
                    throw new InvalidOperationException( LantavoNewToolsPortable.ExceptionFormat( DorraRoResource.SingletonNotInitialized, GetType().FullName ) );
                }

                // Same snapshot as MediaTags, but for print-mode tags.
                return _tagPrintModeSubManager.ListOfEntries.ToList().AsReadOnly();
            }
        }

        public void AddUpdateMediaTags( IEnumerable< LantavoTag > entriesToChange ) {
            if (!_initialized) {
                throw new InvalidOperationException( LantavoNewToolsPortable.ExceptionFormat( DorraRoResource.SingletonNotInitialized, GetType().FullName ) );
            }

            if (_disposed) {
                throw new ObjectDisposedException( GetType().FullName );
            }

            if (entriesToChange == null) {
                throw new ArgumentNullException( "entriesToChange" );
            }

            // The actual add-or-update work belongs to the sub-manager's AddUpdatePresets; this
            // method only validates the state and the argument.
            _tagMediaSubManager.AddUpdatePresets( entriesToChange );
        }

        public void AddUpdatePrintModeTags( IEnumerable< LantavoPrintModeTag > entriesToChange ) {
            if (!_initialized) {
                throw new InvalidOperationException( LantavoNewToolsPortable.ExceptionFormat( DorraRoResource.SingletonNotInitialized, GetType().FullName ) );
            }

            if (_disposed) {
                throw new ObjectDisposedException( GetType().FullName );
            }

            if (entriesToChange == null) {
                throw new ArgumentNullException( "entriesToChange" );
            }

            // Same delegation as AddUpdateMediaTags, to the print-mode sub-manager.
            _tagPrintModeSubManager.AddUpdatePresets( entriesToChange );
        }

        #endregion Operations

        #region Cleanup

        /// <summary>
        /// Each sub-manager is disposed and its field set to null. _disposed is set even when
        /// disposing is false, so repeated calls find null fields and do nothing more.
        /// </summary>
        private void Dispose( bool disposing ) {
            lock (_syncRoot) {
                if (!_disposed) {
                    if (disposing) {
                        if (_tagMediaSubManager != null) {
                            _tagMediaSubManager.Dispose();
                            _tagMediaSubManager = null;
                        }
                        if (_tagPrintModeSubManager != null) {
                            _tagPrintModeSubManager.Dispose();
                            _tagPrintModeSubManager = null;
                        }
                    }
                }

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
