using System.IdentityModel.Policy;

namespace De.Lantavo.Server.Authorization
{
    /// <summary>
    /// Defines the methods and properties for the <see cref="ILantavoAuthorizationPolicyFactory"/>.
    /// </summary>
    public interface ILantavoAuthorizationPolicyFactory
    {
        /// <summary>
        /// Gets the <see cref="ILantavoAuthorizationProvider"/>.
        /// </summary>
        ILantavoAuthorizationProvider AuthorizationProvider { get; }

        /// <summary>
        /// Loads the <see cref="IAuthorizationPolicy"/> by the <see cref="LantavoAuthenticationMethodNameEnumeration"/>.
        /// </summary>
        /// <param name="authenticationMethodName">Specifies the <see cref="LantavoAuthenticationMethodNameEnumeration"/>.</param>
        /// <returns>Returns a <see cref="IAuthorizationPolicy"/>.</returns>
        IAuthorizationPolicy LoadPolicyByAuthenticationMethod(
            LantavoAuthenticationMethodNameEnumeration authenticationMethodName);
    }
}
