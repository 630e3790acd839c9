namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// A principal that can sign in.
    /// </summary>
    public abstract class AuthenticablePrincipal : Principal
    {
        public bool? Enabled { get; set; }

        public DateTime? AccountExpirationDate { get; private set; }

        public string HomeDirectory { get; set; }

        public string HomeDrive { get; set; }

        public void SetPassword(string newPassword)
        {
            throw new PrincipalServerDownException("No domain: the server is not part of a domain.");
        }
    }
}
