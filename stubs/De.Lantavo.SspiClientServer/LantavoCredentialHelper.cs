// Stand-in for De.Lantavo.SspiClientServer (Windows sign-in over SSPI), written from its callers in this repository.
// Windows sign-in is a Windows service: no handshake server can be created here.
namespace De.Lantavo.SspiClientServer
{
    /// <summary>
    /// Splits Windows account names.
    /// </summary>
    public static class LantavoCredentialHelper
    {
        /// <summary>
        /// Splits "DOMAIN\user" or "user@domain" into its parts; a name without a domain gives a
        /// null separator and domain.
        /// </summary>
        public static (string AccountName, string UserName, string Separator, string DomainName) GetUserNameAndDomainNameFromAccountName(string accountName)
        {
            if (string.IsNullOrEmpty(accountName))
            {
                return (accountName, accountName, null, null);
            }

            int backslash = accountName.IndexOf('\\');
            if (backslash >= 0)
            {
                return (accountName, accountName.Substring(backslash + 1), "\\", accountName.Substring(0, backslash));
            }

            int at = accountName.LastIndexOf('@');
            if (at >= 0)
            {
                return (accountName, accountName.Substring(0, at), "@", accountName.Substring(at + 1));
            }

            return (accountName, accountName, null, null);
        }
    }
}
