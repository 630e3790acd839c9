/*
 * Keeps the client's copy of users, roles, features, accounting fields, session salts and
 * user-accounting settings in step with the server, and handles login, logout, and the saving of
 * users, roles and accounting items. Three task execution helpers each run one async refresh
 * worker, and FinalizeConstructor maps change kinds to them. The main worker fetches data, merges
 * it into UI-bound observable collections on the dispatcher, raises update events after the merge,
 * then applies server settings, domain dictionaries and domain groups, and ends with an export
 * step. Changes to Authentication and EnforceSecuredPrint flow back through This_PropertyChanged
 * into the allowed secure printing modes and the anonymous allowance. Session salts, domain
 * dictionaries and domain groups are read from other threads under their own locks.
 */
namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;

    using De.DorraRo;
    using De.DorraRo.Crypto;
    using De.DorraRo.Model;



    /// <summary>
    /// The constructor places the same instance in four provider slots, so other components reach
    /// it through these interfaces as well as through ILantavoUserAccountingController.
    /// </summary>
    public sealed class LantavoUserAccountingController : LantavoController, ILantavoUserAccountingController, ILantavoAuthenticationProvider,
        ILantavoAccountingValidationProvider, ILantavoUserAccountingProvider, ILantavoChangingSessionSalt
    {
        #region Private fields

        /// <summary>
        /// Runs the main refresh, which covers users, roles, features, accounting fields, settings,
        /// domain dictionaries and domain groups in one pass.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorUpdateUsersRolesAndFeatures;

        /// <summary>
        /// Runs the salt refresh, which replaces the whole salt list on every run.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorUpdateSessionSalts;

        /// <summary>
        /// Runs the refresh that writes DomainConnectionState.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorDomainConnectionState;

        /// <summary>
        /// Encrypts passwords inside credentials, accounting settings and domain settings before
        /// they are passed to the service.
        /// </summary>
        private readonly ILantavoMasterSecretEncryptionProvider _masterSecretEncryptionProvider;

        /// <summary>
        /// Only its KeyCodeData is used here, as the source of the KeyCode change that ends the
        /// current session.
        /// </summary>
        private readonly ILantavoSettingController _settingController;

        #endregion

        #region Public properties

        #region All users

        public const string AllUsersPropertyName = "AllUsers";

        /// <summary>
        /// Every user the server returned, including deleted and inactive ones; the main worker
        /// updates existing instances in place on the dispatcher instead of replacing them.
        /// </summary>
        public ObservableCollection<LantavoUser> AllUsers { get; } = new ObservableCollection<LantavoUser>();

        #endregion

        #region Visible users

        public const string VisibleUsersPropertyName = "VisibleUsers";

        /// <summary>
        /// The non-deleted subset of AllUsers; GetUserBySid searches only here, so a deleted user
        /// cannot be found by Sid.
        /// </summary>
        public ObservableCollection<LantavoUser> VisibleUsers { get; } = new ObservableCollection<LantavoUser>();

        #endregion

        #region Active users

        public const string ActiveUsersPropertyName = "ActiveUsers";

        /// <summary>
        /// The visible users that are also active; a signed-in user missing from here loses the
        /// session on the next main refresh.
        /// </summary>
        public ObservableCollection<LantavoUser> ActiveUsers { get; } = new ObservableCollection<LantavoUser>();

        #endregion

        #region Anonymous login allowance

        public const string IsAnonymousUsageAllowedPropertyName = "IsAnonymousUsageAllowed";

        /// <summary>
        /// Combined allowance, written only in the constructor and in
        /// UpdateAnonymousUsageAllowance.
        /// </summary>
        private bool _isAnonymousUsageAllowed;

        /// <summary>
        /// Read-only to callers; its PropertyChanged is raised by UpdateAnonymousUsageAllowance
        /// when the combined value flips.
        /// </summary>
        public bool IsAnonymousUsageAllowed => _isAnonymousUsageAllowed;

        public const string IsAnonymousUsageAllowedByServerPropertyName = "IsAnonymousUsageAllowedByServer";

        /// <summary>
        /// Set from the server setting IsAnonymousUsageAllowed during the main refresh.
        /// </summary>
        private bool _isAnonymousUsageAllowedByServer;

        public bool IsAnonymousUsageAllowedByServer
        {
            get
            {
                return _isAnonymousUsageAllowedByServer;
            }
            // The setter does not store the value itself; it passes through
            // UpdateAnonymousUsageAllowance so that the combined value is recomputed together with
            // the flag.
            private set
            {
                UpdateAnonymousUsageAllowance(value, true);
            }
        }

        public const string IsAnonymousUsageAllowedByClientPropertyName = "IsAnonymousUsageAllowedByClient";

        /// <summary>
        /// Starts as true, so until the client turns anonymous use off, the server flag and
        /// EnforceSecuredPrint alone decide.
        /// </summary>
        private bool _isAnonymousUsageAllowedByClient = true;

        public bool IsAnonymousUsageAllowedByClient
        {
            get
            {
                return _isAnonymousUsageAllowedByClient;
            }
            // Public, unlike the server flag; it takes the same path with byServer set to false.
            set
            {
                UpdateAnonymousUsageAllowance(value, false);
            }
        }

        #endregion

        #region Enforce secured printing

        public const string EnforceSecuredPrintPropertyName = "EnforceSecuredPrint";

        /// <summary>
        /// Set from the server setting; a change reaches This_PropertyChanged, which updates the
        /// Anonymous printing mode and the combined anonymous allowance.
        /// </summary>
        private bool _enforceSecuredPrint;

        public bool EnforceSecuredPrint
        {
            get
            {
                return _enforceSecuredPrint;
            }
            // The equality guard matters: without it every refresh would raise PropertyChanged and
            // recompute the printing modes and the allowance, even with no change.
            private set
            {
                if (value != _enforceSecuredPrint)
                {
                    _enforceSecuredPrint = value;
                    OnPropertyChanged(EnforceSecuredPrintPropertyName);
                }
            }
        }

        #endregion

        #region Clear Accounting after submit for printing

        public const string ClearAccountingAfterSubmitPrintPropertyName = "ClearAccountingAfterSubmitPrint";

        /// <summary>
        /// Server-driven; the main refresh writes it only when the setting carries a value.
        /// </summary>
        private bool _clearAccountingAfterSubmitPrint;

        public bool ClearAccountingAfterSubmitPrint
        {
            get
            {
                return _clearAccountingAfterSubmitPrint;
            }
            private set
            {
                if (value != _clearAccountingAfterSubmitPrint)
                {
                    _clearAccountingAfterSubmitPrint = value;
                    OnPropertyChanged(ClearAccountingAfterSubmitPrintPropertyName);
                }
            }
        }

        #endregion

        #region Clear Accounting after submit for copying

        public const string ClearAccountingAfterSubmitCopyPropertyName = "ClearAccountingAfterSubmitCopy";

        /// <summary>
        /// Same rule as the print flag: written only from a non-null server value.
        /// </summary>
        private bool _clearAccountingAfterSubmitCopy;

        public bool ClearAccountingAfterSubmitCopy
        {
            get
            {
                return _clearAccountingAfterSubmitCopy;
            }
            private set
            {
                if (value != _clearAccountingAfterSubmitCopy)
                {
                    _clearAccountingAfterSubmitCopy = value;
                    OnPropertyChanged(ClearAccountingAfterSubmitCopyPropertyName);
                }
            }
        }

        #endregion

        #region Clear Accounting after submit for scanning

        public const string ClearAccountingAfterSubmitScanPropertyName = "ClearAccountingAfterSubmitScan";

        /// <summary>
        /// Same rule as the print and copy flags.
        /// </summary>
        private bool _clearAccountingAfterSubmitScan;

        public bool ClearAccountingAfterSubmitScan
        {
            get
            {
                return _clearAccountingAfterSubmitScan;
            }
            private set
            {
                if (value != _clearAccountingAfterSubmitScan)
                {
                    _clearAccountingAfterSubmitScan = value;
                    OnPropertyChanged(ClearAccountingAfterSubmitScanPropertyName);
                }
            }
        }

        #endregion

        #region Domain server polling interval

        /// <summary>
        /// Taken from the server setting as is; no range check is made here, so zero or negative
        /// values are stored unchanged.
        /// </summary>
        private int _domainServerPollingInterval;

        public int DomainServerPollingInterval
        {
            get
            {
                return _domainServerPollingInterval;
            }
            set
            {
                if (value != _domainServerPollingInterval)
                {
                    _domainServerPollingInterval = value;
                    // The name is passed as a literal; this property and the other domain
                    // properties below have no name constant.
                    OnPropertyChanged("DomainServerPollingInterval");
                }
            }
        }

        #endregion

        #region Domain server name

        /// <summary>
        /// String comparison with != compares content, so assigning an equal string raises no
        /// PropertyChanged.
        /// </summary>
        private string _domainServerName;

        public string DomainServerName
        {
            get
            {
                return _domainServerName;
            }
            set
            {
                if (value != _domainServerName)
                {
                    _domainServerName = value;
                    OnPropertyChanged("DomainServerName");
                }
            }
        }

        #endregion

        #region Domain container

        /// <summary>
        /// Updated only from a non-null server value; an empty string from the server is stored.
        /// </summary>
        private string _domainContainer;

        public string DomainContainer
        {
            get
            {
                return _domainContainer;
            }
            set
            {
                if (value != _domainContainer)
                {
                    _domainContainer = value;
                    OnPropertyChanged("DomainContainer");
                }
            }
        }

        #endregion

        #region Domain user name

        /// <summary>
        /// Same update rule as the other domain strings.
        /// </summary>
        private string _domainUserName;

        public string DomainUserName
        {
            get
            {
                return _domainUserName;
            }
            set
            {
                if (value != _domainUserName)
                {
                    _domainUserName = value;
                    OnPropertyChanged("DomainUserName");
                }
            }
        }

        #endregion

        #region Domain password

        /// <summary>
        /// Stored exactly as the server setting delivers it; nothing here decrypts or encrypts it.
        /// </summary>
        private string _domainPassword;

        public string DomainPassword
        {
            get
            {
                return _domainPassword;
            }
            set
            {
                if (value != _domainPassword)
                {
                    _domainPassword = value;
                    OnPropertyChanged("DomainPassword");
                }
            }
        }

        #endregion

        #region Domain group to role map

        /// <summary>
        /// Guards _domainGroupToRoleDictionary; the copying getter and the merge in the main
        /// refresh both take it.
        /// </summary>
        private object _domainGroupToRoleDictionaryLock = new object();

        /// <summary>
        /// Merged from the server setting, never reassigned, so the lock always guards the same
        /// object.
        /// </summary>
        private Dictionary<string, string> _domainGroupToRoleDictionary = new Dictionary<string, string>();

        public Dictionary<string, string> DomainGroupToRoleDictionary
        {
            get
            {
                lock (_domainGroupToRoleDictionaryLock)
                {
                    // Each read returns a new copy, so callers can iterate or change the result
                    // without affecting the controller or holding the lock.
                    return new Dictionary<string, string>(_domainGroupToRoleDictionary);
                }
            }
        }

        #endregion

        #region Domain Attribute to Property map

        /// <summary>
        /// Guards _domainAttributeToPropertyDictionary in the same way as the group-to-role lock.
        /// </summary>
        private object _domainAttributeToPropertyDictionaryLock = new object();

        private Dictionary<string, string> _domainAttributeToPropertyDictionary = new Dictionary<string, string>();

        public Dictionary<string, string> DomainAttributeToPropertyDictionary
        {
            get
            {
                lock (_domainAttributeToPropertyDictionaryLock)
                {
                    // Returns a copy taken under the lock, like DomainGroupToRoleDictionary.
                    return new Dictionary<string, string>(_domainAttributeToPropertyDictionary);
                }
            }
        }

        #endregion

        #region Domain groups

        /// <summary>
        /// Guards _domainGroups for the copying getter and for the update in the main refresh.
        /// </summary>
        private object _domainGroupsLock = new object();

        private List<string> _domainGroups = new List<string>();

        public List<string> DomainGroups
        {
            get
            {
                lock(_domainGroupsLock)
                {
                    // A fresh list per read; changes to it do not reach the stored groups.
                    return new List<string>(_domainGroups);
                }
            }
        }

        #endregion

        #region Authentication

        public const string AuthenticationPropertyName = "Authentication";

        /// <summary>
        /// Null means no session; a container with a null User is an anonymous session.
        /// </summary>
        private LantavoAuthenticationContainer _authentication;

        public LantavoAuthenticationContainer Authentication
        {
            get
            {
                return _authentication;
            }
            private set
            {
                // Compared by reference, so assigning a new container with equal content still
                // raises PropertyChanged and recomputes the printing modes.
                if (_authentication != value)
                {
                    _authentication = value;
                    OnPropertyChanged(AuthenticationPropertyName);
                }
            }
        }

        #endregion Authentication

        #region Accounting fields

        #region Collection

        public const string AccountingFieldsPropertyName = "AccountingFields";

        /// <summary>
        /// Containers are matched by TagId during refresh; existing ones are merged in place and
        /// new ones are added as fetched.
        /// </summary>
        public ObservableCollection<LantavoAccountingFieldContainer> AccountingFields { get; } = new ObservableCollection<LantavoAccountingFieldContainer>();

        #endregion

        #region Allowed secure printing mdoes

        /// <summary>
        /// Holds each mode at most once; UpdateAllowedSecurePrintingModes adds and removes entries
        /// instead of rebuilding the collection.
        /// </summary>
        public ObservableCollection<LantavoSecurePrintingMode> AllowedSecurePrintingModes { get; } = new ObservableCollection<LantavoSecurePrintingMode>();

        #endregion

        #endregion

        #region Domain connection state

        public const string DomainConnectionStatePropertyName = "DomainConnectionState";

        /// <summary>
        /// Written only by the domain connection worker; it becomes Offline when the client is
        /// logged off.
        /// </summary>
        private LantavoConnectionState _domainConnectionState;

        public LantavoConnectionState DomainConnectionState
        {
            get
            {
                return _domainConnectionState;
            }
            private set
            {
                if (value != _domainConnectionState)
                {
                    _domainConnectionState = value;
                    OnPropertyChanged(DomainConnectionStatePropertyName);
                }
            }
        }

        #endregion

        #region Domain allow authenticate by card

        public const string DomainAllowAuthenticateByCardPropertyName = "DomainAllowAuthenticateByCard";

        /// <summary>
        /// Server-driven like the other domain settings; written only from a non-null value.
        /// </summary>
        private bool _domainAllowAuthenticateByCard;

        public bool DomainAllowAuthenticateByCard
        {
            get
            {
                return _domainAllowAuthenticateByCard;
            }
            private set
            {
                if (value != _domainAllowAuthenticateByCard)
                {
                    _domainAllowAuthenticateByCard = value;
                    OnPropertyChanged(DomainAllowAuthenticateByCardPropertyName);
                }
            }
        }

        #endregion

        #region Session salts

        /// <summary>
        /// Public, so code outside the class can hold it across several salt reads;
        /// IsSessionSaltValid and GetActualSalt take it as well.
        /// </summary>
        public object SessionSaltLock { get; } = new object();

        public const string SessionSaltsPropertyName = "SessionSalts";

        /// <summary>
        /// Null until the salt worker first runs; after that it is a list, possibly empty.
        /// </summary>
        private List<byte[]> _sessionSalts;

        public IEnumerable<byte[]> SessionSalts
        {
            get
            {
                lock(SessionSaltLock)
                {
                    // The lock only guards reading the reference; the caller enumerates the
                    // returned list outside it.
                    return _sessionSalts;
                }
            }
        }

        #endregion

        public const string AvailableRolesPropertyName = "AvailableRoles";

        /// <summary>
        /// Includes deleted and inactive roles; after each refresh the roles point at the feature
        /// instances held in AvailableFeatures.
        /// </summary>
        public ObservableCollection<LantavoRole> AvailableRoles { get; } = new ObservableCollection<LantavoRole>();

        public const string ActiveRolesPropertyName = "ActiveRoles";

        /// <summary>
        /// The non-deleted, active subset of AvailableRoles; no event reports changes to it.
        /// </summary>
        public ObservableCollection<LantavoRole> ActiveRoles { get; } = new ObservableCollection<LantavoRole>();

        public const string AvailableFeaturesPropertyName = "AvailableFeatures";

        /// <summary>
        /// Merged first in each refresh, because roles rebind to these instances right after.
        /// </summary>
        public ObservableCollection<LantavoFeature> AvailableFeatures { get; } = new ObservableCollection<LantavoFeature>();

        #region StringComparer

        /// <summary>
        /// Passes each string through unchanged before comparing; used when the domain groups list
        /// is updated.
        /// </summary>
        public static readonly IEqualityComparer<string> StringComparer = new LantavoTransformationComparer<string, string>(item => item);

        #endregion

        #endregion

        #region Private members

        #region Dispatcher helpers

        #region LantavoUserAccountingUserPartControllerDispatcherHelperResult

        /// <summary>
        /// Carries one change flag per merged collection out of the dispatcher call; ActiveRoles
        /// has no flag, so changes to it raise no event.
        /// </summary>
        private class LantavoUserAccountingUserPartControllerDispatcherHelperResult
        {
            #region Public properties

            #region AvailableFeaturesUpdated

            public bool AvailableFeaturesUpdated { get; set; }

            #endregion

            #region AvailableRolesUpdated

            public bool AvailableRolesUpdated { get; set; }

            #endregion

            #region AllUsersUpdated

            public bool AllUsersUpdated { get; set; }

            #endregion

            #region VisibleUsersUpdated

            public bool VisibleUsersUpdated { get; set; }

            #endregion

            #region ActiveUsersUpdated

            public bool ActiveUsersUpdated { get; set; }

            #endregion

            #endregion
        }

        #endregion

        #region LantavoUserAccountingAccountingPartControllerDispatcherResult

        /// <summary>
        /// AccountingFieldsUpdated covers additions, removals and container-level merge changes;
        /// item-level changes travel in ContainerResults.
        /// </summary>
        private class LantavoUserAccountingAccountingPartControllerDispatcherResult
        {
            #region Public properties

            #region AccountingFieldsUpdated

            public bool AccountingFieldsUpdated { get; set; }

            #endregion

            #region Containers

            /// <summary>
            /// Lists only containers that already existed and were merged; newly added containers
            /// have no merge result.
            /// </summary>
            public List<Tuple<LantavoAccountingFieldContainer, LantavoAccountingFieldContainerMergeResult>> ContainerResults { get; } = new List<Tuple<LantavoAccountingFieldContainer, LantavoAccountingFieldContainerMergeResult>>();

            #endregion

            #endregion
        }

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Validates three dependencies, subscribes handlers, creates the refresh executors, sets
        /// up the printing modes, fills the provider slots and finally passes the change map to
        /// FinalizeConstructor; the first three arguments go to the base constructor without checks
        /// here.
        /// </summary>
        public LantavoUserAccountingController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoSettingController settingController, ILantavoMasterSecretEncryptionProvider masterSecretEncryptProvider, ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController)
        {
            #region Parameter Validation

            // These checks run before anything is stored, so a null argument throws before the
            // KeyCodeData handler is subscribed.
            if (providers == null)
                throw new ArgumentNullException("providers");

            if (settingController == null)
                throw new ArgumentNullException("settingController");

            if (masterSecretEncryptProvider == null)
                throw new ArgumentNullException("masterSecretEncryptProvider");

            #endregion

            #region Store parameters

            _settingController = settingController;
            // From here on, a KeyCode change on the setting controller's KeyCodeData ends the
            // current session through DisconnectCurrentUser.
            _settingController.KeyCodeData.PropertyChanged += KeyCodeData_PropertyChanged;

            _masterSecretEncryptionProvider = masterSecretEncryptProvider;

            #endregion

            #region Initialize public state

            // Anonymous use is allowed only when the server and the client both allow it and
            // secured printing is not enforced. The client flag starts as true and the server flag
            // as false, so the initial value is false.
            _isAnonymousUsageAllowed = _isAnonymousUsageAllowedByServer && _isAnonymousUsageAllowedByClient && !_enforceSecuredPrint;

            #endregion

            // Each executor runs one refresh worker; FinalizeConstructor maps the Users,
            // SessionSalt and DomainConnectionState change kinds to these executors.
            _executorUpdateUsersRolesAndFeatures = new LantavoTaskExecutionHelper("UserAccountingController-UpdateUsersRolesAndFeatures")
                    .SetWorker(UpdateUsersRolesAndFeaturesViaExecutionHelperAsync);

            // Salt refresh; it fetches only while logged on.
            _executorUpdateSessionSalts = new LantavoTaskExecutionHelper("UserAccountingController-UpdateSessionSalts")
                        .SetWorker(UpdateSessionSaltsViaExecutionHelperAsync);
            // Domain connection refresh; when logged off it sets Offline without calling the
            // service.
            _executorDomainConnectionState = new LantavoTaskExecutionHelper("UserAccountingController-DomainConnectionState")
                    .SetWorker(DomainConnectionStateViaExecutionHelperAsync);

            #region Register PropertyChanged handlers

            // Handlers are subscribed before the first mode update, so later changes to
            // EnforceSecuredPrint and Authentication keep AllowedSecurePrintingModes current.
            PropertyChanged += This_PropertyChanged;

            #endregion

            #region Initialize secure printing modes

            // With the starting state, secured printing not enforced and no authentication, this
            // leaves Automatic and Anonymous.
            UpdateAllowedSecurePrintingModes();

            #endregion

            #region Register in providers

            // One instance fills all four slots; the secure printing slot is served by
            // IsSessionSaltValid and GetUserBySid.
            providers.AccountingValidationProvider = this;
            providers.SecurePrintingValidationProvider = this;
            providers.UserAccountingProvider = this;
            providers.ChangingSessionSaltProvider = this;

            #endregion

            // The first argument is null; the dictionary maps each change kind to the executor
            // whose worker refreshes that data.
            FinalizeConstructor(null, new ChangeDictionary
            {
                { LantavoChanges.Users, _executorUpdateUsersRolesAndFeatures },
                { LantavoChanges.SessionSalt, _executorUpdateSessionSalts },
                { LantavoChanges.DomainConnectionState, _executorDomainConnectionState }
            });
        }

        #region Public events

        /// <summary>
        /// Raised after the dispatcher merge, only when the feature merge reported a change.
        /// </summary>
        public event EventHandler<EventArgs> AvailableFeaturesUpdatedSuccessfully;

        private void OnAvailableFeaturesUpdatedSuccessfully()
        {
            AvailableFeaturesUpdatedSuccessfully.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised only when the role merge reported a change; rebinding role feature references
        /// alone does not set that flag.
        /// </summary>
        public event EventHandler<EventArgs> AvailableRolesUpdatedSuccessfully;

        private void OnAvailableRolesUpdatedSuccessfully()
        {
            AvailableRolesUpdatedSuccessfully.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Summary event, raised once after the individual user events when any of the three user
        /// collections changed.
        /// </summary>
        public event EventHandler<EventArgs> UsersUpdatedSuccessfully;

        private void OnUsersUpdatedSuccessfully()
        {
            UsersUpdatedSuccessfully.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when the merge of AllUsers reported a change.
        /// </summary>
        public event EventHandler<EventArgs> AllUsersUpdatedSuccessfully;

        private void OnAllUsersUpdatedSuccessfully()
        {
            AllUsersUpdatedSuccessfully.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when the visible-user subset changed, for example when a user was marked deleted.
        /// </summary>
        public event EventHandler<EventArgs> VisibleUsersUpdatedSuccessfully;

        private void OnVisibleUsersUpdatedSuccessfully()
        {
            VisibleUsersUpdatedSuccessfully.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when the active-user subset changed; the check of the signed-in user against
        /// ActiveUsers follows later in the same refresh.
        /// </summary>
        public event EventHandler<EventArgs> ActiveUsersUpdatedSuccessfully;

        private void OnActiveUsersUpdatedSuccessfully()
        {
            ActiveUsersUpdatedSuccessfully.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when fields were added, removed or merged with changes, or when any container's
        /// items or active items changed.
        /// </summary>
        public event EventHandler<EventArgs> AccountingFieldsUpdatedSuccessfully;
        
        private void OnAccountingFieldsUpdatedSuccessfully()
        {
            AccountingFieldsUpdatedSuccessfully.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised by TriggerAuthentication when there is no session and anonymous use is not
        /// allowed.
        /// </summary>
        public event EventHandler<EventArgs> UserAuthenticationRequired;
        
        private void OnUserAuthenticationRequired()
        {
            UserAuthenticationRequired.Raise(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Raised after the lock is released, and only when the merge reported a change.
        /// </summary>
        public event EventHandler<EventArgs> DomainAttributeToPropertyDictionaryUpdated;
        
        private void OnDomainAttributeToPropertyDictionaryUpdated()
        {
            DomainAttributeToPropertyDictionaryUpdated.Raise(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Raised after the lock is released, and only when the merge reported a change.
        /// </summary>
        public event EventHandler<EventArgs> DomainGroupToRoleDictionaryUpdated;
        
        private void OnDomainGroupToRoleDictionaryUpdated()
        {
            DomainGroupToRoleDictionaryUpdated.Raise(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Raised only when UpdateFromList reported a change to the stored groups.
        /// </summary>
        public event EventHandler<EventArgs> DomainGroupsUpdated;
        
        private void OnDomainGroupsUpdated()
        {
            DomainGroupsUpdated.Raise(this, EventArgs.Empty);
        }

        #endregion

        #region Private members

        #region Delegates

        /// <summary>
        /// A change of the license KeyCode ends the current user's session; exceptions are traced
        /// so the handler never throws back into the setting controller.
        /// </summary>
        private void KeyCodeData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A null argument is ignored rather than treated as a change of every property.
                if (e != null)
                {
                    // Other properties of KeyCodeData do not end the session.
                    if (e.PropertyName == "KeyCode")
                    {
                        LantavoTracer.TraceInfo("Disconnecting user due to license change");

                        // Does nothing before initialization or without a session; otherwise it
                        // disconnects and starts a new login.
                        DisconnectCurrentUser();
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Reacts to this controller's own PropertyChanged; names other than the two cases fall
        /// through the switch with no effect.
        /// </summary>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A null e throws inside the try and is traced rather than propagated to whoever
                // raised the event.
                switch (e.PropertyName)
                {
                    // Modes are updated first, then the anonymous allowance; both read
                    // _enforceSecuredPrint, which the setter has already stored.
                    case EnforceSecuredPrintPropertyName:

                        UpdateAllowedSecurePrintingModes();

                        // Passing the current server value leaves the server flag as it is and
                        // recomputes only the combined allowance.
                        UpdateAnonymousUsageAllowance(_isAnonymousUsageAllowedByServer, true);

                        break;
                   
                    // Logging in or out toggles the ManualUser mode; the anonymous allowance does
                    // not depend on Authentication.
                    case AuthenticationPropertyName:

                        UpdateAllowedSecurePrintingModes();

                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions stop here, so a failing handler never breaks the property setter that
                // raised the event.
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion

        #region Local helpers

        /// <summary>
        /// Automatic is always allowed. Anonymous is allowed only while secured printing is not
        /// enforced, and ManualUser only while an authenticated user is present. Each mode is added
        /// at most once.
        /// </summary>
        private void UpdateAllowedSecurePrintingModes()
        {
            // Added on the first call; no code here removes it afterwards.
            if (!AllowedSecurePrintingModes.Contains(LantavoSecurePrintingMode.Automatic))
            {
                AllowedSecurePrintingModes.Add(LantavoSecurePrintingMode.Automatic);
            }

            // Example: enforced with a signed-in user leaves Automatic and ManualUser; not
            // enforced without a session leaves Automatic and Anonymous.
            if (_enforceSecuredPrint)
            {
                // Collection.Remove on an absent item returns false without error, so no Contains
                // check is needed before removing.
                AllowedSecurePrintingModes.Remove(LantavoSecurePrintingMode.Anonymous);
            }
            else
            {
                if (!AllowedSecurePrintingModes.Contains(LantavoSecurePrintingMode.Anonymous))
                {
                    AllowedSecurePrintingModes.Add(LantavoSecurePrintingMode.Anonymous);
                }
            }

            // An anonymous session, a non-null Authentication with a null User, also removes
            // ManualUser.
            if (Authentication == null || Authentication.User == null)
            {
                AllowedSecurePrintingModes.Remove(LantavoSecurePrintingMode.ManualUser);
            }
            else
            {
                if (!AllowedSecurePrintingModes.Contains(LantavoSecurePrintingMode.ManualUser))
                {
                    AllowedSecurePrintingModes.Add(LantavoSecurePrintingMode.ManualUser);
                }
            }
        }

        /// <summary>
        /// Stores the server or client flag, recomputes the combined allowance, and raises
        /// PropertyChanged only for values that actually changed. The combined value is recomputed
        /// even when the flag is unchanged, so This_PropertyChanged applies EnforceSecuredPrint
        /// changes through it.
        /// </summary>
        private void UpdateAnonymousUsageAllowance(bool value, bool byServer)
        {
            // Stays null when neither flag changed, so only the combined name can be raised.
            bool? isServerFlag = null;

            if (byServer)
            {
                if (_isAnonymousUsageAllowedByServer != value)
                {
                    _isAnonymousUsageAllowedByServer = value;

                    // Records which flag changed, so that only that flag's name is raised below.
                    isServerFlag = true;
                }
            }
            else
            {
                if (_isAnonymousUsageAllowedByClient != value)
                {
                    _isAnonymousUsageAllowedByClient = value;

                    isServerFlag = false;
                }
            }

            // Example: server true, client true, not enforced gives true; once printing is
            // enforced the result becomes false, although both flags stay true.
            var newValue = _isAnonymousUsageAllowedByServer && _isAnonymousUsageAllowedByClient && !_enforceSecuredPrint;

            if (_isAnonymousUsageAllowed != newValue)
            {
                _isAnonymousUsageAllowed = newValue;

                // Raised before the flag's own name, so a listener of the flag already sees the
                // updated combined value; neither name is handled by This_PropertyChanged, so
                // nothing recurses.
                OnPropertyChanged(IsAnonymousUsageAllowedPropertyName);
            }

            if (isServerFlag != null)
            {
                // With isServerFlag true the server name is raised, with false the client name.
                OnPropertyChanged(isServerFlag.Value ? IsAnonymousUsageAllowedByServerPropertyName : IsAnonymousUsageAllowedByClientPropertyName);
            }
        }
        
        /// <summary>
        /// Fetches the salts when logged on and replaces the stored list.
        /// </summary>
        private async Task UpdateSessionSaltsViaExecutionHelperAsync()
        {
            // When logged off, or when the fetch returns null, the salts become an empty list, so
            // IsSessionSaltValid then rejects every salt.
            var saltsAsync = ConnectionController.IsLoggedOn ? await GetSessionSaltsAsync() : null;

            // The fetch wrapper yields null after a synchronous failure, and null is turned into
            // an empty list here.
            var latestSessionSalts = saltsAsync ?? new List<byte[]>();

            // The same lock protects reads in SessionSalts, IsSessionSaltValid and GetActualSalt.
            lock(SessionSaltLock)
            {
                // A new list is assigned under the lock rather than mutating the old one, so a
                // reference handed out by SessionSalts earlier is never modified.
                _sessionSalts = new List<byte[]>(latestSessionSalts);
            }
            
            // Raised on every refresh, even when the salts are unchanged.
            OnSessionSaltChanged();
        }

        /// <summary>
        /// Queries the domain connection state while logged on and stores it.
        /// </summary>
        private async Task DomainConnectionStateViaExecutionHelperAsync()
        {
            LantavoConnectionState latestDomainConnectionState;

            if (ConnectionController.IsLoggedOn)
            {
                // A failure while starting the call maps to Offline inside
                // DomainConnectionStateAsync; otherwise the service result is used unchanged.
                latestDomainConnectionState = await DomainConnectionStateAsync();
            }
            else
            {
                latestDomainConnectionState = LantavoConnectionState.Offline;
            }

            // The private setter raises PropertyChanged only when the state differs from the
            // stored one.
            DomainConnectionState = latestDomainConnectionState;
        }

        /// <summary>
        /// Main refresh, in order: users, roles and features; accounting fields; the check of the
        /// signed-in user; settings and domain dictionaries; domain groups; and finally the export.
        /// Every phase uses the logon state read once at the start.
        /// </summary>
        private async Task UpdateUsersRolesAndFeaturesViaExecutionHelperAsync()
        {
            // Read once, so a logon change during the awaits below does not mix logged-on and
            // logged-off handling within one run.
            var isLoggedOn = ConnectionController.IsLoggedOn;

            #region Get latest users, roles and features

            // When logged off, or when the fetch yields null, an empty tuple is used, so the merge
            // below empties the users, roles and features collections instead of keeping stale
            // entries.
            var latestUsersRolesAndFeatures = (isLoggedOn ? await GetAvailableUsersRolesAndFeaturesAsync() : null)
                ?? new Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>(new LantavoUser[0], new LantavoRole[0], new LantavoFeature[0]);

            #endregion

            // Collection updates run on the dispatcher because the observable collections are
            // bound to UI; events are raised afterwards, outside the dispatcher call, using the
            // flags collected in the result object.
            var useraccountingUserPartControllerDispatcherHelperResult = await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                // Created inside the dispatcher call and returned through it, so the flags reach
                // the worker after the merge.
                var result = new LantavoUserAccountingUserPartControllerDispatcherHelperResult();

                #region Update available features

                // Features are matched by Id; when ContentEquals is false the fetched content is
                // copied into the existing instance and the merge counts it as updated.
                result.AvailableFeaturesUpdated = AvailableFeatures.UpdateFrom(latestUsersRolesAndFeatures.Item3, LantavoFeature.IdComparer, (entry, otherEntry) =>
                {
                    var ret = !entry.ContentEquals(otherEntry);

                    if (ret == true)
                    {
                        entry.CopyContentFrom(otherEntry);
                    }

                    return ret;
                });

                #endregion

                #region Update available roles

                // Unlike features and users, roles always copy content even when ContentEquals is
                // true, so the role instance is refreshed on every pass.
                result.AvailableRolesUpdated = AvailableRoles.UpdateFrom(latestUsersRolesAndFeatures.Item2, LantavoRole.IdComparer, (entry, otherEntry) =>
                {
                    // The return value still reports whether content differed, so
                    // AvailableRolesUpdated reflects only real changes even though every role is
                    // copied.
                    var ret = !entry.ContentEquals(otherEntry);

                    entry.CopyContentFrom(otherEntry);

                    return ret;
                });

                // Role feature references are rebound after the feature merge, so roles point at
                // the instances held in AvailableFeatures rather than at the freshly fetched
                // copies.
                foreach (var role in AvailableRoles)
                {
                    // Each role rebinds its features to instances from AvailableFeatures, which
                    // were merged just above.
                    role.UpdateFeatureReferences(AvailableFeatures);
                }

                // Active roles exclude deleted ones; the comparer matches by Id only, so an active
                // role whose content changed keeps its place in ActiveRoles.
                var activeRoles = AvailableRoles.Where(x => !x.IsDeleted && x.IsActive);

                // ActiveRoles is synchronised after the role rebinding, so it holds the same
                // updated instances as AvailableRoles.
                ActiveRoles.UpdateCollectionFrom(
                    activeRoles,
                    new LantavoTransformationComparer<ILantavoAccountingItem, long>(item => item.Id)
                );

                #endregion

                #region Update users

                // Users are matched by Id, and content is copied only when it differs, as with
                // features.
                result.AllUsersUpdated = AllUsers.UpdateFrom(latestUsersRolesAndFeatures.Item1, LantavoUser.IdComparer, (entry, otherEntry) =>
                {
                    var ret = !entry.ContentEquals(otherEntry);

                    if (ret == true)
                    {
                        entry.CopyContentFrom(otherEntry);
                    }

                    return ret;
                });

                // User role references are rebound only after AvailableRoles is merged; moving
                // this above the role update would bind users to outdated role instances.
                foreach (var user in AllUsers)
                {
                    // Each user rebinds its roles to instances from AvailableRoles.
                    user.UpdateRoleReferences(AvailableRoles);
                }
                
                // Visible users are the non-deleted users, and active users are a subset of them;
                // ActiveUsers is later used to decide whether the signed-in user is still valid.
                var visibleUsers = AllUsers.Where(x => !x.IsDeleted);
                
                // visibleUsers is a deferred query over AllUsers; it is evaluated here and again
                // through activeUsers below.
                result.VisibleUsersUpdated = VisibleUsers.UpdateCollectionFrom(
                    visibleUsers,
                    LantavoUser.IdComparer
                );
                
                // Active users are taken from the visible users, so a deleted user is never active
                // here even when its IsActive is true.
                var activeUsers = visibleUsers.Where(x => x.IsActive);
                
                result.ActiveUsersUpdated = ActiveUsers.UpdateCollectionFrom(
                    activeUsers,
                    LantavoUser.IdComparer
                );

                #endregion

                // Returning the result ends the dispatcher work; all events below are raised after
                // it.
                return result;
            });

            #region Event raising

            // Features, then roles, then users are reported, the same order in which they were
            // merged.
            if (useraccountingUserPartControllerDispatcherHelperResult.AvailableFeaturesUpdated)
            {
                OnAvailableFeaturesUpdatedSuccessfully();
            }

            if (useraccountingUserPartControllerDispatcherHelperResult.AvailableRolesUpdated)
            {
                OnAvailableRolesUpdatedSuccessfully();
            }

            // UsersUpdatedSuccessfully is raised at most once per pass, even when all, visible and
            // active users changed together.
            var anyUsersUpdated = false;

            // Each collection reports separately; the summary event below covers all three.
            if (useraccountingUserPartControllerDispatcherHelperResult.AllUsersUpdated)
            {
                OnAllUsersUpdatedSuccessfully();

                anyUsersUpdated = true;
            }

            if (useraccountingUserPartControllerDispatcherHelperResult.VisibleUsersUpdated)
            {
                OnVisibleUsersUpdatedSuccessfully();

                anyUsersUpdated = true;
            }

            if (useraccountingUserPartControllerDispatcherHelperResult.ActiveUsersUpdated)
            {
                OnActiveUsersUpdatedSuccessfully();

                anyUsersUpdated = true;
            }

            if (anyUsersUpdated)
            {
                // Raised after the three specific user events, so its listeners see those events
                // already delivered.
                OnUsersUpdatedSuccessfully();
            }

            #endregion

            // The fields are fetched only after the user events, so for a short time listeners see
            // updated users together with the previous fields.
            IEnumerable<LantavoAccountingFieldContainer> latestAccountingFields;

            if (isLoggedOn)
            {
                // A synchronous failure in the wrapper yields null, which is treated like a
                // logged-off run.
                latestAccountingFields = await GetAccountingFieldsAsync();
            }
            else
            {
                latestAccountingFields = null;
            }

            // A failed or logged-off fetch becomes an empty list, so every existing accounting
            // field is treated as removed.
            latestAccountingFields = latestAccountingFields ?? new List<LantavoAccountingFieldContainer>();

            // A second dispatcher call, separate from the user merge, because the field fetch
            // awaited in between must not run on the dispatcher.
            var useraccountingAccountingPartControllerDispatcherResult = await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                var result = new LantavoUserAccountingAccountingPartControllerDispatcherResult();

                #region Update accounting fields

                // Fields are matched by TagId; ToList materializes the removals before they are
                // taken out, so the collection is not changed while it is being enumerated.
                var removedAccountingFields = AccountingFields.Where(x => !latestAccountingFields.Any(y => y.TagId == x.TagId)).ToList();

                // Each removal sets the flag, so removing any field alone is enough to raise
                // AccountingFieldsUpdated.
                foreach (var accountingField in removedAccountingFields)
                {
                    AccountingFields.Remove(accountingField);

                    result.AccountingFieldsUpdated = true;
                }

                // Example: existing tags 1 and 2, latest tags 2 and 3; tag 1 was removed above,
                // tag 3 is added here and tag 2 is merged in place.
                foreach (var accountingField in latestAccountingFields)
                {
                    // If the latest list holds a TagId twice, the first copy is added or merged
                    // and the second then merges into that same container.
                    var accountingFieldContainer = AccountingFields.FirstOrDefault(x => x.TagId == accountingField.TagId);

                    if (accountingFieldContainer == null)
                    {
                        // The fetched instance itself joins the collection, so later refreshes
                        // merge into it.
                        AccountingFields.Add(accountingField);

                        result.AccountingFieldsUpdated = true;
                    }
                    else
                    {
                        // Existing containers are merged in place so bound references stay valid;
                        // new containers are added as fetched instances.
                        var accountingFieldContainerResult = accountingFieldContainer.Merge(accountingField);

                        // Merge results are kept so the per-container item events can be raised
                        // after the dispatcher call returns.
                        result.ContainerResults.Add(new Tuple<LantavoAccountingFieldContainer, LantavoAccountingFieldContainerMergeResult>(accountingFieldContainer, accountingFieldContainerResult));

                        // Keeps an earlier true; a single changed container is enough to raise the
                        // field event.
                        result.AccountingFieldsUpdated = result.AccountingFieldsUpdated || accountingFieldContainerResult.ContainerUpdated;
                    }
                }

                #endregion

                // Returning ends the dispatcher work; the container events are raised outside it.
                return result;
            });

            #region Process results

            #region Event raising

            var anyItemsUpdated = false;

            // Container item events are raised on the worker side, after the dispatcher call has
            // finished.
            foreach (var containerResult in useraccountingAccountingPartControllerDispatcherResult.ContainerResults)
            {
                if (containerResult.Item2.ItemsUpdated)
                {
                    // Called on the container instance that stays in AccountingFields, not on the
                    // fetched one.
                    containerResult.Item1.OnItemsUpdatedSuccessfully();

                    anyItemsUpdated = true;
                }

                if (containerResult.Item2.ActiveItemsUpdated)
                {
                    containerResult.Item1.OnActiveItemsUpdatedSuccessfully();

                    anyItemsUpdated = true;
                }
            }

            // The field-level event also fires when only the items inside a container changed, for
            // example a container whose item list changed while the set of tag ids stayed the
            // same.
            if (useraccountingAccountingPartControllerDispatcherResult.AccountingFieldsUpdated || anyItemsUpdated)
            {
                // Raised after the per-container events, so its listeners see item changes already
                // reported.
                OnAccountingFieldsUpdatedSuccessfully();
            }

            #endregion

            #region Update authentication if current user no longer valid

            // Authentication is cleared when logged off, or when the signed-in user is no longer
            // among the active users; anonymous authentication, with a null User, is kept here.
            if (!isLoggedOn)
            {
                // Clearing raises PropertyChanged, which removes ManualUser from the printing
                // modes.
                Authentication = null;
            }
            else
            {
                // An anonymous session has no User and is left alone by this check.
                if (Authentication?.User != null)
                {
                    // ActiveUsers was refreshed above, so a user deleted or deactivated on the
                    // server loses the session in the same run.
                    if (!ActiveUsers.Any(x => x.Id == Authentication.User.Id))
                    {
                        // No new login starts here; only the anonymous setting handled further
                        // below starts one.
                        Authentication = null;
                    }
                }
            }

            #endregion

            #endregion

            #region Get settings, update properties, dictionaries and accounting items

            // Stays null when logged off, so none of the settings below are touched and the last
            // received values remain in place.
            LantavoUserAccountingSetting latestAccountingSetting = null;

            if (isLoggedOn)
            {
                // Not wrapped in try, so a thrown or faulted call ends this run before the
                // settings, domain groups and export are processed.
                latestAccountingSetting = await CommunicationContext.ExecuteAsync(service => service.ServiceGetUserAccountingSetting(), "service.ServiceGetUserAccountingSetting()");
            }
            
            // Each setting is nullable; a null value means the server sent no value, and the
            // current value is kept.
            if (latestAccountingSetting != null)
            {
                // Each flag is copied only when present, and its setter raises PropertyChanged
                // only on a real change.
                if (latestAccountingSetting.ClearAccountingAfterSubmitPrint != null)
                {
                    ClearAccountingAfterSubmitPrint = latestAccountingSetting.ClearAccountingAfterSubmitPrint.Value;
                }

                if (latestAccountingSetting.ClearAccountingAfterSubmitCopy != null)
                {
                    ClearAccountingAfterSubmitCopy = latestAccountingSetting.ClearAccountingAfterSubmitCopy.Value;
                }

                if (latestAccountingSetting.ClearAccountingAfterSubmitScan != null)
                {
                    ClearAccountingAfterSubmitScan = latestAccountingSetting.ClearAccountingAfterSubmitScan.Value;
                }

                // Changing EnforceSecuredPrint raises PropertyChanged, and This_PropertyChanged
                // then recomputes the secure printing modes and the anonymous allowance.
                if (latestAccountingSetting.EnforceSecuredPrint != null)
                {
                    // Applied before the anonymous flag below, so the combined allowance already
                    // accounts for enforcement when the login path is chosen.
                    EnforceSecuredPrint = latestAccountingSetting.EnforceSecuredPrint.Value;
                }

                #region Domain server settings

                if (latestAccountingSetting.DomainServerPollingInterval != null)
                {
                    // A missing interval keeps the previous value; there is no default applied
                    // here.
                    DomainServerPollingInterval = latestAccountingSetting.DomainServerPollingInterval.Value;
                }

                if (latestAccountingSetting.DomainServerName != null)
                {
                    // A null name keeps the current one; an empty string replaces it.
                    DomainServerName = latestAccountingSetting.DomainServerName;
                }

                if (latestAccountingSetting.DomainContainer != null)
                {
                    DomainContainer = latestAccountingSetting.DomainContainer;
                }

                if (latestAccountingSetting.DomainUserName != null)
                {
                    DomainUserName = latestAccountingSetting.DomainUserName;
                }

                if (latestAccountingSetting.DomainPassword != null)
                {
                    // Stored as received; it is not encrypted with the master secret here, unlike
                    // the passwords sent by UpdateSetting and CheckDomainConnection.
                    DomainPassword = latestAccountingSetting.DomainPassword;
                }

                if (latestAccountingSetting.DomainAllowAuthenticateByCard != null)
                {
                    // Server-driven; a null value keeps the previous choice.
                    DomainAllowAuthenticateByCard = latestAccountingSetting.DomainAllowAuthenticateByCard.Value;
                }

                #endregion

                #region Domain Group to Role Dictionary

                // The dictionary is merged into the existing one, not assigned, so the lock keeps
                // guarding the same object.
                if (latestAccountingSetting.DomainGroupToRoleDictionary != null)
                {
                    var dictionaryChanged = false;

                    lock (_domainGroupToRoleDictionaryLock)
                    {
                        // The merge runs under the lock so that readers of the copying getter
                        // never see a half-merged dictionary; the event is raised outside the
                        // lock.
                        dictionaryChanged = _domainGroupToRoleDictionary.MergeDictionaries(latestAccountingSetting.DomainGroupToRoleDictionary);
                    }

                    // The flag is read after the lock is released, so handlers that read
                    // DomainGroupToRoleDictionary can take the lock themselves.
                    if (dictionaryChanged)
                    {
                        OnDomainGroupToRoleDictionaryUpdated();
                    }
                }

                #endregion

                #region Domain Attribute to property Dictionary

                // Handled the same way as the group-to-role dictionary, with its own lock and
                // event.
                if (latestAccountingSetting.DomainAttributeToPropertyDictionary != null)
                {
                    var dictionaryChanged = false;

                    lock (_domainAttributeToPropertyDictionaryLock)
                    {
                        dictionaryChanged = _domainAttributeToPropertyDictionary.MergeDictionaries(latestAccountingSetting.DomainAttributeToPropertyDictionary);
                    }

                    if (dictionaryChanged)
                    {
                        OnDomainAttributeToPropertyDictionaryUpdated();
                    }
                }

                #endregion

                #region Determine anonymous usage allowance

                // Only this setting can start a new login in this run; a server that omits it
                // leaves a cleared session without a login attempt.
                if (latestAccountingSetting.IsAnonymousUsageAllowed != null)
                {
                    // An anonymous session, meaning Authentication with no User, is dropped before
                    // the server flag is applied once the server forbids anonymous use.
                    if (!latestAccountingSetting.IsAnonymousUsageAllowed.Value && Authentication != null && Authentication.User == null)
                    {
                        // Clearing also recomputes the printing modes through
                        // This_PropertyChanged.
                        Authentication = null;
                    }

                    // This must precede TriggerAuthentication so that IsAnonymousUsageAllowed
                    // already reflects the new server flag when the login path is chosen.
                    IsAnonymousUsageAllowedByServer = latestAccountingSetting.IsAnonymousUsageAllowed.Value;

                    // With no session, this either logs in anonymously or raises
                    // UserAuthenticationRequired.
                    if (Authentication == null)
                        TriggerAuthentication();
                }

                #endregion
            }

            IEnumerable<string> latestDomainGroups;

            if (isLoggedOn)
            {
                // A synchronous failure in the wrapper gives null, which becomes an empty list
                // below.
                latestDomainGroups = await GetDomainGroupsAsync();
            }
            else
            {
                latestDomainGroups = null;
            }

            // After this line a logged-off run passes an empty list to UpdateFromList.
            latestDomainGroups = latestDomainGroups ?? new List<string>();

            if (latestDomainGroups != null)
            {
                // The change flag is read after the lock is released, so the event handlers can
                // read DomainGroups.
                var domainGroupsChanged = false;

                lock (_domainGroupsLock)
                {
                    // The update runs under the lock, and only a real change raises
                    // DomainGroupsUpdated.
                    domainGroupsChanged = _domainGroups.UpdateFromList(latestDomainGroups, StringComparer);
                }

                if (domainGroupsChanged)
                {
                    // Raised only after the stored list has been updated, so handlers see the new
                    // groups.
                    OnDomainGroupsUpdated();
                }
            }

            #endregion

            if(isLoggedOn)
            {
                // Runs only when logged on; latestAccountingSetting may still be null here if the
                // server returned none.
                WriteAccountingIfRequiredAsync(latestAccountingSetting, latestAccountingFields);
            }
        }

        /// <summary>
        /// Exports the settings and each latest accounting field through CommunicationContext; a
        /// failed write is only traced at debug level, and the loop moves on to the next field.
        /// </summary>
        private void WriteAccountingIfRequiredAsync(LantavoUserAccountingSetting latestAccountingSetting, IEnumerable<LantavoAccountingFieldContainer> latestAccountingFields)
        {
                // Additional condition: Doesn't work offline. Because protocol manager serves from different location here.
                if (ConnectionController.ClientType.HasFlag(LantavoClientTypes.PRINT_PROVIDER) && !CommunicationContext.ServerType.IsOffline())
                {
                    // WriteXmlFile returns a nullable value; only a missing value is treated as
                    // failure, and the value itself is not inspected.
                    if (!CommunicationContext.WriteXmlFile(latestAccountingSetting).HasValue)
                    {
                        LantavoTracer.TraceDebug("{0}: writing XML file not possible.", nameof(LantavoUserAccountingSetting));
                    }
                    // Uses the freshly fetched fields, not the merged AccountingFields collection.
                    foreach (var accountingField in latestAccountingFields)
                    {
                        // Each accounting field is written to a CSV file named after its TagId in
                        // invariant format, for example tag 3 gives "3".
                        if (!CommunicationContext.WriteCsvFile(LantavoNewToolsPortable.InvariantFormat("{0}",accountingField.TagId) , accountingField.Items).HasValue)
                        {
                            // The trace names the field by DisplayName and continues with the next
                            // one.
                            LantavoTracer.TraceDebug("{0}: writing XML file not possible for '{1}'.", nameof(LantavoAccountingItem), accountingField.DisplayName);
                        }
                    }
                }
        }

        /// <summary>
        /// Each of these four wrappers turns a synchronous exception into a completed task that
        /// holds null, and the workers replace null with an empty result.
        /// </summary>
        private Task<Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>> GetAvailableUsersRolesAndFeaturesAsync()
        {
            // These wrappers only catch exceptions thrown while starting the call; a task that
            // later faults is not caught here and propagates to the awaiting worker.
            try
            {
                return CommunicationContext.ExecuteAsync(service => service.ServiceGetAllUsersRolesAndFeatures(), "service.ServiceGetAllUsersRolesAndFeatures()");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);

                // The null result makes the main worker use empty users, roles and features, which
                // empties those collections.
                return LantavoTaskExtensions.CreateCompletedTask<Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>>(null);
            }
        }

        /// <summary>
        /// Feeds the domain group update; a null result becomes an empty list there.
        /// </summary>
        private Task<IEnumerable<string>> GetDomainGroupsAsync()
        {
            try
            {
                return CommunicationContext.ExecuteAsync(service => service.ServiceGetDomainGroups(), "service.ServiceGetDomainGroups()");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);

                return LantavoTaskExtensions.CreateCompletedTask<IEnumerable<string>>(null);
            }
        }

        /// <summary>
        /// Feeds the accounting field merge; a null result removes every existing field.
        /// </summary>
        private Task<IEnumerable<LantavoAccountingFieldContainer>> GetAccountingFieldsAsync()
        {
            try
            {
                return CommunicationContext.ExecuteAsync(service => service.ServiceGetAllAccountingFields(), "service.ServiceGetAllAccountingFields()");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);

                return LantavoTaskExtensions.CreateCompletedTask<IEnumerable<LantavoAccountingFieldContainer>>(null);
            }
        }

        /// <summary>
        /// Feeds the salt worker; a null result leaves an empty salt list.
        /// </summary>
        private Task<IEnumerable<byte[]>> GetSessionSaltsAsync()
        {
            try
            {
                return CommunicationContext.ExecuteAsync(service => service.ServiceGetSessionSalts(), "service.ServiceGetSessionSalts()");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);

                return LantavoTaskExtensions.CreateCompletedTask<IEnumerable<byte[]>>(null);
            }
        }

        /// <summary>
        /// Called only when Authentication is null, from the main refresh and from
        /// DisconnectCurrentUser, and only reads the combined allowance.
        /// </summary>
        private void TriggerAuthentication()
        {
            if (IsAnonymousUsageAllowed)
            {
                // The login runs later on the dispatcher, so Authentication is still null when
                // this returns.
                DoAnonymousLogin();
            }
            else
            {
                // No login is made; listeners of UserAuthenticationRequired are expected to call
                // AuthenticateUser with real credentials.
                OnUserAuthenticationRequired();
            }
        }

        /// <summary>
        /// Sends an empty credential through AuthenticateUser, whose result sets Authentication
        /// once the dispatcher runs it.
        /// </summary>
        private void DoAnonymousLogin()
        {
            // No fields are set on it, so it carries no user identity.
            var credentials = new LantavoCredential();

            // An empty credential is used for the anonymous login, which runs on the dispatcher
            // and is not awaited.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() => { AuthenticateUser(credentials); });
        }

        /// <summary>
        /// Clears the local session only; unlike DisconnectCurrentUser it neither ends the server
        /// session nor starts a new login.
        /// </summary>
        public void Reset()
        {
            Authentication = null;
        }

        #endregion

        #endregion

        #region ILantavoUserAccountingController

        /// <summary>
        /// Builds one batch of saved and deleted users and sends it in a single call. Example: save
        /// Ids 1 and 2, delete Ids 2 and 3; Ids 1 and 2 are sent as saved, Id 3 is sent flagged
        /// deleted.
        /// </summary>
        public void SaveOrDeleteUsers(IEnumerable<LantavoUser> itemsToBeSaved, IEnumerable<LantavoUser> itemsToBeDeleted, bool asynchronously)
        {
            var items = new List<LantavoUser>();

            if (itemsToBeSaved != null && itemsToBeSaved.Any())
            {
                // Null entries are dropped from both inputs.
                var list = itemsToBeSaved.Where(x => x != null).ToList();

                items.AddRange(list);
            }

            if (itemsToBeDeleted != null && itemsToBeDeleted.Any())
            {
                // Any item that is both saved and deleted, matched by Id, is only saved. Deleted
                // users are flagged and have their password cleared before being sent in the same
                // batch.
                var idsNotToBeDeleted = items.Select(x => x.Id).ToList();
                // The Id list is built from the saved items only, so Id 2 in the example is left
                // out of the deletions.
                var list = itemsToBeDeleted.Where(x => x != null && !idsNotToBeDeleted.Contains(x.Id)).ToList();

                foreach (var item in list)
                {
                    // The flags are set on the caller's objects, so the caller sees them changed
                    // after the call.
                    item.IsDeleted = true;
                    item.Password = null;
                }

                items.AddRange(list);
            }

            // Nothing is sent when both inputs are null, empty or contain only nulls.
            if (items.Any())
            {
                try
                {
                    // Failures are traced and not rethrown, so the caller gets no failure signal;
                    // asynchronously is passed to the service unchanged.
                    CommunicationContext.Execute(service => service.ServiceSaveUsers(items, asynchronously), "service.ServiceSaveUsers(items, asynchronously)");
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Batches saved and deleted roles like SaveOrDeleteUsers, except that roles are matched by
        /// DisplayName between the lists and deleted roles keep their other fields.
        /// </summary>
        public void SaveOrDeleteRoles(IEnumerable<LantavoRole> itemsToBeSaved, IEnumerable<LantavoRole> itemsToBeDeleted, bool asynchronously)
        {
            var items = new List<LantavoRole>();

            if (itemsToBeSaved != null && itemsToBeSaved.Any())
            {
                var list = itemsToBeSaved.Where(x => x != null).ToList();

                // A saved role that has the same DisplayName as a role being deleted takes over
                // that role's Id, so the deletion of that Id is then dropped and the server
                // updates the role instead of deleting it.
                if (itemsToBeDeleted != null)
                {
                    foreach (var item in list)
                    {
                        // Example: saving a new role "Admin" while deleting a role "Admin" with Id
                        // 7 gives the saved role Id 7, and the deletion of Id 7 is then dropped.
                        var deletedItem = itemsToBeDeleted.FirstOrDefault(x => x.DisplayName == item.DisplayName);

                        if (deletedItem != null)
                        {
                            // Writes into the caller's role object, so its Id stays changed after
                            // the call.
                            item.Id = deletedItem.Id;
                        }
                    }
                }

                items.AddRange(list);
            }

            if (itemsToBeDeleted != null && itemsToBeDeleted.Any())
            {
                var idsNotToBeDeleted = items.Select(x => x.Id).ToList();
                // Runs after the Id takeover above, so the reassigned Ids already block their
                // deletions.
                var list = itemsToBeDeleted.Where(x => x != null && !idsNotToBeDeleted.Contains(x.Id)).ToList();

                foreach (var item in list)
                {
                    // Unlike users and accounting items, deleted roles have no password to clear.
                    item.IsDeleted = true;
                }

                items.AddRange(list);
            }

            if (items.Any())
            {
                try
                {
                    CommunicationContext.Execute(service => service.ServiceSaveRoles(items, asynchronously), "service.ServiceSaveRoles(items, asynchronously)");
                }
                catch (Exception ex)
                {
                    // Failures are traced, not rethrown.
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Replaces the current session with the service reply; on any failure the session becomes
        /// null and null is returned.
        /// </summary>
        public LantavoAuthenticationContainer AuthenticateUser(LantavoCredential credentials)
        {
            #region Parameter validation

            // Throws before the current session is touched.
            if (credentials == null)
                throw new ArgumentNullException("credentials");

            #endregion

            try
            {
                // The password is encrypted into the credential object itself, which changes the
                // caller's instance.
                credentials.SetEncryptedPassword(_masterSecretEncryptionProvider);

                // The reply may itself be null, which also clears the session; each change of
                // reference raises PropertyChanged and updates the printing modes.
                Authentication = CommunicationContext.Execute(service => service.ServiceAuthenticateUser(credentials), "service.ServiceAuthenticateUser(credentials)");
            }
            catch (Exception ex)
            {
                // Any failure clears the current session and returns null.
                Authentication = null;

                LantavoTracer.TraceException(ex);
            }

            // Returns the property, so the caller gets the same instance the controller now holds.
            return Authentication;
        }

        public bool TryAuthenticateUser(LantavoCredential credentials, bool? isAnonymousUsageAllowed)
        {
            // True exactly when TryAuthenticateUser2 returns a Sid or "-1".
            return TryAuthenticateUser2(credentials, isAnonymousUsageAllowed) != null;
        }

        /// <summary>
        /// Returns the user's Sid on success, "-1" for anonymous success or for a user with no Sid,
        /// and null on failure. When isAnonymousUsageAllowed is null, the controller's own
        /// allowance decides.
        /// </summary>
        public string TryAuthenticateUser2(LantavoCredential credentials, bool? isAnonymousUsageAllowed)
        {
            #region Eval authentication data

            // Calling this with credentials replaces this controller's Authentication, and a
            // failed attempt clears it, even when the final result is an anonymous success.
            var isAuthenticated = false;
            LantavoAuthenticationContainer authentication = null;

            if (credentials != null)
            {
                authentication = AuthenticateUser(credentials);

                // A reply without a User does not count as a credential login and falls through to
                // the anonymous check.
                if (authentication?.User != null)
                {
                    isAuthenticated = true;
                    LantavoTracer.TraceInfo("Authentication succeeded. User: {0}." ,authentication.User.DisplayName);
                }
            }

            if (!isAuthenticated)
            {
                // An explicit false forbids the anonymous fallback even when the controller allows
                // it; an explicit true allows it even when the controller forbids it.
                if (isAnonymousUsageAllowed ?? IsAnonymousUsageAllowed)
                {
                    isAuthenticated = true;
                    LantavoTracer.TraceInfo("Authentication succeeded anonymously.");
                }
            }

            if (!isAuthenticated)
            {
                // Only the credential's Identifier is traced, and "null" when no credential was
                // given.
                LantavoTracer.TraceInfo("Authentication failed. Credentials: {0}." ,credentials == null ? "null" : credentials.Identifier);
            }
            #endregion

            // Example: a user with Sid "S1" gives "S1"; a user with a null Sid, or an anonymous
            // success, gives "-1"; failure gives null.
            return isAuthenticated ? (authentication?.User?.Sid ?? "-1") : null;
        }

        /// <summary>
        /// Ends the current session on the server and locally, then starts a new anonymous or
        /// interactive login.
        /// </summary>
        public void DisconnectCurrentUser()
        {
            // Before initialization this does nothing; afterwards the server session is ended, and
            // TriggerAuthentication starts a new anonymous or interactive login.
            if (IsInitialized && Authentication != null)
            {
                // Server failures are traced inside DisconnectUser, so the local session is
                // cleared whatever the service did.
                DisconnectUser(Authentication.AuthenticationToken);

                // Clearing before TriggerAuthentication lets an anonymous login start from an
                // empty session.
                Authentication = null;

                TriggerAuthentication();
            }
        }

        /// <summary>
        /// Failures are traced and not rethrown, so the caller cannot tell whether the server ended
        /// the session.
        /// </summary>
        public void DisconnectUser(Guid authenticationToken)
        {
            try
            {
                CommunicationContext.Execute(service => service.ServiceDisconnectUser(authenticationToken), "service.ServiceDisconnectUser(authenticationToken)");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Throws for a null role but only traces service failures.
        /// </summary>
        public void SaveRole(LantavoRole role)
        {
            #region Parameter Validation

            if (role == null)
                throw new ArgumentNullException("role");

            #endregion

            try
            {
                CommunicationContext.Execute(service => service.ServiceSaveRole(role), "service.ServiceSaveRole(role)");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Sends a single deletion straight to the service, without the batching of
        /// SaveOrDeleteRoles; service failures are traced.
        /// </summary>
        public void DeleteRole(LantavoRole role)
        {
            #region Parameter Validation

            if (role == null)
                throw new ArgumentNullException("role");

            #endregion

            try
            {
                CommunicationContext.Execute(service => service.ServiceDeleteRole(role), "service.ServiceDeleteRole(role)");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Encrypts the setting's password in place and sends it; a null setting throws, and other
        /// failures are only traced.
        /// </summary>
        public void UpdateSetting(LantavoUserAccountingSetting setting)
        {
            #region Parameter Validation

            if (setting == null)
                throw new ArgumentNullException("setting");

            #endregion

            try
            {
                // Changes the caller's setting object before the service call, so it stays
                // encrypted even if the call then fails.
                setting.SetEncryptedPassword(_masterSecretEncryptionProvider);

                CommunicationContext.Execute(service => service.ServiceUpdateAccountingSetting(setting), "service.ServiceUpdateAccountingSetting(setting)");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Batches accounting items like SaveOrDeleteUsers, with deleted items flagged and their
        /// Password cleared; tagId is passed to the service along with the batch.
        /// </summary>
        public void SaveOrDeleteAccountingItems(IEnumerable<LantavoAccountingItem> itemsToBeSaved, IEnumerable<LantavoAccountingItem> itemsToBeDeleted, int tagId, bool asynchronously)
        {
            var items = new List<LantavoAccountingItem>();

            if (itemsToBeSaved != null && itemsToBeSaved.Any())
            {
                var list = itemsToBeSaved.Where(x => x != null).ToList();

                items.AddRange(list);
            }

            if (itemsToBeDeleted != null && itemsToBeDeleted.Any())
            {
                var idsNotToBeDeleted = items.Select(x => x.Id).ToList();
                var list = itemsToBeDeleted.Where(x => x != null && !idsNotToBeDeleted.Contains(x.Id)).ToList();

                foreach(var item in list)
                {
                    // Changes the caller's objects, as in the user batch.
                    item.IsDeleted = true;
                    item.Password = null;
                }

                items.AddRange(list);
            }

            if (items.Any())
            {
                try
                {
                    CommunicationContext.Execute(service => service.ServiceSaveAccountingItems(items, tagId, asynchronously), "service.ServiceSaveAccountingItems(items, tagId, asynchronously)");
                }
                catch (Exception ex)
                {
                    // Failures are traced, not rethrown.
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Also used by the domain connection worker; a synchronous failure yields a completed
        /// Offline task instead of an exception.
        /// </summary>
        public Task<LantavoConnectionState> DomainConnectionStateAsync()
        {
            try
            {
                return CommunicationContext.ExecuteAsync(service => service.ServiceUserAccountingDomainConnectionState(), "service.ServiceUserAccountingDomainConnectionState()");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);

                return LantavoConnectionState.Offline.CreateCompletedTask();
            }
        }

        /// <summary>
        /// Encrypts the domain setting's password in place and asks the service to test the
        /// connection; a null setting throws, and any other failure returns false.
        /// </summary>
        public bool CheckDomainConnection(LantavoDomainSetting domainSetting)
        {
            #region Parameter Validation

            if (domainSetting == null)
                throw new ArgumentNullException("domainSetting");

            #endregion

            try
            {
                // The caller's domainSetting stays encrypted after the call.
                domainSetting.EncryptPassword(_masterSecretEncryptionProvider);

                return CommunicationContext.Execute(service => service.ServiceUserAccountingCheckDomainConnection(domainSetting), "service.ServiceUserAccountingCheckDomainConnection(domainSetting)");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);

                return false;
            }
        }

        /// <summary>
        /// Authenticates an accounting item, not a user; Authentication is left untouched, and any
        /// failure returns null.
        /// </summary>
        public LantavoAccountingItem AuthenticateAccountingItem(LantavoCredential credentials)
        {
            #region Parameter Validation

            if (credentials == null)
                throw new ArgumentNullException("credentials");

            #endregion

            try
            {
                credentials.SetEncryptedPassword(_masterSecretEncryptionProvider);

                // Like AuthenticateUser, the password has already been encrypted into the caller's
                // credential by this point.
                return CommunicationContext.Execute(service => service.ServiceAuthenticateAccountingItem(credentials), "service.ServiceAuthenticateAccountingItem(credentials)");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);

                return null;
            }
        }

        /// <summary>
        /// An unknown tag is invalid. Predefined restrictions accept any value when the field has
        /// no items; otherwise the value must match an item's DisplayName exactly, including case.
        /// </summary>
        public bool AccountingValueValid(string value, int tagId)
        {
            // Before the first refresh AccountingFields is empty, so every tag counts as unknown
            // and the check returns false.
            var container = AccountingFields.FirstOrDefault(x => x.TagId == tagId);

            if (container == null)
            {
                return false;
            }

            switch (container.Restriction)
            {
                // These restrictions accept anything, including null.
                case LantavoAccountingFieldRestriction.None:
                case LantavoAccountingFieldRestriction.Optionally:

                    return true;

                case LantavoAccountingFieldRestriction.NonEmpty:

                    // Example: null, "" and "  " fail; "x" passes.
                    return !string.IsNullOrWhiteSpace(value);

                case LantavoAccountingFieldRestriction.PreDefinedNotEmpty:
                case LantavoAccountingFieldRestriction.PreDefinedEmpty:

                    // Example: items "A" and "B"; "A" passes and "a" fails; with no items any
                    // value passes, null included.
                    return !container.Items.Any() || container.Items.FirstOrDefault(x => x.DisplayName == value) != null;

                default:

                    // An unhandled restriction value is traced as an error and treated as invalid.
                    LantavoTracer.TraceError("Invalid accounting field restriction {0}", container.Restriction);

                    return false;
            }
        }

        #region Session salts

        /// <summary>
        /// Raised after every salt refresh, including refreshes that left the salts unchanged.
        /// </summary>
        public event EventHandler<EventArgs> SessionSaltChanged;

        private void OnSessionSaltChanged()
        {
            SessionSaltChanged.Raise(this, EventArgs.Empty);
        }

        #endregion

        #endregion

        #region ILantavoSecurePrintingValidationProvider

        /// <summary>
        /// Before the first salt refresh, and for a null argument, the result is false.
        /// </summary>
        public bool IsSessionSaltValid(byte[] sessionSalt)
        {
            // SessionSalts takes the same lock again; C# lock is re-entrant on the same thread, so
            // this does not block.
            lock(SessionSaltLock)
            {
                if (SessionSalts != null && sessionSalt != null)
                {
                    // Salts are compared by content, not by reference.
                    return SessionSalts.FirstOrDefault(x => x.SequenceEqual(sessionSalt)) != null;
                }

                // An empty salt list reaches the lookup and returns false as well.
                return false;
            }
        }

        /// <summary>
        /// Searches only non-deleted users and returns the first Sid match, or null when none
        /// matches.
        /// </summary>
        public LantavoUser GetUserBySid(string userSid)
        {
            return VisibleUsers.FirstOrDefault(x => x.Sid == userSid);
        }

        #endregion

        #region ILantavoAccountingValidationProvider

        /// <summary>
        /// Deferred: each enumeration builds new tags from AccountingFields at that moment, not at
        /// the time the property was read.
        /// </summary>
        public IEnumerable<LantavoAccountingTag> Tags => AccountingFields.Select(x => new LantavoAccountingTag { Id = x.TagId, DisplayName = x.DisplayName });

        #endregion

        #region ILantavoChangingSessionSalt

        /// <summary>
        /// Returns a copy of the first stored salt; the salts are used in the order the service
        /// returned them.
        /// </summary>
        public byte[] GetActualSalt()
        {
            lock(SessionSaltLock)
            {
                // A copy of the first salt is returned, so callers cannot modify the stored array;
                // the result is null when there are no salts.
                return (_sessionSalts?.FirstOrDefault())?.Clone() as byte[];
            }
        }
        
        /// <summary>
        /// Empty body, so calling it has no effect.
        /// </summary>
        public void FinalSalt()
        {
        }

        #endregion
    }
}
