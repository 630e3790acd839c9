namespace De.Lantavo.Server.Authorization
{
    /// <summary>
    /// Defines the names for the authentication methods,
    /// </summary>
    public enum LantavoAuthenticationMethodNameEnumeration
    {
        /// <summary>
        /// Represents the windows authentication.
        /// </summary>
        WindowsAuthentication,

        /// <summary>
        /// Represents the user name and password authentication.
        /// </summary>
        UserNameAndPassword
    }
}
