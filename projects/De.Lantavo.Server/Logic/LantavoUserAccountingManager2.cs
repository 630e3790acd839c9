/*
 * Extends the local user accounting manager with users taken from a directory domain through a
 * LantavoUserDomainProvider. A one-shot timer, restarted after each run, rebuilds a cached list of
 * domain users from directory principals. Each principal becomes a user only when one of its
 * groups maps to an existing role. User queries first ask the base class, then merge in cached
 * domain users that don't clash by display name. Authentication of non-local users goes to the
 * directory, by password or by a card-number attribute. Three locks are used: one guards the
 * cache, one serialises updates with timer reconfiguration, and the provider's SyncLock guards its
 * principal lists.
 */
using De.DorraRo;
using De.DorraRo.Crypto;
using De.DorraRo.Model;
using Ninject;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using System.Timers;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// Local users always come from the base class; domain users live only in the in-memory cache
    /// and are never written back by SaveUsers.
    /// </summary>
    public sealed class LantavoUserAccountingManager2 : LantavoUserAccountingManager, ILantavoUserAccountingManager, ILantavoUserAccountingProvider
    {
        private const string ACCOUNTING_DOMAIN_HELPER_FILE = "accounting_domain_helper.xml";

        /// <summary>
        /// Fallback interval of 3,600,000 ms, used whenever ServerPollingInterval is zero or
        /// negative.
        /// </summary>
        private const int UPDATE_DOMAIN_USERS_TIMER_INTERVAL = ((int) 1000) * 60 * 60; // 1h, will be overridden by settings

        private readonly LantavoUserDomainProvider _userDomainProvider;

        private readonly ILantavoAuthorizationService _authorizationService;

        public LantavoDomainSetting DomainSetting => Data.DomainSetting;

        public override LantavoConnectionState ConnectionState => _userDomainProvider.ConnectionState;

        /// <summary>
        /// Cache of users built from the directory, merged in place by UpdateDomainUsersInternal;
        /// every read and write holds _domainUsersLock.
        /// </summary>
        private readonly List<LantavoUser> _domainUsers = new List<LantavoUser>();
        private readonly object _domainUsersLock = new object();
        /// <summary>
        /// AutoReset is false, so each Start yields at most one Elapsed, and UpdateDomainUsers
        /// decides whether to start it again.
        /// </summary>
        private readonly Timer _updateDomainUsersTimer = new Timer();
        /// <summary>
        /// Serialises domain-user updates (timer, setting changes) with interval changes and with
        /// disposal of the timer.
        /// </summary>
        private readonly object _updateDomainUserTimerLock = new object();

        [Inject]
        [LantavoTraceEntryExit]
        public LantavoUserAccountingManager2(ILantavoSettingManager settingManager, ILantavoSessionManager sessionManager, ILantavoProviders providers, ILantavoAuthorizationService authorizationService)
            : base(settingManager, sessionManager, providers)
        {
            _authorizationService = authorizationService;
            // ConnectionStateChanged is handed over as a callback; it broadcasts a SettingsDomain
            // change to all clients.
            _userDomainProvider = new LantavoUserDomainProvider(Data.DomainSetting, ConnectionStateChanged);

            // With a one-shot timer, a refresh that runs longer than the interval cannot overlap
            // with the next tick.
            _updateDomainUsersTimer.AutoReset = false;
            // The timer is not started here; the first UpdateDomainUsers during Initialize starts
            // it if the domain setting is valid.
            _updateDomainUsersTimer.Interval = Data.DomainSetting.ServerPollingInterval > 0 ? Data.DomainSetting.ServerPollingInterval : UPDATE_DOMAIN_USERS_TIMER_INTERVAL;
            _updateDomainUsersTimer.Elapsed += UpdateDomainUsersTimer_Elapsed;
        }

        [LantavoTraceEntryExit]
        public override void Initialize()
        {
            Initialize(false);
        }

        [LantavoTraceEntryExit]
        protected override void Initialize(bool derived)
        {
            // Passes true, matching the pattern here where only the call with derived false sets
            // Initialized.
            base.Initialize(true);

            // If provider initialization or the first update throws, the exception is only traced,
            // the PropertyChanged handler is not attached, and Initialized is still set when
            // derived is false.
            try
            {
                _userDomainProvider.Initialize();

                UpdateDomainUsers();

                Data.DomainSetting.PropertyChanged += Data_DomainSetting_PropertyChanged;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            if (!derived)
            {
                Initialized = true;
            }
        }

        [LantavoTraceEntryExit]
        private void Data_DomainSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Setting changes arriving after disposal are ignored, so a disposed timer is never
            // touched.
            if (Disposed) return;

            try
            {
                switch (e.PropertyName)
                {
                    case nameof(LantavoDomainSetting.ServerPollingInterval):
                    {
                        // Holding the update lock keeps the interval from changing while a
                        // timer-driven refresh is running.
                        lock (_updateDomainUserTimerLock)
                        {
                            _updateDomainUsersTimer.Stop();
                            LantavoTracer.TraceInfo("Timer stopped.");

                            // For example, a setting of 300000 gives a five-minute poll, while 0
                            // falls back to one hour.
                            _updateDomainUsersTimer.Interval = Data.DomainSetting.ServerPollingInterval > 0 ? Data.DomainSetting.ServerPollingInterval : UPDATE_DOMAIN_USERS_TIMER_INTERVAL;

                            // With an invalid setting the timer stays stopped until a later update
                            // or setting change finds it valid.
                            if (DomainSetting.IsValid())
                            {
                                _updateDomainUsersTimer.Start();
                                LantavoTracer.TraceInfo("Timer started.");
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }
        
        [LantavoTraceEntryExit]
        private void UpdateDomainUsersTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Disposed) return;

            try
            {
                // Elapsed runs on a thread-pool thread, so the lock keeps it from running
                // alongside a setting-driven refresh.
                lock (_updateDomainUserTimerLock)
                {
                    UpdateDomainUsers();
                }

                // Sent after every timer refresh, even when nothing changed;
                // UpdateDomainUsersInternal sends its own notice only on an actual change.
                SessionManager.AddChangeInfoToAllClients(LantavoChanges.Users);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Static check usable without an instance; it sets the decryption provider on the passed
        /// setting before asking the domain provider.
        /// </summary>
        public static bool CheckDomainConnection(LantavoDomainSetting domainSetting, ILantavoMasterSecretDecryptionProvider masterSecretDecryptionProvider)
        {
            if (domainSetting == null)
            {
                throw new ArgumentNullException(nameof(domainSetting));
            }

            domainSetting.MasterSecretDecryptionProvider = masterSecretDecryptionProvider ?? throw new ArgumentNullException(nameof(masterSecretDecryptionProvider));

            return LantavoUserDomainProvider.CheckDomainConnection(domainSetting);
        }

        /// <summary>
        /// A null or non-local user from the base lookup is replaced by a fresh directory lookup.
        /// That result is null when the provider is inactive, the principal is not found, or the
        /// principal maps to no role.
        /// </summary>
        public override LantavoUser GetUserByName(string userName)
        {
            if (userName == null)
            {
                throw new ArgumentNullException(nameof(userName));
            }

            var user = base.GetUserByName(userName);

            if (user == null || !user.IsLocal)
            {
                user = GetUserDirectlyFromDirectoryService(userName);
            }

            return user;
        }

        /// <summary>
        /// Authenticates the user of the credentials for the session: the container holds the user,
        /// the claims of its features and the claim of the session token; null when the user is refused.
        /// Credentials without an identifier ask for the anonymous session (no user, the features of the
        /// anonymous role), which only a server that allows anonymous usage gives.
        /// </summary>
        public LantavoAuthenticationContainer AuthenticateUser(LantavoCredential credentials, LantavoSessionInfo session)
        {
            var user = GetAuthenticatedUser(credentials);
            var anonymousRole = user == null && string.IsNullOrEmpty(credentials.Identifier) && Data.IsAnonymousUsageAllowed ? LoadAnonymousRole() : null;
            if (user == null && anonymousRole == null)
            {
                return null;
            }

            // For the anonymous session the user is null, so the token is registered without a
            // user and the claims come from the anonymous role.
            var token = session.AddAuthentication(user);
            var claims = (user != null ? _authorizationService.AuthorizeFeaturesFor(user) : _authorizationService.AuthorizeFeaturesFor(anonymousRole)).ToList();
            claims.Add(new LantavoClaim(LantavoClaim.AuthenticationClaimType, token.ToString(), "Possess"));
            return new LantavoAuthenticationContainer(user, claims);
        }

        /// <summary>
        /// Local users go to the base check. Domain users must first match their DisplayName (the
        /// SAM account name) to the identifier, ignoring case, then pass either the card check or
        /// the directory password check.
        /// </summary>
        public override bool AuthenticateUser(LantavoUser user, ILantavoCredential credential)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            var result = false;

            if (!user.IsLocal)
            {
                if (user.DisplayName.Equals(credential.Identifier, StringComparison.OrdinalIgnoreCase))
                {
                    // The card path needs both the user's flag and a hardware-token credential;
                    // otherwise, even for card-enabled users, the password is checked against the
                    // directory.
                    if (user.AllowAuthenticateByCard && credential.PasswordIsHardwareToken)
                    {
                        var userPrincipal = _userDomainProvider.GetUserPrincipalDirectlyFromDirectoryService(credential.Identifier);

                        if (userPrincipal != null)
                        {
                            var cardNumber = GetCardNumber(userPrincipal);

                            if (cardNumber != null)
                            {
                                // Ordinal, case-sensitive comparison of the supplied token with
                                // the attribute value read live from the directory, not the cached
                                // CardNumber.
                                result = credential.Password == cardNumber;
                            }
                        }
                    }
                    else
                    {
                        // An identifier that doesn't match DisplayName never reaches here, and
                        // result stays false.
                        result = _userDomainProvider.CheckCredential(credential.Identifier, credential.Password);
                    }
                }
            }
            else
            {
                result = base.AuthenticateUser(user, credential);
            }

            return result;
        }

        /// <summary>
        /// Returns null, with a trace, for a disabled or expired account, a non-account SID, an id
        /// outside the accepted range, or a principal without a mapped role. Batch callers pass
        /// rolesFeatures once to avoid reloading roles per principal.
        /// </summary>
        public LantavoUser CreateUserFromDomain(UserPrincipal userPrincipal, Tuple<IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> rolesFeatures)
        {
            if (userPrincipal == null)
            {
                throw new ArgumentNullException(nameof(userPrincipal));
            }

            if (userPrincipal.Sid == null)
            {
                throw new ArgumentException(@"SID is null", nameof(userPrincipal));
            }

            LantavoUser result = null;

            // An unknown enabled state counts as enabled.
            if (!userPrincipal.Enabled.HasValue || userPrincipal.Enabled.Value)
            {
                // No expiration date means the account never expires; a date equal to now still
                // counts as valid.
                if (!userPrincipal.AccountExpirationDate.HasValue || userPrincipal.AccountExpirationDate.Value >= DateTime.Now)
                {
                    if (userPrincipal.Sid.IsAccountSid())
                    {
						// The relative id against the provider's BaseSid becomes the user's Id,
						// which the cache merge and duplicate check key on.
						int id = userPrincipal.Sid.GetRelativeIdFromSid(_userDomainProvider.BaseSid);

                        // Both ends are excluded: an id of 1105 passes, while 0 or int.MaxValue is
                        // rejected with a warning.
                        if (id > 0 && id < int.MaxValue)
                        {
                            var userGroups = _userDomainProvider.GetUserGroups(userPrincipal);

                            // A user with no groups, or whose groups map to no existing role by
                            // display name (ignoring case), gets no LantavoUser, so only users
                            // with at least one mapped role are returned.
                            if (userGroups != null && userGroups.Any())
                            {
                                // Only loaded here when a single principal is being converted
                                // without a prepared role set.
                                if (rolesFeatures == null)
                                {
                                    rolesFeatures = GetAllRolesAndFeatures();
                                }

                                var roles = new List<LantavoRole>();

                                foreach (var userGroup in userGroups)
                                {
                                    var roleName = _userDomainProvider.GetRoleNameFromGroupPrincipalName(userGroup);
                                    if (roleName != null)
                                    {
                                        // Groups map to roles by name, ignoring case; a group
                                        // whose mapped name is "Admins" matches a role displayed
                                        // as "admins", and the first such role is taken.
                                        var role = rolesFeatures.Item1.FirstOrDefault(x => roleName.Equals(x.DisplayName, StringComparison.OrdinalIgnoreCase));

                                        if (role != null)
                                        {
                                            LantavoTracer.TraceInfo("Role found for user '{0}' from group: '{1}'->'{2}'", userPrincipal.SamAccountName, userGroup.SamAccountName, roleName);

                                            // Reference comparison, so two groups mapped to the
                                            // same role add it once.
                                            if (!roles.Exists(x => x == role))
                                            {
                                                roles.Add(role);
                                            }
                                        }
                                    }
                                }

                                if (roles.Any())
                                {
                                    var firstAndLastName = userPrincipal.Name.NameToFirstAndLastName();

                                    // DisplayName is the SAM account name, which authentication
                                    // and display-name deduplication both compare against.
                                    result = new LantavoUser
                                    {
                                        Id = id,
                                        Sid = userPrincipal.Sid.Value,
                                        IsActive = true,
                                        FirstName = firstAndLastName.Item1,
                                        LastName = firstAndLastName.Item2,
                                        DisplayName = userPrincipal.SamAccountName,
                                        Email = userPrincipal.EmailAddress,
                                        DistinguishedName = userPrincipal.DistinguishedName
                                    };

                                    foreach (var role in roles)
                                    {
                                        result.Roles.Add(role);
                                    }

                                    // Failing to read extra attributes is traced only; the user is
                                    // still returned, just without card data.
                                    try
                                    {
                                        AddAttributesToUser(userPrincipal, result);
                                    }
                                    catch (Exception exception)
                                    {
                                        LantavoTracer.TraceExceptionMessageAndType(exception);
                                    }
                                }
                                else
                                {
                                    LantavoTracer.TraceInfo("No roles found for user '{0}'", userPrincipal.SamAccountName);
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceInfo("No group-principals found for user '{0}'", userPrincipal.SamAccountName);
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning($"SID: SubId {id} is not in range ]{0}..{int.MaxValue}[", 0);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("SID represents not a valid Windows account SID");
                    }
                }
                else
                {
                    LantavoTracer.TraceInfo("User '{0}' has an expired account", userPrincipal.SamAccountName);
                }
            }
            else
            {
                LantavoTracer.TraceInfo("User '{0}' has an expired account", userPrincipal.SamAccountName);
            }

            return result;
        }

        [LantavoTraceEntryExit]
        public override Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> GetAllUsersRolesAndFeatures()
        {
            // Domain users are appended in place to the list the base returned, so the tuple
            // carries both; a local user with the same display name, ignoring case, hides the
            // domain one.
            var allRows = base.GetAllUsersRolesAndFeatures();

            AddUniqueDomainUsers(allRows.Item1 as IList<LantavoUser>, null);

            return allRows;
        }

        [LantavoTraceEntryExit]
        public override IEnumerable<LantavoUser> GetUsers(Expression<Func<LantavoUser, bool>> predicate)
        {
            // The same predicate is compiled and applied to the cached domain users before they
            // are merged into the base result.
            var items = base.GetUsers(predicate);

            AddUniqueDomainUsers(items as IList<LantavoUser>, predicate);

            return items;
        }

        public override LantavoUser GetUserBySid(string userSid)
        {
            // Only consults the cache when no local user has this SID; the SID comparison is
            // exact.
            var user = base.GetUserBySid(userSid);

            if (user == null)
            {
                var users = new List<LantavoUser>();

                AddUniqueDomainUsers(users, x => x.Sid == userSid);

                user = users.FirstOrDefault();
            }

            return user;
        }

        [LantavoTraceEntryExit]
        public override LantavoUser GetFirstUser(Expression<Func<LantavoUser, bool>> predicate)
        {
            // A local match always takes precedence; the cache is searched only when the base
            // finds nothing.
            var user = base.GetFirstUser(predicate);

            if (user == null)
            {
                var users = new List<LantavoUser>();

                AddUniqueDomainUsers(users, predicate);

                user = users.FirstOrDefault();
            }

            return user;
        }

        [LantavoTraceEntryExit]
        public override void SaveUsers(IEnumerable<LantavoUser> items)
        {
            SaveUsers(items, false);
        }

        /// <summary>
        /// Splits the input by IsLocal: local users are saved by the base, and domain users only
        /// make the result true. A Users change is broadcast even for null or empty input.
        /// </summary>
        [LantavoTraceEntryExit]
        public override bool SaveUsers(IEnumerable<LantavoUser> items, bool derived)
        {
            var result = false;

            if (items != null && items.Any())
            {
                result |= base.SaveUsers(items.Where(x => x.IsLocal), true);
                result |= SaveDomainUsers(items.Where(x => !x.IsLocal));
            }

            SessionManager.AddChangeInfoToAllClients(LantavoChanges.Users);

            return result;
        }

        /// <summary>
        /// Copies group names under the provider lock, so callers get a snapshot unaffected by
        /// later list refreshes.
        /// </summary>
        public IEnumerable<string> GetDomainGroups()
        {
            var result = new List<string>();

            lock (_userDomainProvider.SyncLock)
            {
                foreach (var groupPrincipal in _userDomainProvider.Groups)
                {
                    result.Add(groupPrincipal.SamAccountName);
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the cache under the update lock, which also restarts the timer if the new
        /// setting is valid.
        /// </summary>
        [LantavoTraceEntryExit]
        protected override void HandleDomainSettingChanged()
        {
            if (Disposed) return;

            try
            {
                lock (_updateDomainUserTimerLock)
                {
                    UpdateDomainUsers();
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Returns all mapped directory attribute names, or null when no mapping is configured.
        /// </summary>
        private string[] GetRequestedAttributeNames()
        {
            string[] result = null;

            var attributes = DomainSetting.AttributeToPropertyDictionary;

            if ((attributes != null) && attributes.Any())
            {
                result = attributes.GetKeys().ToArray();

                // Fewer distinct values than keys means two attributes feed one property; for
                // example, two attributes both mapped to CardNumber give 2 keys and 1 value, and a
                // warning.
                var differentValues = attributes.Select(kv => kv.Value).Distinct().Count();

                if (result.Length != differentValues)
                {
                    LantavoTracer.TraceWarning("Unexpected content of {0}. {1} keys found and {2} different values found",
                        nameof(LantavoDomainSetting.AttributeToPropertyDictionary),
                        result.Length,
                        differentValues);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when no attribute maps to CardNumber; the value comparison is ordinal and
        /// case-sensitive.
        /// </summary>
        private string GetRequestedAttributeNameOfCardNumber()
        {
            string result = null;

            var attributes = DomainSetting.AttributeToPropertyDictionary;

            if ((attributes != null) && attributes.Any())
            {
                var keyValues = attributes.Where(x => x.Value.Equals(nameof(LantavoUser.CardNumber))).ToArray();

                if (keyValues.Length > 1)
                {
                    LantavoTracer.TraceWarning("Multiple attributes found for {0}, use first entry", nameof(LantavoUser.CardNumber));
                }

                if (keyValues.Length > 0)
                {
                    result = keyValues[0].Key;
                }
            }

            return result;
        }

        /// <summary>
        /// Requests every mapped attribute, but only the one mapped to CardNumber is applied;
        /// values are looked up by upper-invariant name.
        /// </summary>
        private void AddAttributesToUser(UserPrincipal userPrincipal, LantavoUser user)
        {
            var attributeNames = GetRequestedAttributeNames();

            if (attributeNames != null && attributeNames.Any())
            {
                var attributes = LantavoUserDomainProvider.GetAttributesString(userPrincipal, attributeNames);

                if (attributes.Any())
                {
                    var attributeNamesToProperyNamesMap = DomainSetting.AttributeToPropertyDictionary;

                    foreach (var attributeName in attributeNames)
                    {
                        if (attributes.TryGetValue(attributeName.ToUpperInvariant(), out var attributeValue))
                        {
                            var propertyName = attributeNamesToProperyNamesMap[attributeName];

                            if (propertyName == nameof(LantavoUser.CardNumber))
                            {
                                user.CardNumber = attributeValue;
                                // The card login flag is copied from the domain setting only when
                                // a card attribute value was found for this user.
                                user.AllowAuthenticateByCard = DomainSetting.AllowAuthenticateByCard;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the card-number attribute live from the directory for the given principal; null
        /// when no value is returned.
        /// </summary>
        private string GetCardNumber(UserPrincipal userPrincipal)
        {
            string result = null;

            var attributeName = GetRequestedAttributeNameOfCardNumber();

            var attributes = LantavoUserDomainProvider.GetAttributesString(userPrincipal, new[] { attributeName });

            if (attributes.Any())
            {
                if (attributes.TryGetValue(attributeName.ToUpperInvariant(), out var attribute))
                {
                    result = attribute;
                }
            }

            return result;
        }

        private void ConnectionStateChanged()
        {
            SessionManager.AddChangeInfoToAllClients(LantavoChanges.SettingsDomain);
        }

        /// <summary>
        /// The timer is stopped first so no tick fires during the refresh. The finally block
        /// restarts it when the setting is valid, even if the refresh threw, so polling continues.
        /// </summary>
        private void UpdateDomainUsers()
        {
            LantavoTracer.TraceInfo("Domain-user-list updating.");

            _updateDomainUsersTimer.Stop();
            LantavoTracer.TraceInfo("Timer stopped.");

            try
            {
                UpdateDomainUsersInternal();
                LantavoTracer.TraceInfo("Domain-user-list updated.");
            }
            finally
            {
                if (DomainSetting.IsValid())
                {
                    _updateDomainUsersTimer.Start();
                    LantavoTracer.TraceInfo("Timer started.");
                }

                LantavoTracer.TraceInfo("Domain-user-list updated.");
            }
        }

        /// <summary>
        /// Refreshes the provider lists, builds a complete new user list, then merges it into the
        /// cache by id, copying content into matched entries.
        /// </summary>
        private void UpdateDomainUsersInternal()
        {
            _userDomainProvider.UpdateLists();

            var domainUsers = new List<LantavoUser>();

            lock (_userDomainProvider.SyncLock)
            {
                GetAllDomainUsers(domainUsers);
            }

            // The new list is built before this lock is taken, so readers of the cache are blocked
            // only for the merge.
            lock (_domainUsersLock)
            {
                // A Users change goes to clients only when the merge reports that something
                // changed.
                if (_domainUsers.UpdateFromList(domainUsers, LantavoUser.IdComparer, (oldItem, newItem) => oldItem.CopyContentFrom(newItem, false, false)))
                {
                    SessionManager.AddChangeInfoToAllClients(LantavoChanges.Users);
                }
            }
        }

        /// <summary>
        /// Reports true for any non-empty input, but nothing is stored for domain users.
        /// </summary>
        private static bool SaveDomainUsers(IEnumerable<LantavoUser> items)
        {
            var result = false;

            if (items != null && items.Any())
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// The lock must cover the whole loop, because Where is lazy and evaluates against the live
        /// cache.
        /// </summary>
        private void AddUniqueDomainUsers(IList<LantavoUser> users, Expression<Func<LantavoUser, bool>> predicate)
        {
            lock (_domainUsersLock)
            {
                var domainUsers = predicate != null
                    ? _domainUsers.Where(predicate.Compile())
                    : _domainUsers;

                foreach (var domainUser in domainUsers)
                {
                    AddUniqueDomainUser(users, domainUser);
                }
            }
        }

        /// <summary>
        /// Existing entries win; a domain user is added only if no entry has the same display name,
        /// ignoring case.
        /// </summary>
        private static void AddUniqueDomainUser(IList<LantavoUser> users, LantavoUser domainUser)
        {
            var existingUser = users.FirstOrDefault(x => domainUser.DisplayName.Equals(x.DisplayName, StringComparison.OrdinalIgnoreCase));

            if (existingUser == null)
            {
                users.Add(domainUser);
            }
        }

        /// <summary>
        /// An inactive provider yields an empty list. Roles are loaded once and shared across all
        /// principals.
        /// </summary>
        private void GetAllDomainUsers(List<LantavoUser> domainUsers)
        {
            if (!_userDomainProvider.IsActive) return;

            var rolesFeatures = GetAllRolesAndFeatures();

            lock (_userDomainProvider.SyncLock)
            {
                foreach (var userPrincipal in _userDomainProvider.Users)
                {
                    var user = CreateUserFromDomain(userPrincipal, rolesFeatures);

                    if (user != null)
                    {
                        // When two principals produce the same id, the first is kept and the later
                        // one only triggers a warning.
                        if (!domainUsers.Any(x => x.Id == user.Id))
                        {
                            domainUsers.Add(user);
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("UserID={0} of '{1}' already in list", user.Id, user.DisplayName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bypasses the cache and converts one principal from the directory; SyncLock is held so
        /// provider lists don't change during the lookup.
        /// </summary>
        private LantavoUser GetUserDirectlyFromDirectoryService(string userName)
        {
            LantavoUser result = null;

            if (!_userDomainProvider.IsActive) return result;

            var rolesFeatures = GetAllRolesAndFeatures();

            lock (_userDomainProvider.SyncLock)
            {
                var userPrincipal = _userDomainProvider.GetUserPrincipalDirectlyFromDirectoryService(userName);

                if (userPrincipal != null)
                {
                    result = CreateUserFromDomain(userPrincipal, rolesFeatures);
                }
            }

            return result;
        }

        /// <summary>
        /// Teardown order: timer, then the setting handler, then the provider, and finally the base
        /// class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    // Taking the update lock waits for a running refresh to finish before the
                    // timer is detached and disposed.
                    lock (_updateDomainUserTimerLock)
                    {
                        if (_updateDomainUsersTimer != null)
                        {
                            _updateDomainUsersTimer.Elapsed -= UpdateDomainUsersTimer_Elapsed;
                            _updateDomainUsersTimer.Dispose();
                        }
                    }

                    if (Data?.DomainSetting != null)
                    {
                        Data.DomainSetting.PropertyChanged -= Data_DomainSetting_PropertyChanged;
                    }

                    if (_userDomainProvider != null)
                    {
                        _userDomainProvider.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }
    }
}
