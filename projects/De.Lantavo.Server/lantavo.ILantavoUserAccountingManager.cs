using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using De.DorraRo;
using De.DorraRo.Crypto;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Adds domain users and groups to the base accounting contract.
    /// </summary>
    public interface ILantavoUserAccountingManager : ILantavoUserAccountingManagerBase
    {
        LantavoDomainSetting DomainSetting { get; }
        /// <summary>
        /// Builds a local user from the domain account with the given roles and features.
        /// </summary>
        LantavoUser CreateUserFromDomain(System.DirectoryServices.AccountManagement.UserPrincipal userPrincipal, Tuple<IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> rolesFeatures);
        IEnumerable<string> GetDomainGroups();
        /// <summary>
        /// Authenticates the user of the credentials for the session and gives its claims and session token.
        /// </summary>
        LantavoAuthenticationContainer AuthenticateUser(LantavoCredential credentials, LantavoSessionInfo session);
    }
}
