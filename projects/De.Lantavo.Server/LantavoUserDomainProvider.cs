/*
 * Keeps one connection to a directory domain through System.DirectoryServices.AccountManagement,
 * caches every user and group principal found there, and offers lookups, credential checks and
 * edits on those accounts. Initialize opens the connection from the domain settings, trying SSL,
 * plain or SSL-then-plain, and subscribes to setting changes, which force a reconnect and reload.
 * UpdateLists fills both caches with a wildcard search. Edits find their target in the caches by
 * name, save it to the directory, then reload both caches, which disposes every principal handed
 * out before. All shared state sits behind SyncLock, and ConnectionState changes are reported
 * through the constructor's callback.
 */
namespace De.Lantavo.Server
{
    using De.DorraRo;
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.DirectoryServices.AccountManagement;
    using System.Linq;
    using System.Security.Authentication;
    using System.Security.Principal;
    using System.Text;

    /// <summary>
    /// The provider owns the cached principals and the principal context. Callers get principals
    /// from Users, Groups and the lookup methods, but a later reload or Dispose disposes the cached
    /// ones under them.
    /// </summary>
    public sealed class LantavoUserDomainProvider : ILantavoUserDomainProvider, IDisposable
    {
        /// <summary>
        /// Every lookup by name in the caches uses this comparison, so "Admins" and "ADMINS" find
        /// the same principal, independent of culture.
        /// </summary>
        private const StringComparison NAME_COMPARISON = StringComparison.OrdinalIgnoreCase;

        /// <summary>
        /// Cached user principals. A reload fills the list with every account matched by the
        /// wildcard search and disposes the previous elements first. Only UpdateListsInternal,
        /// ClearUsers and Dispose change it.
        /// </summary>
        private readonly List<UserPrincipal> _users = new List<UserPrincipal>();
        /// <summary>
        /// Cached group principals, kept under the same rules as _users.
        /// </summary>
        private readonly List<GroupPrincipal> _groups = new List<GroupPrincipal>();
        private readonly LantavoDomainSetting _domainSetting;
        /// <summary>
        /// A null value means no open connection. OpenConnection only creates a new context while
        /// this is null, and IsActive reports exactly this test.
        /// </summary>
        private PrincipalContext _principalContext;
        /// <summary>
        /// Starts at NotConfigured, which is the state OpenConnection expects to find before it
        /// opens.
        /// </summary>
        private LantavoConnectionState _connectionState = LantavoConnectionState.NotConfigured;
        private readonly Action _callbackConnectionStateChanged;
        /// <summary>
        /// Records whether the current context was opened with SSL. GetServerPath and GetAttribute
        /// read it to choose the port suffix and the authentication types, so it must match the
        /// context before either of them runs.
        /// </summary>
        private bool _useSsl;
        /// <summary>
        /// Set once by Dispose. Every public operation checks it and then returns an empty
        /// collection, null, false or nothing.
        /// </summary>
        private bool _disposed;

        [LantavoTraceEntryExit]
        public LantavoUserDomainProvider(LantavoDomainSetting domainSetting, Action callbackConnectionStateChanged)
        {
            // One lock object guards the context and both caches for all methods of this class.
            SyncLock = new object();

            // Only the settings are required. The callback may be null, because the
            // ConnectionState setter invokes it with a null check.
            _domainSetting = domainSetting ?? throw new ArgumentNullException(nameof(domainSetting));
            // The callback gets no arguments, so a subscriber must read ConnectionState itself to
            // learn the new value.
            _callbackConnectionStateChanged = callbackConnectionStateChanged;
        }

        /// <summary>
        /// Returns the live list typed as read-only, not a copy. A reload clears it, disposes its
        /// elements and refills it, so enumerate it under SyncLock and do not keep elements past
        /// the next reload.
        /// </summary>
        public IReadOnlyCollection<UserPrincipal> Users => _users;

        /// <summary>
        /// Same live-list rules as Users.
        /// </summary>
        public IReadOnlyCollection<GroupPrincipal> Groups => _groups;

        /// <summary>
        /// True whenever a context object exists, whatever ConnectionState says.
        /// </summary>
        public bool IsActive => _principalContext != null;

        public LantavoConnectionState ConnectionState
        {
            get => _connectionState;

            private set
            {
                // The callback and the trace run only on a real change. Setting Connected twice in
                // a row invokes the callback once.
                if (_connectionState != value)
                {
                    LantavoTracer.TraceInfo("{0} changes from {1} to {2}", nameof(ConnectionState), _connectionState, value);
                    _connectionState = value;
                    _callbackConnectionStateChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Set on each successful open from the object SID read at the server path, and reset to
        /// null by an enforced close. It stays null when that attribute cannot be read.
        /// </summary>
        public string BaseSid { get; private set; }

        /// <summary>
        /// This property is public, so code outside can take the same lock while it enumerates
        /// Users or Groups, and that keeps a reload from clearing the lists mid-loop.
        /// </summary>
        public object SyncLock { get; }

        /// <summary>
        /// Performs a forced close and an open from the settings, without taking SyncLock. Failures
        /// are traced, not thrown, and the subscription is still made, so a later setting change
        /// can retry the connection. The caches are not loaded here: they stay empty until
        /// UpdateLists runs or a setting changes.
        /// </summary>
        public void Initialize()
        {
            try
            {
                UpdateConnection(true, true);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }

            // Dispose removes this subscription, so the handler stops once the provider is torn
            // down.
            _domainSetting.ObjectChanged += DomainSetting_ObjectChanged;
        }

        public event EventHandler<EventArgs> StateChanged;

        private void OnStateChanged()
        {
            // No StateChanged is raised after Dispose, even when a reload still finishes.
            if (_disposed)
            {
                return;
            }

            StateChanged.Raise(this, new EventArgs());
        }

        /// <summary>
        /// Handles a change of the domain settings by dropping the context in any case, reopening
        /// it from the new settings and reloading both caches.
        /// </summary>
        private void DomainSetting_ObjectChanged(object sender, EventArgs e)
        {
            if (_disposed)
            {
                return;
            }

            try
            {
                // Holding the lock for the whole reconnect keeps other methods from seeing a
                // disposed context or half-filled caches.
                lock (SyncLock)
                {
                    UpdateConnectionAndLists(true);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Tests domain connection with SSL and tries on upon failure without
        /// </summary>
        /// <param name="domainSetting">the domain settings</param>
        /// <returns>true =&gt; connection OK</returns>
        /// <remarks>since the check will be used at application start, no tread specific lock is required</remarks>
        public static bool CheckDomainConnection(LantavoDomainSetting domainSetting)
        {
            var result = false;

            if (domainSetting != null)
            {
                // TryOn falls back to a plain connection only when the SSL attempt returned false.
                // An unknown mode is traced and yields false without contacting the server.
                switch (domainSetting.SslUsage)
                {
                    case LantavoSslUsage.Off:
                        result = CheckDomainConnection(domainSetting, false);
                        break;

                    case LantavoSslUsage.On:
                        result = CheckDomainConnection(domainSetting, true);
                        break;

                    case LantavoSslUsage.TryOn:
                        result = CheckDomainConnection(domainSetting, true);

                        if (!result)
                        {
                            result = CheckDomainConnection(domainSetting, false);
                        }

                        break;

                    default:
                        LantavoTracer.TraceWarning("Unknown value of {0}: {1}".InvariantGuardedFormat(nameof(domainSetting.SslUsage), domainSetting.SslUsage));
                        break;
                }
            }
            else
            {
                LantavoTracer.TraceInfo("Domain-settings-object is null");
            }

            return result;
        }

        /// <summary>
        /// Builds a throwaway context in the requested mode and reads one attribute through it. Any
        /// exception from building the context or from the read ends in the catch block and leaves
        /// the result false. The using blocks dispose each context.
        /// </summary>
        private static bool CheckDomainConnection(LantavoDomainSetting domainSetting, bool useSsl)
        {
            var result = false;

            if (domainSetting != null)
            {
                try
                {
                    // Settings that fail IsValid are traced and return false without any
                    // connection attempt.
                    if (domainSetting.IsValid())
                    {
                        LantavoTracer.TraceInfo(useSsl ? "SSL" : "No SSL");

                        if (useSsl)
                        {
                            // The SSL form appends ":636" to the server name and adds Negotiate
                            // and SecureSocketLayer. OpenConnection and GetServerPath use the same
                            // suffix.
                            var fullServerName = domainSetting.ServerName + ":" + "636";
                            using (var principalContext = new PrincipalContext(ContextType.Domain, fullServerName, domainSetting.Container, ContextOptions.Negotiate | ContextOptions.SecureSocketLayer, domainSetting.UserName, domainSetting.GetPassword()))
                            {
                                LantavoTracer.TraceInfo("SSL: OK");

                                // The read runs a base-scope search against the server the context
                                // reports, using the same credentials. Its value is not kept: only
                                // a thrown exception counts, since it sends control to the catch
                                // and the result stays false.
                                var objectSid = GetAttribute("OBJECTSID", domainSetting, useSsl, principalContext.ConnectedServer);
                                result = true;
                                // Returning inside the using disposes this context and skips the
                                // plain attempt below, so one call tries exactly one mode.
                                return result;
                            }
                        }

                        // Reached only when useSsl is false.
                        using (var principalContext = new PrincipalContext(ContextType.Domain, domainSetting.ServerName, domainSetting.Container, domainSetting.UserName, domainSetting.GetPassword()))
                        {
                            LantavoTracer.TraceInfo("No SSL: OK");

                            var objectSid = GetAttribute("OBJECTSID", domainSetting, useSsl, principalContext.ConnectedServer);
                            result = true;
                        }

                        LantavoTracer.TraceInfo(result ? "succeeded" : "failed");
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Domain-settings are invalid ({0})", domainSetting);
                    }
                }
                catch (Exception exception)
                {
                    LantavoTracer.TraceException(exception);
                }
            }
            else
            {
                LantavoTracer.TraceInfo("Domain-settings-object is null");
            }

            return result;
        }

        /// <summary>
        /// Returns the values of the given attributes of the user principal, keyed by the upper-case attribute name.
        /// </summary>
        public static IReadOnlyDictionary<string, string> GetAttributesString(UserPrincipal user, params string[] attributeNames)
        {
            var result = new Dictionary<string, string>();

            if (user != null)
            {
                if (attributeNames != null && attributeNames.Any())
                {
                    // This DirectoryEntry belongs to the UserPrincipal, which stays owned by the
                    // caller, so it is not disposed here.
                    if (user.GetUnderlyingObject() is DirectoryEntry idUserDe)
                    {
                        if (idUserDe != null)
                        {
                            // RefreshCache loads just the named attributes from the directory
                            // before they are read, so the values are current and no other
                            // attributes are fetched.
                            idUserDe.RefreshCache(attributeNames);
                            foreach (var key in attributeNames)
                            {
                                if (idUserDe.Properties.Contains(key))
                                {
                                    var values = idUserDe.Properties[key];

                                    if (values.Count > 1)
                                    {
                                        LantavoTracer.TraceInfo("More then one value found for user:{0}, property:{1} ({2}), use first value only", user.SamAccountName, key, values.Count);
                                    }

                                    // Only the first value is kept and the key is upper-cased.
                                    // With names {"mail","title"} and only mail set on the user,
                                    // the result is {"MAIL": first mail value}.
                                    result[key.ToUpperInvariant()] = values[0].ToString();
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Searches the directory directly by sAMAccountName, bypassing the caches. The principal
        /// returned is not added to _users, so a reload does not dispose it. When the provider is
        /// disposed or has no context, the list stays empty and the result is null.
        /// </summary>
        public UserPrincipal GetUserPrincipalDirectlyFromDirectoryService(string name)
        {
            var users = new List<UserPrincipal>();

            if (!_disposed)
            {
                lock (SyncLock)
                {
                    // The name becomes a query-by-example filter, so a name containing "*" can
                    // match several accounts and ends in the default case below.
                    UpdateUsers(_principalContext, users, name);
                }
            }

            // Exactly one match is required: no match and an ambiguous match both give null.
            switch (users.Count)
            {
                case 0:
                    LantavoTracer.TraceInfo("User '{0}' not found -> return null", name);
                    return null;

                case 1:
                    LantavoTracer.TraceInfo("User '{0}' found -> return User", name);
                    return users.First();

                default:
                    LantavoTracer.TraceInfo("User '{0}' found {1}-times -> return null", name, users.Count);
                    return null;
            }
        }

        /// <summary>
        /// Reloads both caches without touching the connection, then raises StateChanged. Callers
        /// must not hold principals from the old lists, since the reload disposes them.
        /// </summary>
        public void UpdateLists()
        {
            if (!_disposed)
            {
                lock (SyncLock)
                {
                    UpdateListsInternal();
                }
            }
        }

        /// <summary>
        /// Returns the collection of user's groups
        /// </summary>
        public IReadOnlyCollection<GroupPrincipal> GetUserGroups(UserPrincipal userPrincipal)
        {
            // Accepts any user principal, cached or not, and queries the directory on each call.
            // Only UnauthorizedAccessException is caught: groups collected before it stay in the
            // result, and any other exception propagates to the caller.
            var result = new List<GroupPrincipal>();

            if (!_disposed)
            {
                if (userPrincipal != null)
                {
                    lock (SyncLock)
                    {
                        try
                        {
                            foreach (GroupPrincipal group in userPrincipal.GetAuthorizationGroups())
                            {
                                result.Add(group);
                            }
                        }
                        catch (UnauthorizedAccessException exception)
                        {
                            LantavoTracer.TraceExceptionMessageAndType(exception, "no groups could be got for user {0}", userPrincipal.SamAccountName);
                        }
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("UserPrincipal is null!");
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the collection of user's groups
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        public IReadOnlyCollection<GroupPrincipal> GetUserGroups(string userName)
        {
            // Resolves the user in the cached _users by Name, not by sAMAccountName, so the result
            // is empty until the caches are loaded.
            var result = new List<GroupPrincipal>();

            if (!_disposed)
            {
                lock (SyncLock)
                {
                    // Takes the first name match in list order, which settles the case where two
                    // cached users share a Name.
                    UserPrincipal userPrincipal = _users.FirstOrDefault(x => string.Compare(userName, x.Name, NAME_COMPARISON) == 0);

                    if (userPrincipal != null)
                    {
                        try
                        {
                            foreach (GroupPrincipal group in userPrincipal.GetAuthorizationGroups())
                            {
                                result.Add(group);
                            }
                        }
                        catch (UnauthorizedAccessException exception)
                        {
                            LantavoTracer.TraceExceptionMessageAndType(exception, "no groups could be got for user {0}", userPrincipal.SamAccountName);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("User \"{0}\" not found.", userName);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the collection of <see cref="UserPrincipal"/> of the group principal.
        /// </summary>
        public IReadOnlyCollection<UserPrincipal> GetGroupUsers(GroupPrincipal groupPrincipal)
        {
            // A null group is traced and gives an empty collection. The lock is held while Members
            // is enumerated from the directory.
            var result = new List<UserPrincipal>();

            if (!_disposed)
            {
                if (groupPrincipal != null)
                {
                    lock (SyncLock)
                    {
                        // Members lists direct members only. Members that are not users, such as
                        // nested groups or computers, are skipped.
                        foreach (var user in groupPrincipal.Members.OfType<UserPrincipal>())
                        {
                            result.Add(user);
                        }
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("GroupPrincipal is null!");
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the collection of <see cref="UserPrincipal"/> of the group principal.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        public IReadOnlyCollection<UserPrincipal> GetGroupUsers(string groupName)
        {
            // Resolves the group in the cached _groups by Name, so the result is empty until the
            // caches are loaded.
            var result = new List<UserPrincipal>();

            if (!_disposed)
            {
                lock (SyncLock)
                {
                    GroupPrincipal groupPrincipal = _groups.FirstOrDefault(x => string.Compare(groupName, x.Name, NAME_COMPARISON) == 0);

                    if (groupPrincipal != null)
                    {
                        foreach (var user in groupPrincipal.Members.OfType<UserPrincipal>())
                        {
                            result.Add(user);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Group \"{0}\" not found.", groupName);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Add the user to a group.
        /// </summary>
        /// <remarks>Use this method to add <seealso cref="GroupPrincipal"/>-objects to a group to prevent <seealso cref="NoMatchingPrincipalException"/>s.</remarks>
        /// <param name="userName">Name of the user.</param>
        /// <param name="groupName">Name of the group.</param>
        public void AddUserToGroup(string userName, string groupName)
        {
            // Needs an open context and does nothing without one. The user and the group are found
            // in the caches by Name, while membership is tested by the user's sAMAccountName.
            if (!_disposed)
            {
                lock (SyncLock)
                {
                    if (_principalContext != null)
                    {
                        UserPrincipal userPrincipal = _users.FirstOrDefault(x => string.Compare(userName, x.Name, NAME_COMPARISON) == 0);

                        if (userPrincipal != null)
                        {
                            GroupPrincipal groupPrincipal = _groups.FirstOrDefault(x => string.Compare(groupName, x.Name, NAME_COMPARISON) == 0);

                            if (groupPrincipal != null)
                            {
                                // If the user is already a member, nothing is saved and no reload
                                // happens.
                                if (!groupPrincipal.Members.Contains(_principalContext, IdentityType.SamAccountName, userPrincipal.SamAccountName))
                                {
                                    try
                                    {
                                        // Add and Save run together, so the membership change
                                        // reaches the directory only through Save.
                                        groupPrincipal.Members.Add(userPrincipal);
                                        groupPrincipal.Save();
                                    }
                                    catch (Exception exception)
                                    {
                                        LantavoTracer.TraceException(exception);
                                    }

                                    // Runs even when Save threw. With enforce false an open
                                    // context is kept, so this reopens only a context that is
                                    // gone, and it always reloads both caches. The reload disposes
                                    // userPrincipal and groupPrincipal, so it must stay the last
                                    // step.
                                    UpdateConnectionAndLists(false);
                                }
                                else
                                {
                                    LantavoTracer.TraceWarning("{0} is already a member of group {1}", userName, groupName);
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceWarning("Group \"{0}\" not found.", groupName);
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("User \"{0}\" not found.", userName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remove user from group.
        /// </summary>
        /// <remarks>Use this method to remove <seealso cref="GroupPrincipal"/>-objects from a group to prevent <seealso cref="NoMatchingPrincipalException"/>s.</remarks>
        /// <param name="userName">Name of the user.</param>
        /// <param name="groupName">Name of the group.</param>
        public void RemoveUserFromGroup(string userName, string groupName)
        {
            // Works like AddUserToGroup in reverse: the lookups are by Name and the membership
            // test is by sAMAccountName. Nothing is saved and no reload happens when the user is
            // not a member.
            if (!_disposed)
            {
                lock (SyncLock)
                {
                    if (_principalContext != null)
                    {
                        UserPrincipal userPrincipal = _users.FirstOrDefault(x => string.Compare(userName, x.Name, NAME_COMPARISON) == 0);

                        if (userPrincipal != null)
                        {
                            GroupPrincipal groupPrincipal = _groups.FirstOrDefault(x => string.Compare(groupName, x.Name, NAME_COMPARISON) == 0);

                            if (groupPrincipal != null)
                            {
                                if (groupPrincipal.Members.Contains(_principalContext, IdentityType.SamAccountName, userPrincipal.SamAccountName))
                                {
                                    try
                                    {
                                        // Remove and Save run together, so the change reaches the
                                        // directory only through Save.
                                        groupPrincipal.Members.Remove(userPrincipal);
                                        groupPrincipal.Save();
                                    }
                                    catch (Exception exception)
                                    {
                                        LantavoTracer.TraceException(exception);
                                    }

                                    // Reloads after any attempt, successful or not, and disposes
                                    // the principals used above.
                                    UpdateConnectionAndLists(false);
                                }
                                else
                                {
                                    LantavoTracer.TraceWarning("{0} is not a member of group {1}", userName, groupName);
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceWarning("Group \"{0}\" not found.", groupName);
                            }
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("User \"{0}\" not found.", userName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached principal whose credentials validate, or null when the provider has
        /// no context, the name matches nothing, the user has no UPN or validation fails. An empty
        /// name throws only while the provider is not disposed.
        /// </summary>
        public UserPrincipal GetAuthenticatedUser(string userName, string password)
        {
            UserPrincipal result = null;

            if (!_disposed)
            {
                if (string.IsNullOrEmpty(userName))
                {
                    throw new ArgumentException(@"String is null or empty.", nameof(userName));
                }

                lock (SyncLock)
                {
                    if (_principalContext != null)
                    {
                        // Identifiers are tried in a fixed order and the first field that matches
                        // wins. For "user1", a user whose sAMAccountName is "user1" beats one
                        // whose Name is "user1". Guids are compared in their default string form,
                        // with case ignored.
                        var principal = _users.FirstOrDefault(x => string.Compare(userName, x.SamAccountName, NAME_COMPARISON) == 0) ??
                                        _users.FirstOrDefault(x => string.Compare(userName, x.Name, NAME_COMPARISON) == 0) ??
                                        _users.FirstOrDefault(x => string.Compare(userName, x.UserPrincipalName, NAME_COMPARISON) == 0) ??
                                        _users.FirstOrDefault(x => string.Compare(userName, x.DistinguishedName, NAME_COMPARISON) == 0) ??
                                        _users.FirstOrDefault(x => x.Guid.HasValue && (string.Compare(userName, x.Guid.Value.ToString(), NAME_COMPARISON) == 0));

                        if (principal != null)
                        {
                            // Validation uses the principal's UPN, not the typed name, on the
                            // provider's own context. A user without a UPN therefore never
                            // authenticates here.
                            if (!string.IsNullOrEmpty(principal.UserPrincipalName) && _principalContext.ValidateCredentials(principal.UserPrincipalName, password))
                            {
                                result = principal;
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("User \"{0}\" not found.", userName);
                        }
                    }
                }
            }

            return result;
        }

        public bool CheckCredential(string userName, string password)
        {
            var result = false;

            if (!_disposed)
            {
                lock (SyncLock)
                {
                    // The lock is reentrant for the same thread, so the nested lock inside
                    // GetAuthenticatedUser does not block.
                    result = GetAuthenticatedUser(userName, password) != null;
                }
            }

            return result;
        }

        /// <summary>
        /// Changes user's password.
        /// </summary>
        /// <remarks>Use this method to change password of users</remarks>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        public void ChangePassword(string userName, string password)
        {
            if (!_disposed)
            {
                lock (SyncLock)
                {
                    // The user is found in the cache by Name. SetPassword sets the new password
                    // directly, without the old one, and a failure is only traced.
                    UserPrincipal userPrincipal = _users.FirstOrDefault(x => string.Compare(userName, x.Name, NAME_COMPARISON) == 0);

                    if (userPrincipal != null)
                    {
                        try
                        {
                            userPrincipal.SetPassword(password);
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }

                        // Reloads after the attempt whether it succeeded or not.
                        UpdateConnectionAndLists(false);
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("User \"{0}\" not found.", userName);
                    }
                }
            }
        }

        /// <summary>
        /// Delete group.
        /// </summary>
        /// <remarks>Use this method to delete <seealso cref="GroupPrincipal"/>-objects to prevent <seealso cref="NoMatchingPrincipalException"/>s.</remarks>
        /// <param name="groupName">Name of the group.</param>
        public void DeleteGroup(string groupName)
        {
            if (!_disposed)
            {
                lock (SyncLock)
                {
                    // The group is found in the cache by Name. A failed Delete is traced, and the
                    // caches are reloaded in either case.
                    GroupPrincipal groupPrincipal = _groups.FirstOrDefault(x => string.Compare(groupName, x.Name, NAME_COMPARISON) == 0);

                    if (groupPrincipal != null)
                    {
                        try
                        {
                            groupPrincipal.Delete();
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }

                        UpdateConnectionAndLists(false);
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Group \"{0}\" not found.", groupName);
                    }
                }
            }
        }

        /// <summary>
        /// Delete user.
        /// </summary>
        /// <remarks>Use this method to delete <seealso cref="UserPrincipal"/>-objects to prevent <seealso cref="NoMatchingPrincipalException"/>s.</remarks>
        /// <param name="userName">Name of the user.</param>
        public void DeleteUser(string userName)
        {
            if (!_disposed)
            {
                lock (SyncLock)
                {
                    // The user is found in the cache by Name, with the same delete-then-reload
                    // pattern as DeleteGroup.
                    UserPrincipal userPrincipal = _users.FirstOrDefault(x => string.Compare(userName, x.Name, NAME_COMPARISON) == 0);

                    if (userPrincipal != null)
                    {
                        try
                        {
                            userPrincipal.Delete();
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }

                        UpdateConnectionAndLists(false);
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("User \"{0}\" not found.", userName);
                    }
                }
            }
        }

        /// <summary>
        /// Change group's data, invalid field are ignored
        /// </summary>
        /// <remarks>Use this method to edit <seealso cref="GroupPrincipal"/>-objects to prevent <seealso cref="NoMatchingPrincipalException"/>s.</remarks>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="newGroupName">New name of the group.</param>
        /// <param name="description">Description of the group.</param>
        /// <param name="displayName">Display name of the group.</param>
        /// <param name="userPrincipalName">Principal name of the group.</param>
        public void EditGroup(string groupName, string newGroupName, string description, string displayName, string userPrincipalName)
        {
            if (!_disposed)
            {
                lock (SyncLock)
                {
                    // Null or whitespace arguments keep the current value, so no field can be
                    // cleared through this method. All changes go out in one Save. If a setter or
                    // Save throws, the changes after it are lost, but the reload still runs.
                    GroupPrincipal groupPrincipal = _groups.FirstOrDefault(x => string.Compare(groupName, x.Name, NAME_COMPARISON) == 0);

                    if (groupPrincipal != null)
                    {
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(newGroupName))
                            {
                                // Name is the key every cached lookup in this class uses, so after
                                // a rename the caller must use the new name.
                                groupPrincipal.Name = newGroupName;
                            }

                            if (!string.IsNullOrWhiteSpace(description))
                            {
                                groupPrincipal.Description = description;
                            }

                            if (!string.IsNullOrWhiteSpace(displayName))
                            {
                                groupPrincipal.DisplayName = displayName;
                            }

                            if (!string.IsNullOrWhiteSpace(userPrincipalName))
                            {
                                groupPrincipal.UserPrincipalName = userPrincipalName;
                            }

                            groupPrincipal.Save();
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }

                        UpdateConnectionAndLists(false);
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Group \"{0}\" not found.", groupName);
                    }
                }
            }
        }

        /// <summary>
        /// Change user's data, invalid field are ignored
        /// </summary>
        /// <remarks>Use this method to edit <seealso cref="UserPrincipal"/>-objects to prevent <seealso cref="NoMatchingPrincipalException"/>s.</remarks>
        /// <param name="userName">Name of the user.</param>
        /// <param name="newUserName">New name of the user.</param>
        /// <param name="description">Description of the user.</param>
        /// <param name="displayName">Display name of the user.</param>
        /// <param name="userPrincipalName">Principal name of the user.</param>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        /// <param name="homeDirectory">The home directory.</param>
        /// <param name="homeDrive">The home drive.</param>
        /// <param name="givenName">Givenname (Vorname).</param>
        /// <param name="middleName">Midle Name.</param>
        /// <param name="surname">surname.</param>
        /// <param name="emailAddress">E-Mail address.</param>
        /// <param name="voiceTelephoneNumber">Voice telephone number.</param>
        /// <param name="employeeId">The employee identifier.</param>
        public void EditUser(string userName, string newUserName, string description, string displayName, string userPrincipalName, bool? enabled, string homeDirectory, string homeDrive, string givenName, string middleName, string surname, string emailAddress, string voiceTelephoneNumber, string employeeId)
        {
            if (!_disposed)
            {
                lock (SyncLock)
                {
                    // Uses the same keep-if-blank rule as EditGroup. A null enabled value leaves
                    // the account's enabled state unchanged, so enabling and disabling need an
                    // explicit true or false.
                    UserPrincipal userPrincipal = _users.FirstOrDefault(x => string.Compare(userName, x.Name, NAME_COMPARISON) == 0);

                    if (userPrincipal != null)
                    {
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(newUserName))
                            {
                                userPrincipal.Name = newUserName;
                            }

                            if (!string.IsNullOrWhiteSpace(description))
                            {
                                userPrincipal.Description = description;
                            }

                            if (!string.IsNullOrWhiteSpace(displayName))
                            {
                                userPrincipal.DisplayName = displayName;
                            }

                            if (!string.IsNullOrWhiteSpace(userPrincipalName))
                            {
                                userPrincipal.UserPrincipalName = userPrincipalName;
                            }

                            if (enabled.HasValue)
                            {
                                userPrincipal.Enabled = enabled;
                            }

                            if (!string.IsNullOrWhiteSpace(homeDirectory))
                            {
                                userPrincipal.HomeDirectory = homeDirectory;
                            }

                            if (!string.IsNullOrWhiteSpace(homeDrive))
                            {
                                userPrincipal.HomeDrive = homeDrive;
                            }

                            if (!string.IsNullOrWhiteSpace(givenName))
                            {
                                userPrincipal.GivenName = givenName;
                            }

                            if (!string.IsNullOrWhiteSpace(middleName))
                            {
                                userPrincipal.MiddleName = middleName;
                            }

                            if (!string.IsNullOrWhiteSpace(surname))
                            {
                                userPrincipal.Surname = surname;
                            }

                            if (!string.IsNullOrWhiteSpace(emailAddress))
                            {
                                userPrincipal.EmailAddress = emailAddress;
                            }

                            if (!string.IsNullOrWhiteSpace(voiceTelephoneNumber))
                            {
                                userPrincipal.VoiceTelephoneNumber = voiceTelephoneNumber;
                            }

                            if (!string.IsNullOrWhiteSpace(employeeId))
                            {
                                userPrincipal.EmployeeId = employeeId;
                            }

                            // A single Save writes every change made above.
                            userPrincipal.Save();
                        }
                        catch (Exception exception)
                        {
                            LantavoTracer.TraceException(exception);
                        }

                        UpdateConnectionAndLists(false);
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("User \"{0}\" not found.", userName);
                    }
                }
            }
        }

        /// <summary>
        /// Create a new group
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="description">Description of the group.</param>
        /// <param name="displayName">Display name of the group.</param>
        /// <param name="userPrincipalName">Principal name of the group.</param>
        public void NewGroup(string groupName, string description, string displayName, string userPrincipalName)
        {
            if (!_disposed)
            {
                lock (SyncLock)
                {
                    // Creation needs an open context. The duplicate check looks only at cached
                    // Names, ignoring case, so it finds nothing while the caches are empty.
                    if (_principalContext != null)
                    {
                        if (_groups.FirstOrDefault(x => string.Compare(groupName, x.Name, NAME_COMPARISON) == 0) == null)
                        {
                            try
                            {
                                // The new principal is disposed right after Save. The created
                                // group appears in _groups only through the reload below.
                                using (var groupPrincipal = new GroupPrincipal(_principalContext))
                                {
                                    // The name is set even when blank, unlike the other fields,
                                    // which are skipped when blank.
                                    groupPrincipal.Name = groupName;

                                    if (!string.IsNullOrWhiteSpace(description))
                                    {
                                        groupPrincipal.Description = description;
                                    }

                                    if (!string.IsNullOrWhiteSpace(displayName))
                                    {
                                        groupPrincipal.DisplayName = displayName;
                                    }

                                    if (!string.IsNullOrWhiteSpace(userPrincipalName))
                                    {
                                        groupPrincipal.UserPrincipalName = userPrincipalName;
                                    }

                                    groupPrincipal.Save();
                                }
                            }
                            catch (Exception exception)
                            {
                                LantavoTracer.TraceException(exception);
                            }

                            UpdateConnectionAndLists(false);
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Group \"{0}\" already defined.", groupName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create a new user
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="description">Description of the user.</param>
        /// <param name="displayName">Display name of the user.</param>
        /// <param name="userPrincipalName">Principal name of the user.</param>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        /// <param name="homeDirectory">The home directory.</param>
        /// <param name="homeDrive">The home drive.</param>
        /// <param name="givenName">Givenname (Vorname).</param>
        /// <param name="middleName">Midle Name.</param>
        /// <param name="surname">surname.</param>
        /// <param name="emailAddress">E-Mail address.</param>
        /// <param name="voiceTelephoneNumber">Voice telephone number.</param>
        /// <param name="employeeId">The employee identifier.</param>
        public void NewUser(string userName, string description, string displayName, string userPrincipalName, bool? enabled, string homeDirectory, string homeDrive, string givenName, string middleName, string surname, string emailAddress, string voiceTelephoneNumber, string employeeId)
        {
            if (!_disposed)
            {
                lock (SyncLock)
                {
                    if (_principalContext != null)
                    {
                        // Uses the same rules as NewGroup: an open context is required and the
                        // duplicate check runs against cached Names only.
                        if (_users.FirstOrDefault(x => string.Compare(userName, x.Name, NAME_COMPARISON) == 0) == null)
                        {
                            try
                            {
                                // The new user is disposed after Save and shows up in _users only
                                // after the reload.
                                using (var userPrincipal = new UserPrincipal(_principalContext))
                                {
                                    userPrincipal.Name = userName;

                                    if (!string.IsNullOrWhiteSpace(description))
                                    {
                                        userPrincipal.Description = description;
                                    }

                                    if (!string.IsNullOrWhiteSpace(displayName))
                                    {
                                        userPrincipal.DisplayName = displayName;
                                    }

                                    if (!string.IsNullOrWhiteSpace(userPrincipalName))
                                    {
                                        userPrincipal.UserPrincipalName = userPrincipalName;
                                    }

                                    if (enabled.HasValue)
                                    {
                                        userPrincipal.Enabled = enabled;
                                    }

                                    if (!string.IsNullOrWhiteSpace(homeDirectory))
                                    {
                                        userPrincipal.HomeDirectory = homeDirectory;
                                    }

                                    if (!string.IsNullOrWhiteSpace(homeDrive))
                                    {
                                        userPrincipal.HomeDrive = homeDrive;
                                    }

                                    if (!string.IsNullOrWhiteSpace(givenName))
                                    {
                                        userPrincipal.GivenName = givenName;
                                    }

                                    if (!string.IsNullOrWhiteSpace(middleName))
                                    {
                                        userPrincipal.MiddleName = middleName;
                                    }

                                    if (!string.IsNullOrWhiteSpace(surname))
                                    {
                                        userPrincipal.Surname = surname;
                                    }

                                    if (!string.IsNullOrWhiteSpace(emailAddress))
                                    {
                                        userPrincipal.EmailAddress = emailAddress;
                                    }

                                    if (!string.IsNullOrWhiteSpace(voiceTelephoneNumber))
                                    {
                                        userPrincipal.VoiceTelephoneNumber = voiceTelephoneNumber;
                                    }

                                    if (!string.IsNullOrWhiteSpace(employeeId))
                                    {
                                        userPrincipal.EmployeeId = employeeId;
                                    }

                                    userPrincipal.Save();
                                }
                            }
                            catch (Exception exception)
                            {
                                LantavoTracer.TraceException(exception);
                            }

                            UpdateConnectionAndLists(false);
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("User \"{0}\" already defined.", userName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the role name for a given <see cref="GroupPrincipal"/> via translation dictionary.
        /// </summary>
        /// <param name="groupPrincipal">The group principal.</param>
        /// <returns>
        /// Role name or <c>null</c>, if not found.
        /// </returns> 
        public string GetRoleNameFromGroupPrincipalName(GroupPrincipal groupPrincipal)
        {
            // A disposed provider returns null before the argument check, so a null group throws
            // only on a live provider.
            if (_disposed)
            {
                return null;
            }

            if (groupPrincipal == null)
            {
                throw new ArgumentNullException(nameof(groupPrincipal));
            }

            string value;

            lock (SyncLock)
            {
                var groupToRoleDictionary = _domainSetting.GroupToRoleDictionary;

                // Keys are tried in order: sAMAccountName, Name, UPN, distinguished name, then the
                // Guid string. Blank identifiers are skipped, and the first key found supplies the
                // role. If "grp" is not a key but the Name "Group A" is, the role mapped to "Group
                // A" comes back. Key matching follows the dictionary's own comparer.
                if ((groupToRoleDictionary == null) || !groupToRoleDictionary.Any() || (!(!string.IsNullOrWhiteSpace(groupPrincipal.SamAccountName) && groupToRoleDictionary.TryGetValue(groupPrincipal.SamAccountName, out value)) &&
                                                                                        !(!string.IsNullOrWhiteSpace(groupPrincipal.Name) && groupToRoleDictionary.TryGetValue(groupPrincipal.Name, out value)) &&
                                                                                        !(!string.IsNullOrWhiteSpace(groupPrincipal.UserPrincipalName) && groupToRoleDictionary.TryGetValue(groupPrincipal.UserPrincipalName, out value)) &&
                                                                                        !(!string.IsNullOrWhiteSpace(groupPrincipal.DistinguishedName) && groupToRoleDictionary.TryGetValue(groupPrincipal.DistinguishedName, out value)) &&
                                                                                        !(groupPrincipal.Guid.HasValue && groupToRoleDictionary.TryGetValue(groupPrincipal.Guid.Value.ToString(), out value))))
                {
                    return null;
                }
            }

            // Reaching this line means one TryGetValue succeeded, so value is set.
            return value;
        }

        /// <summary>
        /// Works in two steps: a raw LDAP search finds the sAMAccountName of an enabled account
        /// whose attribute equals the value, then GetUserPrincipalDirectlyFromDirectoryService
        /// turns that name into a principal. The result is null for empty inputs, without a
        /// connected server or without a match.
        /// </summary>
        public UserPrincipal FindUserByStringAttribute(string propertyName, string propertyValue)
        {
            UserPrincipal retval = null;
            string accountValue = null;
            if (!string.IsNullOrEmpty(propertyName) && !string.IsNullOrEmpty(propertyValue))
            {
                string connectedServer;
                // Only ConnectedServer is read under the lock. The search below runs outside it
                // with its own entry and the credentials from the settings, and the final lookup
                // takes the lock again.
                lock (SyncLock)
                {
                    connectedServer = _principalContext?.ConnectedServer;
                }

                if ((_domainSetting != null) && (connectedServer != null) && !string.IsNullOrWhiteSpace(propertyName))
                {
                    var path = _domainSetting.Container == null ? "LDAP://{0}".InvariantFormat(connectedServer) : "LDAP://{0}/{1}".InvariantFormat(connectedServer, _domainSetting.Container);
                    using (var directoryEntry = new DirectoryEntry(path, _domainSetting.UserName, _domainSetting.GetPassword()))
                    {
                        // The property clause is combined with fixed clauses by AND. The value is
                        // escaped, so "*" and parentheses in it match literally: "a*" is searched
                        // as "a\2a".
                        var filter = "(&(!(userAccountControl:1.2.840.113556.1.4.803:=2))(sAMAccountType=805306368)({0}={1}))".InvariantGuardedFormat(propertyName, EscapeLdapFilterValue(propertyValue));
                        using (var searcher = new DirectorySearcher(directoryEntry))
                        {
                            // A non-zero page size makes the searcher fetch results in pages, so
                            // large result sets are not cut off at a single server response.
                            searcher.PageSize = int.MaxValue;
                            searcher.Filter = filter;
                            searcher.SearchScope = SearchScope.Subtree;
                            // Only the account name and the searched attribute are loaded for each
                            // result.
                            searcher.PropertiesToLoad.Add("SAMACCOUNTNAME");
                            searcher.PropertiesToLoad.Add(propertyName);
                            var queryResult = searcher.FindAll();
                            if ((queryResult != null) && (queryResult.Count > 0))
                            {
                                foreach (SearchResult result in queryResult)
                                {
                                    if (result.Properties.Contains(propertyName))
                                    {
                                        var foundValues = result.Properties[propertyName];
                                        if (foundValues.Count > 1)
                                        {
                                            LantavoTracer.TraceInfo("more then one value found ({0}) for {1}. Use first entry", foundValues.Count, propertyValue);
                                        }

                                        // A result matches only with exactly one value that equals
                                        // propertyValue, ignoring case, and with an account name
                                        // present. The break keeps the first such result.
                                        if ((foundValues.Count == 1) && (propertyValue.Equals(foundValues[0] as string, StringComparison.OrdinalIgnoreCase)) && (result.Properties.Contains("SAMACCOUNTNAME")))
                                        {
                                            var foundAccountValues = result.Properties["SAMACCOUNTNAME"];
                                            if (foundAccountValues.Count > 1)
                                            {
                                                LantavoTracer.TraceInfo("more then one accountValue found ({0}) for {1}. Use first entry", foundValues.Count, propertyValue);
                                            }

                                            accountValue = foundAccountValues[0] as string;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // No match leaves accountValue null, and the method returns null without a
                    // second search.
                    if (accountValue != null)
                    {
                        retval = GetUserPrincipalDirectlyFromDirectoryService(accountValue);
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Replaces backslash, asterisk, both parentheses and NUL with a backslash and two hex
        /// digits. Each character is handled once, so the backslashes added here are not escaped
        /// again: "x\y(z)" becomes "x\5cy\28z\29". A null value throws at value.Length, which is
        /// why the only caller rejects empty and null values first.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            var builder = new StringBuilder(value.Length);

            foreach (var character in value)
            {
                switch (character)
                {
                    case '\\':
                        builder.Append(@"\5c");
                        break;
                    case '*':
                        builder.Append(@"\2a");
                        break;
                    case '(':
                        builder.Append(@"\28");
                        break;
                    case ')':
                        builder.Append(@"\29");
                        break;
                    case '\0':
                        builder.Append(@"\00");
                        break;
                    default:
                        builder.Append(character);
                        break;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Closing must come first: OpenConnection does nothing while a context exists, so with
        /// enforce false an open context survives and only a missing one is reopened.
        /// </summary>
        private void UpdateConnection(bool enforce, bool useSettings)
        {
            CloseConnection(enforce);
            OpenConnection(useSettings);
        }

        /// <summary>
        /// Every failure path of an open ends here. It drops the context and sets Error, the state
        /// the TryOn fallback in OpenConnection tests for.
        /// </summary>
        private void ErrorConnection()
        {
            if (_principalContext != null)
            {
                _principalContext.Dispose();
                _principalContext = null;
            }

            ConnectionState = LantavoConnectionState.Error;
        }

        /// <summary>
        /// With enforce true, an open context is disposed and the state moves Disconnecting then
        /// NotConfigured, so the callback fires twice. With enforce false, an open context is left
        /// alone.
        /// </summary>
        private void CloseConnection(bool enforce)
        {
            if (enforce)
            {
                if (_principalContext != null)
                {
                    LantavoTracer.TraceInfo("Close connection");

                    // A context found in another state is still closed. The mismatch is only
                    // traced.
                    if (ConnectionState != LantavoConnectionState.Connected)
                    {
                        LantavoTracer.TraceWarning("Unexpected connection state ({0})", ConnectionState);
                    }

                    // BaseSid is cleared together with the context, so it never describes a closed
                    // connection.
                    ConnectionState = LantavoConnectionState.Disconnecting;

                    BaseSid = null;

                    _principalContext.Dispose();
                    _principalContext = null;
                }
            }

            // This runs whenever no context is left, even when enforce is false, so the following
            // open starts from NotConfigured. A kept context keeps its state.
            if (_principalContext == null)
            {
                ConnectionState = LantavoConnectionState.NotConfigured;
            }
        }

        /// <summary>
        /// Picks the SSL mode from the settings. TryOn retries without SSL only when the SSL
        /// attempt ended in Error. NotConfigured, which inactive settings produce, is not retried.
        /// An unknown mode opens nothing and leaves the state CloseConnection set.
        /// </summary>
        private void OpenConnection(bool useSettings)
        {
            switch (_domainSetting.SslUsage)
            {
                case LantavoSslUsage.Off:
                    OpenConnection(useSettings, false);
                    break;
                case LantavoSslUsage.On:
                    OpenConnection(useSettings, true);
                    break;
                case LantavoSslUsage.TryOn:
                    OpenConnection(useSettings, true);
                    // The plain retry starts with the context already cleared by ErrorConnection,
                    // so it does open a new one.
                    if (ConnectionState == LantavoConnectionState.Error)
                    {
                        OpenConnection(useSettings, false);
                    }

                    break;
                default:
                    LantavoTracer.TraceWarning("Unknown value of {0}: {1}".InvariantGuardedFormat(nameof(_domainSetting.SslUsage), _domainSetting.SslUsage));
                    break;
            }
        }

        private void OpenConnection(bool useSettings, bool useSsl)
        {
            // Opening is a no-op while a context exists. UpdateConnection therefore depends on
            // CloseConnection having cleared it first. With enforce false the old context is kept
            // together with its state.
            if (_principalContext == null)
            {
                LantavoTracer.TraceInfo("Open connection");

                // Only a warning: the open proceeds from any state, including Error after a failed
                // SSL attempt.
                if (ConnectionState != LantavoConnectionState.NotConfigured)
                {
                    LantavoTracer.TraceWarning("Unexpected connection state ({0})", ConnectionState);
                }

                try
                {
                    if (useSettings)
                    {
                        // Inactive settings give NotConfigured with no context, and no error is
                        // raised.
                        if (_domainSetting.IsActive())
                        {
                            // Configured is set before the validity check, so subscribers see it
                            // even when the next step fails and turns it into Error.
                            ConnectionState = LantavoConnectionState.Configured;

                            if (_domainSetting.IsValid())
                            {
                                if (useSsl)
                                {
                                    var fullServerName = _domainSetting.ServerName + ":" + "636";
                                    _principalContext = new PrincipalContext(ContextType.Domain, fullServerName, _domainSetting.Container, ContextOptions.Negotiate | ContextOptions.SecureSocketLayer, _domainSetting.UserName, _domainSetting.GetPassword());
                                }
                                else
                                {
                                    _principalContext = new PrincipalContext(ContextType.Domain, _domainSetting.ServerName, _domainSetting.Container, _domainSetting.UserName, _domainSetting.GetPassword());
                                }

                                // _useSsl has to be set before GetBaseSid, because GetBaseSid
                                // builds its path and authentication from it.
                                _useSsl = useSsl;
                                // GetBaseSid runs a directory search. If it throws, the catch
                                // blocks below turn the open into Error even though the context
                                // was created.
                                BaseSid = GetBaseSid();
                                ConnectionState = LantavoConnectionState.Connected;
                            }
                            else
                            {
                                ErrorConnection();

                                LantavoTracer.TraceError("Domain-settings are invalid ({0})", _domainSetting);
                            }
                        }
                        else
                        {
                            ConnectionState = LantavoConnectionState.NotConfigured;

                            LantavoTracer.TraceInfo("Connection is inactive");
                        }
                    }
                    else
                    {
                        // With useSettings false the provider connects to the machine's own
                        // domain, never with SSL.
                        ConnectionState = LantavoConnectionState.Configured;

                        // use the local domain
                        _principalContext = new PrincipalContext(ContextType.Domain);
                        // Keeps GetServerPath on the plain path form for this context.
                        _useSsl = false;
                        BaseSid = GetBaseSid();
                        ConnectionState = LantavoConnectionState.Connected;
                    }

                    // Connected is kept only when the context reports a server. A null server
                    // becomes Error, which also triggers the TryOn fallback.
                    if (ConnectionState == LantavoConnectionState.Connected)
                    {
                        // report used server
                        if (_principalContext?.ConnectedServer != null)
                        {
                            LantavoTracer.TraceInfo("Connection successfully established: Type={0}, Server=\"{1}\", Container=\"{2}\"", _principalContext.ContextType, _principalContext.ConnectedServer, _principalContext.Container);
                        }
                        else
                        {
                            ErrorConnection();

                            LantavoTracer.TraceError("Connection could not be established ({0})", _domainSetting);
                        }
                    }
                }
                catch (AuthenticationException exception)
                {
                    ErrorConnection();

                    LantavoTracer.TraceExceptionMessageAndType(exception, "The user name or password is incorrect.");
                }
                catch (PrincipalOperationException exception)
                {
                    ErrorConnection();

                    LantavoTracer.TraceExceptionMessageAndType(exception, "A referral was returned from the server.");
                }
                catch (PrincipalServerDownException exception)
                {
                    ErrorConnection();

                    LantavoTracer.TraceExceptionMessageAndType(exception, "The server could not be contacted.");
                }
                catch (Exception exception)
                {
                    ErrorConnection();

                    LantavoTracer.TraceException(exception);
                }
            }
        }

        /// <summary>
        /// Disposes every cached user, then empties the list. Returns true only when something was
        /// removed, which UpdateListsInternal uses to decide whether to raise StateChanged.
        /// </summary>
        private static bool ClearUsers(List<UserPrincipal> users)
        {
            bool retval;

            if (users.Any())
            {
                foreach (UserPrincipal user in users)
                {
                    user.Dispose();
                }

                users.Clear();

                retval = true;
            }
            else
            {
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Counterpart of ClearUsers for groups: it disposes each element and returns whether
        /// anything was removed.
        /// </summary>
        private static bool ClearGroups(List<GroupPrincipal> groups)
        {
            bool retval;

            if (groups.Any())
            {
                foreach (GroupPrincipal group in groups)
                {
                    group.Dispose();
                }

                groups.Clear();

                retval = true;
            }
            else
            {
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Updates the list with GroupPrincipal-elements of all groups matching the given group principal.
        /// </summary>
        /// <param name="groupPrincipal">The group principal.</param>
        /// <param name="groups">The list of groups.</param>
        private static void UpdateGroups(GroupPrincipal groupPrincipal, List<GroupPrincipal> groups)
        {
            ClearGroups(groups);

            if (groupPrincipal != null)
            {
                using (var principalSearcher = new PrincipalSearcher(groupPrincipal))
                {
                    using (var principalSearchResult = principalSearcher.FindAll())
                    {
                        // The foreach casts each result to GroupPrincipal.
                        foreach (GroupPrincipal group in principalSearchResult)
                        {
                            groups.Add(group);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the list with UserPrincipal-elements of all users matching the given user principal.
        /// </summary>
        /// <param name="userPrincipal">The user principal.</param>
        /// <param name="users">The list of users.</param>
        private static void UpdateUsers(UserPrincipal userPrincipal, List<UserPrincipal> users)
        {
            ClearUsers(users);

            if (userPrincipal != null)
            {
                using (var principalSearcher = new PrincipalSearcher(userPrincipal))
                {
                    using (var principalSearchResult = principalSearcher.FindAll())
                    {
                        foreach (UserPrincipal user in principalSearchResult)
                        {
                            users.Add(user);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With a context, both caches are reloaded and StateChanged is always raised, even if
        /// nothing changed. Without one, both are cleared and the event is raised only when one of
        /// them held elements. Two disconnected reloads in a row therefore raise it at most once.
        /// </summary>
        private void UpdateListsInternal()
        {
            bool doTrigger = false;

            if (_principalContext != null)
            {
                // "*" as the sAMAccountName filter matches every account that has one.
                UpdateGroups(_principalContext, _groups, "*");
                UpdateUsers(_principalContext, _users, "*");
                doTrigger = true;
            }
            else
            {
                doTrigger |= ClearGroups(_groups);
                doTrigger |= ClearUsers(_users);
            }

            if (doTrigger)
            {
                OnStateChanged();
            }
        }

        /// <summary>
        /// Enforce true rebuilds the connection, as needed after a setting change. Enforce false
        /// keeps an open context and reopens only a missing one. Both then reload the caches, so
        /// every edit method that ends here also retries a lost connection.
        /// </summary>
        private void UpdateConnectionAndLists(bool enforce)
        {
            UpdateConnection(enforce, true);
            UpdateListsInternal();
        }

        /// <summary>
        /// The name is set as the sAMAccountName of a query-by-example principal. A null context or
        /// a blank name leaves the list cleared and empty. The example principal is disposed after
        /// the search.
        /// </summary>
        private static void UpdateGroups(PrincipalContext principalContext, List<GroupPrincipal> groups, string name)
        {
            ClearGroups(groups);

            if (principalContext != null && !string.IsNullOrWhiteSpace(name))
            {
                using (var groupPrincipal = new GroupPrincipal(principalContext))
                {
                    groupPrincipal.SamAccountName = name;
                    UpdateGroups(groupPrincipal, groups);
                }
            }
        }

        /// <summary>
        /// Same wrapper for users: the name becomes the sAMAccountName filter, and a blank name or
        /// a null context only clears the list.
        /// </summary>
        private static void UpdateUsers(PrincipalContext principalContext, List<UserPrincipal> users, string name)
        {
            ClearUsers(users);

            if (principalContext != null && !string.IsNullOrWhiteSpace(name))
            {
                using (var userPrincipal = new UserPrincipal(principalContext))
                {
                    userPrincipal.SamAccountName = name;
                    UpdateUsers(userPrincipal, users);
                }
            }
        }

        /// <summary>
        /// Reads the object SID of the entry at the server path, which is the container when one is
        /// set, otherwise the server root. Null when the attribute is missing. The raw bytes go to
        /// LantavoNewToolsPortable.ConvertSid, whose result becomes BaseSid.
        /// </summary>
        private string GetBaseSid()
        {
            var objectSid = GetAttribute("OBJECTSID");

            if (objectSid == null)
            {
                return null;
            }

            return LantavoNewToolsPortable.ConvertSid(objectSid as byte[]);
        }

        /// <summary>
        /// Instance version that takes the server from the current context and the mode from
        /// _useSsl. Since GetServerPath dereferences _principalContext, call it only while a
        /// context is open. The static overload below takes these values as arguments.
        /// </summary>
        private object GetAttribute(string name)
        {
            object result = null;

            if ((_domainSetting != null) && !string.IsNullOrWhiteSpace(name))
            {
                var path = GetServerPath();
                DirectoryEntry directoryEntry = null;

                try
                {
                    if (_useSsl)
                    {
                        // SSL mode adds Secure and Encryption to the entry's authentication. Plain
                        // mode uses the constructor's defaults.
                        directoryEntry = new DirectoryEntry(path, _domainSetting.UserName, _domainSetting.GetPassword(), AuthenticationTypes.Secure | AuthenticationTypes.Encryption);
                    }
                    else
                    {
                        directoryEntry = new DirectoryEntry(path, _domainSetting.UserName, _domainSetting.GetPassword());
                    }

                    using (var directorySearcher = new DirectorySearcher(directoryEntry))
                    {
                        // Base scope limits the search to the entry named by the path itself, so
                        // there is at most one result.
                        directorySearcher.SearchScope = SearchScope.Base;
                        directorySearcher.PropertiesToLoad.Add(name);
                        var queryResult = directorySearcher.FindAll();

                        if ((queryResult != null) && (queryResult.Count > 0))
                        {
                            if (queryResult.Count > 1)
                            {
                                LantavoTracer.TraceInfo("more then one result found ({0}) for {1}. Use first entry", queryResult.Count, name);
                            }

                            var first = queryResult[0];
                            if (first.Properties.Contains(name))
                            {
                                var values = first.Properties[name];

                                if (values.Count > 1)
                                {
                                    LantavoTracer.TraceInfo("more then one value found ({0}) for {1}. Use first entry", values.Count, name);
                                }

                                // Returns the first value as it came back, for example a byte
                                // array for binary attributes, with no conversion.
                                result = values[0];
                            }
                        }
                    }
                }
                finally
                {
                    // The entry is created outside the using block, so this finally disposes it
                    // also when the search throws.
                    directoryEntry?.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Static twin of GetAttribute for CheckDomainConnection, which has no open instance
        /// context. The server and the SSL mode come from the caller.
        /// </summary>
        private static object GetAttribute(string name, LantavoDomainSetting domainSetting, bool useSsl, string connectedServer)
        {
            object result = null;

            if ((domainSetting != null) && !string.IsNullOrWhiteSpace(name))
            {
                var path = GetServerPath(domainSetting, useSsl, connectedServer);
                DirectoryEntry directoryEntry = null;

                try
                {
                    if (useSsl)
                    {
                        directoryEntry = new DirectoryEntry(path, domainSetting.UserName, domainSetting.GetPassword(), AuthenticationTypes.Secure | AuthenticationTypes.Encryption);
                    }
                    else
                    {
                        directoryEntry = new DirectoryEntry(path, domainSetting.UserName, domainSetting.GetPassword());
                    }

                    using (var directorySearcher = new DirectorySearcher(directoryEntry))
                    {
                        directorySearcher.SearchScope = SearchScope.Base;
                        directorySearcher.PropertiesToLoad.Add(name);
                        var queryResult = directorySearcher.FindAll();

                        if ((queryResult != null) && (queryResult.Count > 0))
                        {
                            if (queryResult.Count > 1)
                            {
                                LantavoTracer.TraceInfo("more then one result found ({0}) for {1}. Use first entry", queryResult.Count, name);
                            }

                            var first = queryResult[0];
                            if (first.Properties.Contains(name))
                            {
                                var values = first.Properties[name];

                                if (values.Count > 1)
                                {
                                    LantavoTracer.TraceInfo("more then one value found ({0}) for {1}. Use first entry", values.Count, name);
                                }

                                result = values[0];
                            }
                        }
                    }
                }
                finally
                {
                    directoryEntry?.Dispose();
                }
            }

            return result;
        }

        private string GetServerPath()
        {
            if (_useSsl)
            {
                if (_domainSetting.Container == null)
                {
                    return "LDAP://{0}:636".InvariantFormat(_principalContext.ConnectedServer);
                }

                return "LDAP://{0}:636/{1}".InvariantFormat(_principalContext.ConnectedServer, _domainSetting.Container);
            }

            if (_domainSetting.Container == null)
            {
                return "LDAP://{0}".InvariantFormat(_principalContext.ConnectedServer);
            }

            return "LDAP://{0}/{1}".InvariantFormat(_principalContext.ConnectedServer, _domainSetting.Container);
        }

        /// <summary>
        /// Static twin of GetServerPath. It builds the same four forms from the arguments instead
        /// of the instance state.
        /// </summary>
        private static string GetServerPath(LantavoDomainSetting domainSetting, bool useSsl, string connectedServer)
        {
            if (useSsl)
            {
                if (domainSetting.Container == null)
                {
                    return "LDAP://{0}:636".InvariantFormat(connectedServer);
                }

                return "LDAP://{0}:636/{1}".InvariantFormat(connectedServer, domainSetting.Container);
            }

            if (domainSetting.Container == null)
            {
                return "LDAP://{0}".InvariantFormat(connectedServer);
            }

            return "LDAP://{0}/{1}".InvariantFormat(connectedServer, domainSetting.Container);
        }

        /// <summary>
        /// Unsubscribes first, so no setting change reconnects during teardown. It then disposes
        /// the cached principals and the context. _disposed is set even when disposing is false,
        /// and from then on the public methods stop working.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_domainSetting != null)
                    {
                        _domainSetting.ObjectChanged -= DomainSetting_ObjectChanged;
                    }

                    // Clearing the caches disposes every cached principal, including ones that
                    // callers still hold references to.
                    ClearGroups(_groups);
                    ClearUsers(_users);

                    if (_principalContext != null)
                    {
                        _principalContext.Dispose();
                    }
                }

                _disposed = true;
            }
        }

        [LantavoTraceEntryExit]
        public void Dispose()
        {
            // Runs the full teardown and tells the garbage collector to skip finalization of this
            // object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
