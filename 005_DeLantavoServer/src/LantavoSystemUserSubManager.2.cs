namespace De.Lantavo.Server {
    using System;
    using De.DorraRo;
    using De.DorraRo.Model;

    public abstract partial class LantavoSystemUserSubManager< T > {
        #region Construction and Initializiation

        /// <summary>
        /// Creates the system/user list from the list files, adds the system entries
        /// (<see cref="InitSystemList"/>), checks the list when asked and finishes with
        /// <see cref="FinalizeInitialization"/>.
        /// </summary>
        [LantavoTraceEntryExit]
        public virtual void Initialize( bool doCheckList ) {
            lock (_syncRoot) {
                if (_disposed) {
                    throw new ObjectDisposedException( GetType().FullName );
                }

                if (_initialized) {
                    throw new InvalidOperationException( LantavoNewToolsPortable.ExceptionFormat( DorraRoResource.SingletonAlreadyInitialized, GetType().FullName ) );
                }

                _systemUserList = new LantavoSystemUserList< T >( _listDirectory, _listFileName, _version, _enforceOneActiveItem, _readerWriterLock, _userFileEnabled );
                _systemUserList.SystemUserListChanged += new EventHandler< EventArgs >( SystemUserList_SystemUserListChanged );

                InitSystemList();
                if (doCheckList) {
                    _systemUserList.CheckList();
                }

                _initialized = true;
                FinalizeInitialization();
            }
        }

        #endregion Construction and Initializiation

        #region Operations

        /// <summary>
        /// Adds a new entry or updates the stored entry with its id. Item1 tells whether the list
        /// changed, Item2 is the entry as stored. The caller holds the write lock.
        /// </summary>
        protected Tuple< bool, T > AddUpdatePresetInternal( T preset ) {
            if (preset == null) {
                throw new ArgumentNullException( "preset" );
            }

            return Tuple.Create( _systemUserList.AddUpdateListEntry( preset ), preset );
        }

        #endregion Operations
    }
}
