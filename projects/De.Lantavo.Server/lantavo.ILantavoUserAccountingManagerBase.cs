/*
 * Contract for user accounting: users, roles and features, accounting fields and items, and its
 * own setting with a change event. It authenticates a credential either to find the matching user
 * or against a given user. Users are queried through LINQ expression predicates, and it exposes
 * authentication services for users and accounting items, master secret material and session
 * salts. Boolean properties expose policy such as anonymous use, secured print and clearing
 * accounting after print, copy or scan.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using De.DorraRo;
using De.DorraRo.Crypto;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public interface ILantavoUserAccountingManagerBase : ILantavoUserAccountingProvider
    {
        LantavoConnectionState ConnectionState { get; }
        LantavoUser GetAuthenticatedUser(ILantavoCredential credential);
        /// <summary>
        /// Unlike GetAuthenticatedUser, the user is already known here and the result is only a
        /// bool.
        /// </summary>
        bool AuthenticateUser(LantavoUser user, ILantavoCredential credential);
        Tuple<IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> GetAllRolesAndFeatures();
        /// <summary>
        /// Gives users, roles and features together as one tuple, in that order as Item1, Item2 and
        /// Item3.
        /// </summary>
        Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> GetAllUsersRolesAndFeatures();
        /// <summary>
        /// Takes an Expression rather than a plain delegate, so the predicate stays an expression
        /// tree that can be inspected or translated by a query provider.
        /// </summary>
        IEnumerable<LantavoUser> GetUsers(Expression<Func<LantavoUser, bool>> predicate);
        LantavoUser GetFirstUser(Expression<Func<LantavoUser, bool>> predicate);
        IEnumerable<byte[]> GetSessionSalts();
        void SaveRole(LantavoRole role);
        void DeleteRole(LantavoRole entity);
        LantavoRole LoadAnonymousRole();
        void SaveUsers(IEnumerable<LantavoUser> items);
        void SaveRoles(IEnumerable<LantavoRole> items);
        IEnumerable<LantavoAccountingFieldContainer> RetrieveAllAccountingFields();
        /// <summary>
        /// tagId is passed apart from the items, so one call saves the whole batch under a single
        /// tag id.
        /// </summary>
        void SaveAccountingItems(IEnumerable<LantavoAccountingItem> items, int tagId);
        LantavoAccountingItem FindAccountingItemById(int id);
        void SaveSetting(LantavoUserAccountingSetting setting);
        LantavoUserAccountingSetting GetSetting();

        void Initialize();
        ILantavoAuthenticationService<LantavoUser> UserAuthenticationService { get; }
        ILantavoAuthenticationService<LantavoAccountingItem> AccountingItemAuthenticationService { get; }
        LantavoMasterSecretServerProvider MasterSecretServerProvider { get; }
        string PublicServerMasterKey { get; }
        bool IsAnonymousUsageAllowed { get; }
        bool EnforceSecuredPrint { get; }
        bool ClearAccountingAfterSubmitPrint { get; }
        bool ClearAccountingAfterSubmitCopy { get; }
        bool ClearAccountingAfterSubmitScan { get; }
        event EventHandler<EventArgs> SettingChanged;
    }
}
