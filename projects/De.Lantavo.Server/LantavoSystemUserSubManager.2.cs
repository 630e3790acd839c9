namespace De.Lantavo.Server {
    using System;
    using System.Linq;
    using De.DorraRo;
    using De.DorraRo.Model;

    public abstract partial class LantavoSystemUserSubManager< T > {
        #region Construction and Initializiation

        /// <summary>
        /// Creates the system/user list, fills the system part (<see cref="InitSystemList"/>), checks the entries
        /// when asked and finishes with <see cref="FinalizeInitialization"/>.
        /// </summary>
        [LantavoTraceEntryExit]
        public virtual void Initialize( bool doCheckList ) {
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

        #endregion Construction and Initializiation

        #region Operations

        /// <summary>
        /// Adds a new entry (id 0 or unknown id) or updates the entry with its id and tag type. Item1 tells whether the
        /// list changed, Item2 is the entry as stored. The caller holds the write lock.
        /// </summary>
        protected virtual Tuple< bool, T > AddUpdatePresetInternal( T preset ) {
            if (preset == null) {
                throw new ArgumentNullException( "preset" );
            }

            var known = preset.Id != 0 && _systemUserList.InnerList.Any( x => x.Id == preset.Id && x.TagType == preset.TagType );
            var changed = known ? _systemUserList.UpdateListEntry( preset ) : _systemUserList.AddListEntry( preset );
            return Tuple.Create( changed, preset );
        }

        #endregion Operations
    }
}
