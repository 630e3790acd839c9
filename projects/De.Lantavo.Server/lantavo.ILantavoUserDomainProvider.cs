/*
 * Contract built on System.DirectoryServices.AccountManagement for a directory of users and
 * groups. It exposes read-only user and group collections, an active flag with a state-change
 * event, and membership lookups by principal or by name. Users and groups are created, edited,
 * deleted and linked by name, passwords are checked or changed, and a group principal is mapped to
 * a role name.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;

namespace De.Lantavo.Server
{
    public interface ILantavoUserDomainProvider
    {
        IReadOnlyCollection<UserPrincipal> Users { get; }
        IReadOnlyCollection<GroupPrincipal> Groups { get; }
        bool IsActive { get; }
        void Initialize();

        event EventHandler<EventArgs> StateChanged;

        IReadOnlyCollection<GroupPrincipal> GetUserGroups(UserPrincipal userPrincipal);
        IReadOnlyCollection<GroupPrincipal> GetUserGroups(string userName);
        IReadOnlyCollection<UserPrincipal> GetGroupUsers(GroupPrincipal groupPrincipal);
        IReadOnlyCollection<UserPrincipal> GetGroupUsers(string groupName);

        void AddUserToGroup(string userName, string groupName);
        void RemoveUserFromGroup(string userName, string groupName);
        /// <summary>
        /// Returns the matched UserPrincipal, while CheckCredential returns only a bool for the
        /// same user name and password pair.
        /// </summary>
        UserPrincipal GetAuthenticatedUser(string userName, string password);
        bool CheckCredential(string userName, string password);
        void ChangePassword(string userName, string password);
        void DeleteGroup(string groupName);
        void DeleteUser(string userName);
        void EditGroup(string groupName, string newGroupName, string description, string displayName, string userPrincipalName);
        /// <summary>
        /// enabled is a nullable bool, the same type as UserPrincipal.Enabled; the parameters after
        /// newUserName follow UserPrincipal properties by name.
        /// </summary>
        void EditUser(string userName, string newUserName, string description, string displayName, string userPrincipalName, bool? enabled, string homeDirectory, string homeDrive, string givenName, string middleName, string surname, string emailAddress, string voiceTelephoneNumber, string employeeId);
        void NewGroup(string groupName, string description, string displayName, string userPrincipalName);
        void NewUser(string userName, string description, string displayName, string userPrincipalName, bool? enabled, string homeDirectory, string homeDrive, string givenName, string middleName, string surname, string emailAddress, string voiceTelephoneNumber, string employeeId);
        string GetRoleNameFromGroupPrincipalName(GroupPrincipal groupPrincipal);
    }
}
