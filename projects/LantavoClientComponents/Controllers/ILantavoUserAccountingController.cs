using System.Collections.Generic;
using System.Collections.ObjectModel;
using De.DorraRo;

namespace De.Lantavo.Client.Common.Controllers {
    using System;
    using System.ComponentModel;
    using De.DorraRo.Model;

    public interface ILantavoUserAccountingController : ILantavoAuthenticationProvider, INotifyPropertyChanged, ILantavoSecurePrintingValidationProvider, ILantavoController, ILantavoDownloadAcceptor {
        /// <summary>
        /// Gets a list off all users.
        /// </summary>
        /// <value>All users.</value>
        ObservableCollection<LantavoUser> AllUsers { get; }

        /// <summary>
        /// Gets a list of all active users.
        /// </summary>
        /// <value>A list of all active users.</value>
        ObservableCollection<LantavoUser> ActiveUsers { get; }

        /// <summary>
        /// Gets a list of all users that are visible in the UI ihmi for selecting a user.
        /// </summary>
        /// <value>A list of all users that are visible in the UI ihmi for selecting a user</value>
        ObservableCollection<LantavoUser> VisibleUsers { get; }

        /// <summary>
        /// Gets a list of all available roles.
        /// </summary>
        /// <value>AvailableRoles.</value>
        ObservableCollection<LantavoRole> AvailableRoles { get; }

        /// <summary>
        /// Gets the active roles for the current user.
        /// </summary>
        /// <value>The active roles.</value>
        ObservableCollection<LantavoRole> ActiveRoles { get; }

        /// <summary>
        /// Gets all available features.
        /// </summary>
        /// <value>AvailableFeatures.</value>
        ObservableCollection<LantavoFeature> AvailableFeatures { get; }

        /// <summary>
        /// Gets an observable collection of all defined optional accounting fields.
        /// </summary>
        /// <value>An observable collection of all defined optional accounting fields.</value>
        ObservableCollection<LantavoAccountingFieldContainer> AccountingFields { get; }

        /// <summary>
        /// Returns the active domain to role dictionary.
        /// </summary>
        /// <value>The active domain to role dictionary.</value>
        Dictionary<string, string> DomainGroupToRoleDictionary { get; }

        /// <summary>
        /// Gets the domain attribute to programmatic name dictionary.
        /// </summary>
        /// <value>The domain attribute to programmatic name dictionary.</value>
        Dictionary<string, string> DomainAttributeToPropertyDictionary { get; }

        /// <summary>
        /// Gets the domain groups.
        /// </summary>
        /// <value>The domain groups.</value>
        List<string> DomainGroups { get; }

        /// <summary>
        /// Gets a value indicating whether anonymous usage allowed.
        /// </summary>
        /// <value><c>true</c> if anonymous usage allowed; otherwise, <c>false</c>.</value>
        bool IsAnonymousUsageAllowed { get; }

        /// <summary>
        /// Gets a value indicating weather an authentication is needed or not. This value is normlay set to <c>true</c>.
        /// </summary>
        /// <value><c>true</c> if authentication is needed; otherwise, <c>false</c>.</value>
        bool EnforceSecuredPrint { get; }

        /// <summary>
        /// Gets a value indicating from server if the anonymous usage is allowed.
        /// </summary>
        /// <value><c>true</c> if anonymous usage allowed by server; otherwise, <c>false</c>.</value>
        bool IsAnonymousUsageAllowedByServer { get; }

        /// <summary>
        /// Gets or sets a value if the anonymous usage is allowed by client.
        /// </summary>
        /// <value><c>true</c> if anonymous usage allowed by client; otherwise, <c>false</c>.</value>
        bool IsAnonymousUsageAllowedByClient { get; set; }

        /// <summary>
        /// Gets a value indicating whether accounting fields should be clear after submit print or not.
        /// </summary>
        /// <value>Gets a value indicating whether accounting fields should be clear after submit print or not.</value>
        bool ClearAccountingAfterSubmitPrint { get; }

        /// <summary>
        /// Gets a value indicating whether accounting fields should be clear after submit copy or not.
        /// </summary>
        /// <value>Gets a value indicating whether accounting fields should be clear after submit copy or not.</value>
        bool ClearAccountingAfterSubmitCopy { get; }

        /// <summary>
        /// Gets a value indicating whether accounting fields should be clear after submit scan or not.
        /// </summary>
        /// <value>Gets a value indicating whether accounting fields should be clear after submit scan or not.</value>
        bool ClearAccountingAfterSubmitScan { get; }

        /// <summary>
        /// The interval for pulling the domain server snychronization.
        /// </summary>
        /// <value>The interval for pulling the domain server snychronization.</value>
        int DomainServerPollingInterval { get; }

        /// <summary>
        /// Gets the name of the domain server.
        /// </summary>
        /// <value>The name of the domain server.</value>
        string DomainServerName { get; }

        /// <summary>
        /// Gets the container of the domain.
        /// </summary>
        /// <value>The container of the domain.</value>
        string DomainContainer { get; }

        /// <summary>
        /// Gets the user name for the domain.
        /// </summary>
        /// <value>The user name for the domain.</value>
        string DomainUserName { get; }

        /// <summary>
        /// Gets the password for the domain.
        /// </summary>
        /// <value>The password for the domain.</value>
        string DomainPassword { get; }

        /// <summary>
        /// Gets the domain connection state.
        /// </summary>
        /// <value>The domain connection state.</value>
        LantavoConnectionState DomainConnectionState { get; }

        /// <summary>
        /// Gets a value indicating whether authenticate by card is allowed by the domain.
        /// </summary>
        /// <value><c>true</c> if authenticate by card is allowed by the domain; otherwise, <c>false</c>.</value>
        bool DomainAllowAuthenticateByCard { get; }

        /// <summary>
        /// Occurs when available features have been updated successfully.
        /// </summary>
        event EventHandler<EventArgs> AvailableFeaturesUpdatedSuccessfully;

        /// <summary>
        /// Occurs when available roles have been updated successfully.
        /// </summary>
        event EventHandler<EventArgs> AvailableRolesUpdatedSuccessfully;

        /// <summary>
        /// Occurs when users have been updated successfully.
        /// </summary>
        event EventHandler<EventArgs> UsersUpdatedSuccessfully;

        /// <summary>
        /// Occurs when all users have been updated successfully.
        /// </summary>
        event EventHandler<EventArgs> AllUsersUpdatedSuccessfully;

        /// <summary>
        /// Occurs when visible users have been updated successfully.
        /// </summary>
        event EventHandler<EventArgs> VisibleUsersUpdatedSuccessfully;

        /// <summary>
        /// Occurs when active users have been updated successfully.
        /// </summary>
        event EventHandler<EventArgs> ActiveUsersUpdatedSuccessfully;

        /// <summary>
        /// Occurs when the accounting fields have been updated successfully.
        /// </summary>
        event EventHandler<EventArgs> AccountingFieldsUpdatedSuccessfully;

        /// <summary>
        /// Occurs when user authentication is required.
        /// </summary>
        event EventHandler<EventArgs> UserAuthenticationRequired;

        /// <summary>
        /// Occurs when the domain attribute to property dictionary has been updated.
        /// </summary>
        event EventHandler<EventArgs> DomainAttributeToPropertyDictionaryUpdated;

        /// <summary>
        /// Occurs when the domain group to role dictionary has been updated.
        /// </summary>
        event EventHandler<EventArgs> DomainGroupToRoleDictionaryUpdated;

        /// <summary>
        /// Occurs when the domain groups has been updated.
        /// </summary>
        event EventHandler<EventArgs> DomainGroupsUpdated;

        /// <summary>
        /// Saves or deletes the users.
        /// </summary>
        /// <param name="itemsToBeSaved">The items to be saved.</param>
        /// <param name="itemsToBeDeleted">The items to be deleted.</param>
        /// <param name="asynchronously">if set to <c>true</c> save operation works async.</param>
        void SaveOrDeleteUsers(IEnumerable<LantavoUser> itemsToBeSaved, IEnumerable<LantavoUser> itemsToBeDeleted, bool asynchronously);

        /// <summary>
        /// Authenticates the user.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <returns>LantavoAuthenticationContainer.</returns>
        LantavoAuthenticationContainer AuthenticateUser(LantavoCredential credentials);

        /// <summary>
        /// Tries to authenticate the user.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="isAnonymousUsageAllowed">A value indicating whether anonymous usage is allowed.</param>
        /// <returns><c>true</c> if the user could be authenticated; otherwise <c>false</c>.</returns>
        bool TryAuthenticateUser(LantavoCredential credentials, Boolean? isAnonymousUsageAllowed);

        /// <summary>
        /// Tries to authenticate the user.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="isAnonymousUsageAllowed">A value indicating whether anonymous usage is allowed.</param>
        /// <returns>The result of the authentication attempt.</returns>
        string TryAuthenticateUser2(LantavoCredential credentials, Boolean? isAnonymousUsageAllowed);

        /// <summary>
        /// Disconnects the current user.
        /// </summary>
        void DisconnectCurrentUser();

        /// <summary>
        /// Disconnects the specified user.
        /// </summary>
        /// <param name="authenticationToken">The authentication token.</param>
        void DisconnectUser(Guid authenticationToken);

        /// <summary>
        /// Saves the or deletes roles.
        /// </summary>
        /// <param name="itemsToBeSaved">The items to be saved.</param>
        /// <param name="itemsToBeDeleted">The items to be deleted.</param>
        /// <param name="asynchronously">if set to <c>true</c> save operation works async.</param>
        void SaveOrDeleteRoles(IEnumerable<LantavoRole> itemsToBeSaved, IEnumerable<LantavoRole> itemsToBeDeleted, bool asynchronously);

        /// <summary>
        /// Saves the role.
        /// </summary>
        /// <param name="role">The role.</param>
        void SaveRole(LantavoRole role);

        /// <summary>
        /// Deletes the role.
        /// </summary>
        /// <param name="role">The role.</param>
        void DeleteRole(LantavoRole role);

        /// <summary>
        /// Updates a setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        void UpdateSetting(LantavoUserAccountingSetting setting);

        /// <summary>
        /// Saves the accounting item.
        /// </summary>
        /// <param name="itemsToBeSaved">The items to be saved.</param>
        /// <param name="itemsToBeDeleted">The items to be deleted.</param>
        /// <param name="tagId">The tag id.</param>
        /// <param name="asynchronously">if set to <c>true</c> save operation works async.</param>
        void SaveOrDeleteAccountingItems(IEnumerable<LantavoAccountingItem> itemsToBeSaved, IEnumerable<LantavoAccountingItem> itemsToBeDeleted, int tagId, bool asynchronously);

        /// <summary>
        /// Authenticates the accounting item.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <returns>LantavoAccountingItem.</returns>
        LantavoAccountingItem AuthenticateAccountingItem(LantavoCredential credentials);

        /// <summary>
        /// Checks whether the given domain setting can reach its domain server, and returns true if
        /// it can. The setting is passed in as an argument rather than taken from the Domain
        /// properties, so a setting can be tested before it is applied.
        /// </summary>
        bool CheckDomainConnection(LantavoDomainSetting domainSetting);
    }
}
