/*
 * Coordinates a software update on the server. A client hands in a package file, and the
 * registered update client verifies it. The verification result then goes back to the client that
 * submitted the package, and the user's decision either triggers installation or deletes the file.
 * Package ids map to the submitting client and the file location in one dictionary, guarded by a
 * reader/writer lock. Initialize creates that lock, so it must run before any operation that uses
 * it. Before an install or a shutdown, all clients except the monitor are warned first, and only
 * then is the update client called.
 */
namespace De.Lantavo.Server {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using De.DorraRo;

    internal class LantavoSoftwareUpdateManager : ILantavoSoftwareUpdateManager {
        #region Properties

        public bool Initialized {
            get {
                return _initialized;
            }
        }

        /// <summary>
        /// Resolved on every read: the first client id registered as an update client, or
        /// Guid.Empty when none is registered, because FirstOrDefault returns the default Guid.
        /// </summary>
        private Guid UpdateClientId {
            get {
                return _callbackManager.GetClientIds( LantavoClientTypes.UpdateClient ).FirstOrDefault();
            }
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Maps a package id to the id of the client that submitted it (Item1) and the package file
        /// location (Item2). ReceivedUpdateForVerification writes it; UpdateVerified and
        /// ConfirmUpdateInstall read it, all under _pendingHandlersLock.
        /// </summary>
        private Dictionary< Guid, Tuple< Guid, string > > _updatePackages = new Dictionary< Guid, Tuple< Guid, string > >();

        private bool _initialized;

        private ILantavoCallbackManager _callbackManager;

        private ILantavoSessionManager _sessionManager;

        /// <summary>
        /// Read once from the server settings at construction; CombinePathWithFileName joins file
        /// names onto it.
        /// </summary>
        private readonly string _updateRepositoryPath;

        /// <summary>
        /// Created in Initialize rather than in the constructor, so the _initialized checks in the
        /// operations are what keep it from being used while still null.
        /// </summary>
        private ReaderWriterLockSlim _pendingHandlersLock;

        private bool _disposed;

        #endregion Fields

        #region Construction and Initialization

        [LantavoTraceEntryExit]
        [Ninject.Inject]
        public LantavoSoftwareUpdateManager( ILantavoCallbackManager callbackManager, ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager ) {
            if (callbackManager == null) {
                throw new ArgumentNullException( "callbackManager" );
            }

            if (sessionManager == null) {
                throw new ArgumentNullException( "sessionManager" );
            }

            if (settingManager == null) {
                throw new ArgumentNullException( "settingManager" );
            }

            _callbackManager = callbackManager;
            _sessionManager = sessionManager;
            _updateRepositoryPath = settingManager.ServerSetting.UpdateRepository;
        }

        [LantavoTraceEntryExit]
        public void Initialize() {
            // Initialize may run only once and never after Dispose; a second call throws instead
            // of creating another lock.
            if (_initialized) {
                throw new InvalidOperationException( LantavoNewToolsPortable.ExceptionFormat( DorraRoResource.SingletonAlreadyInitialized, GetType().FullName ) );
            }

            if (_disposed) {
                throw new ObjectDisposedException( GetType().FullName );
            }

            _pendingHandlersLock = new ReaderWriterLockSlim();

            _initialized = true;
        }

        #endregion Construction and Initialization


        #region Operations

        [LantavoTraceEntryExit]
        public void UpdateVerified( Guid id, LantavoUpdatePackageStatus verifyStatus ) {
            if (verifyStatus == null) {
                throw new ArgumentNullException( "verifyStatus" );
            }

            if (!_initialized) {
                throw new InvalidOperationException( LantavoNewToolsPortable.ExceptionFormat( DorraRoResource.SingletonNotInitialized, GetType().FullName ) );
            }

            // If the id was never received, this stays Guid.Empty, and that value is what Execute
            // receives.
            var updateClientId = Guid.Empty;
            // Only the lookup happens under the read lock. The callback runs after the lock is
            // released, so a slow client does not hold up writers in
            // ReceivedUpdateForVerification.
            _pendingHandlersLock.EnterReadLock();
            try {
                Tuple< Guid, string > package = null;
                if (_updatePackages.TryGetValue( id, out package )) {
                    updateClientId = package.Item1;
                }
            } finally {
                _pendingHandlersLock.ExitReadLock();
            }

            // The status is sent to the client that submitted the package (Item1), not to the
            // update client that verified it.
            _callbackManager.Execute( updateClientId, ( service ) => service.ServiceCallbackNotifyUpdatePackageStatus( id, verifyStatus ) );
        }


        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "All exceptions that are not catched could lead into an instable Host." )]
        [LantavoTraceEntryExit]
        public void ConfirmUpdateInstall( Guid id, bool doInstall ) {
            if (!_initialized) {
                throw new InvalidOperationException( LantavoNewToolsPortable.ExceptionFormat( DorraRoResource.SingletonNotInitialized, GetType().FullName ) );
            }

            // On confirmation, the other clients get the ProductUpdate shutdown reason before the
            // update client is told to install.
            if (doInstall) {
                _sessionManager.InformAllClientsExceptMonitorAboutServerShutdown( LantavoShutdownReason.ProductUpdate );

                // A failing callback is only traced here; the shutdown warning already sent to the
                // clients stays in effect.
                try {
                    var updateClientId = UpdateClientId;
                    _callbackManager.Execute( updateClientId, ( service ) => service.ServiceCallbackTriggerUpdate( id ) );
                    LantavoTracer.TraceInfo( "Executed \"service.ServiceCallbackTriggerUpdate()\" for client {0}.", updateClientId );
                } catch (Exception ex) {
                    LantavoTracer.TraceException( ex );
                }
            } else {
                // On refusal the package file is deleted. A read lock suffices because the
                // dictionary itself is not changed, and the entry remains in it. An unknown id
                // does nothing, and a failed delete is traced rather than thrown.
                _pendingHandlersLock.EnterReadLock();
                try {
                    Tuple< Guid, string > package = null;
                    if (_updatePackages.TryGetValue( id, out package )) {
                        File.Delete( package.Item2 );
                        LantavoTracer.TraceInfo( "Deleted the update file {0}, because user did not confirm the update.", package.Item2 );
                    }
                } catch (Exception ex) {
                    LantavoTracer.TraceException( ex );
                } finally {
                    _pendingHandlersLock.ExitReadLock();
                }
            }
        }


        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "All exceptions that are not catched could lead into an instable Host." )]
        [LantavoTraceEntryExit]
        public void ReceivedUpdateForVerification( Guid id, Guid clientId, string updatePackageLocation ) {
            if (updatePackageLocation == null) {
                throw new ArgumentNullException( "updatePackageLocation" );
            }

            if (!_initialized) {
                throw new InvalidOperationException( LantavoNewToolsPortable.ExceptionFormat( DorraRoResource.SingletonNotInitialized, GetType().FullName ) );
            }

            try {
                _pendingHandlersLock.EnterWriteLock();
                try {
                    // The indexer overwrites any earlier entry with the same id, so a resubmitted
                    // package replaces the stored client and location.
                    _updatePackages[id] = new Tuple< Guid, string >( clientId, updatePackageLocation );
                } finally {
                    _pendingHandlersLock.ExitWriteLock();
                }

                // Verification is started on the thread pool and not awaited, so this method
                // returns as soon as the package is recorded; UpdateClientId is looked up only
                // when the task runs.
                Task.Run( () => _callbackManager.Execute( UpdateClientId, ( service ) => service.ServiceCallbackVerifyUpdate( id, updatePackageLocation ) ) );
            } catch (Exception ex) {
                LantavoTracer.TraceException( ex );
            }
        }

        [LantavoTraceEntryExit]
        public void TriggerShutdown() {
            // Same order as an install, but with reason ProductInvalid: clients are warned first,
            // then the update client is asked to shut down.
            _sessionManager.InformAllClientsExceptMonitorAboutServerShutdown( LantavoShutdownReason.ProductInvalid );

            _callbackManager.Execute( UpdateClientId, ( service ) => service.ServiceCallbackTriggerShutdown() );
        }


        public string CombinePathWithFileName( string fileNamePath ) {
            if (!_initialized) {
                throw new InvalidOperationException( LantavoNewToolsPortable.ExceptionFormat( DorraRoResource.SingletonNotInitialized, GetType().FullName ) );
            }

            return LantavoNewTools.CombinePathWithFileName( _updateRepositoryPath, fileNamePath );
        }

        #endregion Operations

        #region Cleanup

        /// <summary>
        /// Disposes only the lock and does nothing once _disposed is set. The package dictionary
        /// and the files it names are left as they are.
        /// </summary>
        private void Dispose( bool disposing ) {
            if (!_disposed) {
                if (disposing) {
                    if (_pendingHandlersLock != null) {
                        _pendingHandlersLock.Dispose();
                        _pendingHandlersLock = null;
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
