/*
 * Carries a settable credential that authentication condition checks read from.
 */
using De.DorraRo;

namespace De.Lantavo.Server.AuthenticationConditions
{
    public interface ILantavoAuthenticationContext
    {
        ILantavoCredential Credential { get; set; }
    }
}
