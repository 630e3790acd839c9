using System;
using System.Globalization;

using De.DorraRo;
using De.DorraRo.Crypto;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Implements the ILantavoAuthenticationService for accounting items.
    /// </summary>
    public class LantavoAccountingItemAuthenticationService : ILantavoAuthenticationService<LantavoAccountingItem>
    {
        private readonly ILantavoSaltGenerator _saltGenerator;
        private readonly ILantavoUserAccountingManagerBase _userAccountingManager;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the LantavoAccountingItemAuthenticationService class.
        /// </summary>
        /// <param name="userAccountingManager">The User accounting manager.</param>
        /// <param name="saltGenerator">The salt generator.</param>
        public LantavoAccountingItemAuthenticationService
        (
            ILantavoUserAccountingManagerBase userAccountingManager,
            ILantavoSaltGenerator saltGenerator
        )
        {
            if (userAccountingManager == null)
            {
                throw new ArgumentNullException("userAccountingManager");
            }

            if (saltGenerator == null)
            {
                throw new ArgumentNullException("saltGenerator");
            }

            _userAccountingManager = userAccountingManager;
            _saltGenerator = saltGenerator;
        }

        #endregion // Constructors


        #region Authenticate

        public LantavoAccountingItem Authenticate(ILantavoCredential credentials)
        {
            LantavoAccountingItem result = null;

            if (credentials == null)
            {
                throw new ArgumentNullException("credentials");
            }

            // The identifier must be an integer in invariant culture; a non-numeric identifier
            // makes int.Parse throw instead of returning null.
            int id = int.Parse(credentials.Identifier, CultureInfo.InvariantCulture);

            LantavoAccountingItem accountingItem = _userAccountingManager.FindAccountingItemById(id);

            // The accounting item must not only be found, it must also not be deleted and must be active
            if (accountingItem != null &&
                (accountingItem.IsDeleted ||
                !accountingItem.IsActive)
               )
            {
                accountingItem = null;
            }

            // Deleted or inactive items were cleared above, so they fail here exactly like items
            // that were not found.
            if (accountingItem != null)
            {
                // Without a session token the password is decrypted with the master secret
                // provider and checked against the stored salted server secret.
                if (credentials.Token == null)
                {
                    // Must run before reading credentials.Password, which the secret check below
                    // uses.
                    credentials.SetDecryptedPassword(_userAccountingManager.MasterSecretServerProvider);

                    if (LantavoNewTools.CheckSecret(accountingItem.ServerAuthenticationSecret, accountingItem.ServerAuthenticationSalt, credentials.Password))
                    {
                        result = accountingItem;
                    }
                }
                else
                {
                    // With a token, the check uses the two session salts and the stored server
                    // secret, and the password is never read.
                    if (
                        LantavoNewTools.CheckToken(
                            credentials.Token,
                            credentials.SessionSalt,
                            credentials.SessionSalt2,
                            accountingItem.ServerAuthenticationSecret))
                    {
                        result = accountingItem;
                    }
                }
            }

            // Null for every failure: unknown, deleted or inactive item, wrong password or bad
            // token.
            return result;
        }

        #endregion // Authenticate


        #region CreateCredentials

        /// <summary>
        /// Creates new credentials for the specified entity
        /// </summary>
        /// <remarks>Set the <see cref="LantavoUser.Password">Clear text password</see> that must be used to encrypt.</remarks>
        /// <param name="entity">The entity for which the credentials were created.</param>
        public void CreateCredentials(LantavoAccountingItem entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            } 
            
            // Each secret gets its own salt; Password must hold the clear text before this call.
            entity.ServerAuthenticationSalt = _saltGenerator.GetSalt();
            entity.ServerAuthenticationSecret = LantavoNewTools.CreateSecret(entity.ServerAuthenticationSalt, entity.Password);

            entity.ClientAuthenticationSalt = _saltGenerator.GetSalt();
            entity.ClientAuthenticationSecret = LantavoNewTools.CreateSecret(entity.ClientAuthenticationSalt, entity.Password);
        }

        #endregion // CreateCredentials


        #region CheckCredentials

        /// <summary>
        /// Checks if the credentials of the specified <paramref name="entity"/> are valid.
        /// </summary>
        /// <param name="entity">The entity to check.</param>
        /// <returns>true if the credentials are valid.</returns>
        public bool CheckCredentials(LantavoAccountingItem entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // Presence check only; the stored secrets are not compared with any password.
            return entity.ServerAuthenticationSalt != null &&
                          entity.ServerAuthenticationSecret != null &&
                          entity.ClientAuthenticationSalt != null &&
                          entity.ClientAuthenticationSecret != null;
        }

        #endregion // CheckCredentials
    }
}
