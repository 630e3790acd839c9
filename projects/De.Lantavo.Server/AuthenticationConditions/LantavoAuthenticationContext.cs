/*
 * Holds the credential that authentication conditions read when deciding whether a user may sign
 * in.
 */
using De.DorraRo;

namespace De.Lantavo.Server.AuthenticationConditions
{
    public class LantavoAuthenticationContext
        : ILantavoAuthenticationContext
    {
        #region ILantavoAuthenticationContext

        public ILantavoCredential Credential
        {
            get;
            set;
        }

        #endregion
    }
}
