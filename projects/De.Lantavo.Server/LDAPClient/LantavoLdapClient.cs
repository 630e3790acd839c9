/*
 * Wraps one LDAP connection whose life follows a domain setting: Initialize opens it and
 * subscribes to the setting's change event, and each later change closes and reopens it under
 * SyncLock. Opening binds with the configured credentials, reads the SID of the configured
 * container into BaseSid, and moves ConnectionState through states that notify the constructor's
 * callback. Search and the instance GetAttributes run their requests on that connection under the
 * same lock and return empty results while there is none. The static members work without an
 * instance, such as checking settings on a throwaway connection.
 */
using De.DorraRo;
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Net;

namespace De.Lantavo.Server.LDAPClient
{
    public class LantavoLdapClient : IDisposable
    {
        /// <summary>
        /// Null while LDAP is inactive, the settings are invalid or opening failed; Search then
        /// returns an empty list and GetAttributes an empty dictionary, without a request.
        /// </summary>
        private LdapConnection _connection;

        /// <summary>
        /// Starts Inactive; an open moves through Validating to Active on success or to Error on
        /// failure, and tearing down a connection passes through Closing back to Inactive.
        /// </summary>
        private LantavoConnectionState _connectionState = LantavoConnectionState.Inactive;

        public LantavoConnectionState ConnectionState
        {
            get
            {
                return _connectionState;
            }

            // Acts only on a real change, so assigning the same state again neither traces nor
            // invokes the callback; when the change comes from a settings event, the callback runs
            // while SyncLock is held.
            private set
            {
                if (_connectionState != value)
                {
                    LantavoTracer.TraceInfo("{0} changes from {1} to {2}", "ConnectionState", _connectionState, value);

                    _connectionState = value;
                    _callbackConnectionStateChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Set from the container's OBJECTSID when a connection opens and cleared when one closes;
        /// it is also null when that attribute was not returned or could not be converted.
        /// </summary>
        public string BaseSid { get; private set; }

        private readonly LantavoDomainSetting _domainSetting;
        /// <summary>
        /// May be null; the state setter invokes it through a null-conditional call.
        /// </summary>
        private readonly Action _callbackConnectionStateChanged;
        private bool _disposed;

        /// <summary>
        /// Public, so callers can hold it across several calls; Search, the instance GetAttributes
        /// and settings-driven reconnects all lock on it.
        /// </summary>
        public object SyncLock { get; } = new object();

        public LantavoLdapClient(LantavoDomainSetting domainSetting, Action callbackConnectionStateChanged)
        {
            _domainSetting = domainSetting ?? throw new ArgumentNullException(nameof(domainSetting));
            _callbackConnectionStateChanged = callbackConnectionStateChanged;
        }

        /// <summary>
        /// Opening errors are only traced, so the subscription below is still made and a later
        /// settings change can retry the connection.
        /// </summary>
        public void Initialize()
        {
            try
            {
                UpdateConnection();
            }
            catch (Exception x)
            {
                LantavoTracer.TraceException(x);
            }

            // Dispose removes this handler again.
            _domainSetting.ObjectChanged += DomainSetting_ObjectChanged;
        }

        /// <summary>
        /// Rebuilds the connection under SyncLock, so a running Search or GetAttributes finishes on
        /// the old connection before it is closed; once disposed, changes are ignored.
        /// </summary>
        private void DomainSetting_ObjectChanged(object sender, EventArgs e)
        {
            if (_disposed)
            {
                return;
            }

            try
            {
                lock (SyncLock)
                {
                    UpdateConnection();
                }
            }
            catch (Exception x)
            {
                LantavoTracer.TraceException(x);
            }
        }

        /// <summary>
        /// Search for LDAP attribute filter. Pay attention that this function will not return disabled users and only returns normal user accounts.
        /// </summary>
        /// <param name="baseDN">distinguished name of the search base</param>
        /// <param name="ldapFilter">additional filter without surrounding parentheses, e.g. SAMAccountName=user</param>
        /// <param name="attributeList">attributeList=TELEPHONENUMBER,OBJECTSID</param>
        /// <returns>Returns list of dictionaries for each entry and the key value pairs of the attributes name and value for each entry.</returns>
        public IReadOnlyCollection<Dictionary<string, string>> Search(string baseDN, string ldapFilter, params string[] attributeList)
        {
            var searchResults = new List<Dictionary<string, string>>();

            lock (SyncLock)
            {
                if (_connection != null)
                {
                    // The caller's filter is ANDed with the fixed account clauses; for example,
                    // SAMAccountName=user becomes (&(fixed clauses)(SAMAccountName=user)), and
                    // with an empty filter only the fixed clauses apply.
                    var filter = !string.IsNullOrEmpty(ldapFilter) ? LantavoNewToolsPortable.InvariantGuardedFormat("(&(!(userAccountControl:1.2.840.113556.1.4.803:=2))(sAMAccountType=805306368)({0}))", ldapFilter) : LantavoNewToolsPortable.InvariantGuardedFormat("(&(!(userAccountControl:1.2.840.113556.1.4.803:=2))(sAMAccountType=805306368))");
                    var searchRequest = new SearchRequest(baseDN, filter, SearchScope.Subtree, attributeList);
                    // Runs synchronously while SyncLock is held, so other searches and reconnects
                    // wait for it; an error from the request is not caught here and reaches the
                    // caller.
                    var response = (SearchResponse)_connection.SendRequest(searchRequest);

                    foreach (SearchResultEntry entry in response.Entries)
                    {
                        var keyValues = new Dictionary<string, string>();
                        // Each result carries its distinguished name under DN; attribute keys are
                        // upper-cased invariantly, so objectSid comes back as OBJECTSID.
                        keyValues["DN"] = entry.DistinguishedName;

                        foreach (string attribute in entry.Attributes.AttributeNames)
                        {
                            // A failure on one attribute is traced and only that key is left out;
                            // the rest of the entry is still collected.
                            try
                            {
                                // OBJECTSID is binary, so only its first value is read as bytes
                                // and converted; any other attribute is read as text and its
                                // values joined with commas, e.g. values a and b give "a,b".
                                if (string.Equals(attribute, "OBJECTSID", StringComparison.OrdinalIgnoreCase))
                                {
                                    keyValues[attribute.ToUpperInvariant()] = LantavoNewToolsPortable.ConvertSid(entry.Attributes[attribute].GetValues(typeof(byte[]))[0] as byte[]);
                                }
                                else
                                {
                                    keyValues[attribute.ToUpperInvariant()] = string.Join(",", entry.Attributes[attribute].GetValues(typeof(string)));
                                }
                            }
                            catch (Exception x)
                            {
                                LantavoTracer.TraceException(x);
                            }
                        }

                        searchResults.Add(keyValues);
                    }
                }
            }

            return searchResults;
        }

        /// <summary>
        /// reads the requested attributes of a single LDAP entry using the connection of this instance.
        /// </summary>
        /// <param name="baseDN">distinguished name of the entry</param>
        /// <param name="attributeList">attributeList=TELEPHONENUMBER,OBJECTSID</param>
        /// <returns>Returns list of all attributes containing the key value pairs of the attributes.</returns>
        public IReadOnlyDictionary<string, string> GetAttributes(string baseDN, params string[] attributeList)
        {
            // Passes the current connection, null or not, to the static overload while holding the
            // lock.
            lock (SyncLock)
            {
                return GetAttributes(_connection, baseDN, attributeList);
            }
        }

        /// <summary>
        /// Reads only the entry named by baseDN and takes the first entry of the response; unlike
        /// Search, every attribute is read as bytes and passed through ConvertSid, and one that
        /// fails is traced and left out.
        /// </summary>
        public static IReadOnlyDictionary<string, string> GetAttributes(DirectoryConnection connection, string baseDN, params string[] attributeNames)
        {
            var searchResults = new Dictionary<string, string>();

            if (connection != null)
            {
                // The cast selects the SearchRequest constructor that takes a string filter, here
                // passing none.
                var searchRequest = new SearchRequest(baseDN, (string)null, SearchScope.Base, attributeNames);
                var response = (SearchResponse)connection.SendRequest(searchRequest);
                var entry = response.Entries[0];

                searchResults["DN"] = entry.DistinguishedName;

                foreach (string attribute in entry.Attributes.AttributeNames)
                {
                    try
                    {
                        var values = entry.Attributes[attribute].GetValues(typeof(byte[]));
                        searchResults[attribute.ToUpperInvariant()] = LantavoNewToolsPortable.ConvertSid(values[0] as byte[]);
                    }
                    catch (Exception x)
                    {
                        LantavoTracer.TraceException(x);
                    }
                }
            }

            return searchResults;
        }

        /// <summary>
        /// Tests settings on its own connection without touching any instance: true only when the
        /// settings are valid, the bind succeeds and the SID lookup does not throw; a missing SID
        /// still counts as success, and every failure is traced and gives false.
        /// </summary>
        public static bool CheckDomainConnection(LantavoDomainSetting domainSetting)
        {
            bool result = false;

            if (domainSetting != null)
            {
                try
                {
                    if (domainSetting.IsValid())
                    {
                        var networkCredential = new NetworkCredential(domainSetting.UserName, domainSetting.GetPassword());

                        // The using block disposes this test connection on every path.
                        using (var connection = new LdapConnection(new LdapDirectoryIdentifier(domainSetting.ServerName), networkCredential))
                        {
                            connection.Bind();

                            var baseSid = GetBaseSid(connection, domainSetting.Container);
                            LantavoTracer.TraceInfo("BaseSid: '{0}'", baseSid != null ? baseSid : "<n.a.>");
                            result = true;
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Domain Setting are invalid ({0})", domainSetting);
                    }
                }
                catch (Exception x)
                {
                    LantavoTracer.TraceException(x);
                }
            }
            else
            {
                LantavoTracer.TraceInfo("Domain Setting object is null");
            }

            return result;
        }

        /// <summary>
        /// Closing first is required because OpenConnection does nothing while a connection exists,
        /// so a changed setting would otherwise not take effect.
        /// </summary>
        private void UpdateConnection()
        {
            CloseConnection();
            OpenConnection();
        }

        private void OpenConnection()
        {
            if (_connection == null)
            {
                LantavoTracer.TraceInfo("Open LDAP connection");

                // A fresh open is expected to start from Inactive, which CloseConnection always
                // leaves behind; any other state is only traced.
                if (ConnectionState != LantavoConnectionState.Inactive)
                {
                    LantavoTracer.TraceWarning("Unexpected connection state ({0})", ConnectionState);
                }

                try
                {
                    // An inactive setting leaves the client Inactive with no connection, while an
                    // active but invalid one ends in Error.
                    if (_domainSetting.IsActive())
                    {
                        ConnectionState = LantavoConnectionState.Validating;

                        if (_domainSetting.IsValid())
                        {
                            LantavoTracer.TraceInfo("Domain Setting are valid ({0})", _domainSetting);

                            var networkCredential = new NetworkCredential(_domainSetting.UserName, _domainSetting.GetPassword());
                            var directoryIdentifier = new LdapDirectoryIdentifier(_domainSetting.ServerName);

                            _connection = new LdapConnection(directoryIdentifier, networkCredential);
                            // If Bind or the SID lookup throws, the catch blocks below dispose the
                            // half-made connection through ErrorConnection.
                            _connection.Bind();

                            BaseSid = GetBaseSid(_domainSetting.Container);
                            LantavoTracer.TraceInfo("BaseSid: '{0}'", BaseSid != null ? BaseSid : "<n.a.>");

                            // Active is set only after both the bind and the SID lookup have
                            // returned.
                            ConnectionState = LantavoConnectionState.Active;
                        }
                        else
                        {
                            ErrorConnection();
                            LantavoTracer.TraceError("Domain Setting are invalid ({0})", _domainSetting);
                        }
                    }
                    else
                    {
                        ConnectionState = LantavoConnectionState.Inactive;
                        LantavoTracer.TraceInfo("LDAP is inactive");
                    }
                }
                catch (ObjectDisposedException odx)
                {
                    // Every catch block does the same recovery through ErrorConnection; they
                    // differ only in the traced message.
                    ErrorConnection();
                    LantavoTracer.TraceExceptionMessageAndType(odx, "The connection handle is not valid.");
                }
                catch (InvalidOperationException iox)
                {
                    ErrorConnection();
                    LantavoTracer.TraceExceptionMessageAndType(iox, "An invalid operation occurred.");
                }
                catch (DirectoryOperationException doox)
                {
                    ErrorConnection();
                    LantavoTracer.TraceExceptionMessageAndType(doox, "LDAP server has send an error response.");
                }
                catch (ArgumentException aext)
                {
                    ErrorConnection();
                    LantavoTracer.TraceExceptionMessageAndType(aext, "Name of server is incorrect.");
                }
                catch (LdapException lex)
                {
                    ErrorConnection();
                    LantavoTracer.TraceExceptionMessageAndType(lex, "A general LDAP error occurred.");
                }
                catch (Exception x)
                {
                    ErrorConnection();
                    LantavoTracer.TraceException(x);
                }
            }
        }

        /// <summary>
        /// The Error state lasts until the next settings change, because CloseConnection then finds
        /// no connection and resets the state to Inactive before reopening.
        /// </summary>
        private void ErrorConnection()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }

            ConnectionState = LantavoConnectionState.Error;
        }

        /// <summary>
        /// Ends in Inactive on every path, even with no connection; with one, it first passes
        /// through Closing and clears BaseSid, so observers see Closing and then Inactive.
        /// </summary>
        private void CloseConnection()
        {
            if (_connection != null)
            {
                LantavoTracer.TraceInfo("Close LDAP connection");

                if (ConnectionState != LantavoConnectionState.Active)
                {
                    LantavoTracer.TraceWarning("Unexpected connection state ({0})", ConnectionState);
                }

                ConnectionState = LantavoConnectionState.Closing;
                BaseSid = null;

                _connection.Dispose();
                _connection = null;
            }

            ConnectionState = LantavoConnectionState.Inactive;
        }

        private string GetBaseSid(string baseDN)
        {
            return GetBaseSid(_connection, baseDN);
        }

        /// <summary>
        /// Returns the container's SID string or null; the lookup by OBJECTSID matches because
        /// GetAttributes upper-cases its keys.
        /// </summary>
        private static string GetBaseSid(LdapConnection connection, string baseDN)
        {
            var attributeList = new[] { "OBJECTSID" };

            string result = null;
            string DN = LantavoNewToolsPortable.InvariantGuardedFormat(baseDN);

            var searchResults = GetAttributes(connection, DN, attributeList);
            if (searchResults != null)
            {
                string value;

                foreach (string attribute in attributeList)
                {
                    if (searchResults.TryGetValue(attribute, out value))
                    {
                        if (string.CompareOrdinal(attribute, "OBJECTSID") == 0)
                        {
                            result = value;
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Unsubscribes from setting changes and disposes the connection only on the first call;
        /// later calls do nothing, and ConnectionState and BaseSid keep their last values.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_domainSetting != null)
                    {
                        _domainSetting.ObjectChanged -= DomainSetting_ObjectChanged;
                    }
                    if (_connection != null)
                    {
                        _connection.Dispose();
                    }
                }

                _disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // Keeps the runtime from running a finalizer for this object after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
        }
    }
}
