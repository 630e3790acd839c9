/*
 * Handles user login and credential setup: Authenticate hands the whole credential to the user
 * accounting manager, which decides which user, if any, is returned. CreateCredentials derives a
 * server secret and a client secret from the entity's Password, each with its own salt from the
 * salt generator. CheckCredentials reports whether all four of these values are present.
 */
using System;

using De.DorraRo;
using De.DorraRo.Crypto;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public class LantavoUserAuthenticationService : ILantavoAuthenticationService<LantavoUser>
    {
        private readonly ILantavoSaltGenerator _saltGenerator;
        private readonly ILantavoUserAccountingManagerBase _userAccountingManager;

        #region Constructors

        /// <summary>
        /// Both dependencies are required; a null argument throws ArgumentNullException.
        /// </summary>
        public LantavoUserAuthenticationService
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

        /// <summary>
        /// Only a null credential is rejected here; lookup, password or token checks and the result
        /// all come from GetAuthenticatedUser.
        /// </summary>
        public LantavoUser Authenticate(ILantavoCredential credentials)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException("credentials");
            }

            return _userAccountingManager.GetAuthenticatedUser(credentials);
        }

        #endregion // Authenticate


        #region CreateCredentials

        /// <summary>
        /// Password must already be set on the entity, because both secrets are derived from it.
        /// </summary>
        public void CreateCredentials(LantavoUser entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            entity.ServerAuthenticationSalt = _saltGenerator.GetSalt();
            entity.ServerAuthenticationSecret = LantavoNewTools.CreateSecret(entity.ServerAuthenticationSalt, entity.Password);

            // A second salt is drawn, so the client secret is derived separately from the server
            // secret although both use the same password.
            entity.ClientAuthenticationSalt = _saltGenerator.GetSalt();
            entity.ClientAuthenticationSecret = LantavoNewTools.CreateSecret(entity.ClientAuthenticationSalt, entity.Password);
        }

        #endregion // CreateCredentials


        #region CheckCredentials

        /// <summary>
        /// Returns true only when all four salt and secret values are non-null; their contents are
        /// not checked.
        /// </summary>
        public bool CheckCredentials(LantavoUser entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            return entity.ServerAuthenticationSalt != null &&
                          entity.ServerAuthenticationSecret != null &&
                          entity.ClientAuthenticationSalt != null &&
                          entity.ClientAuthenticationSecret != null;
        }

        #endregion // CheckCredentials
    }
}
