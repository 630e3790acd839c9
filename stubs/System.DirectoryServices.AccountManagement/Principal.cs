namespace System.DirectoryServices.AccountManagement
{
    using System.Security.Principal;

    /// <summary>
    /// A user or group of the directory.
    /// </summary>
    public abstract class Principal : IDisposable
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string DisplayName { get; set; }

        public string UserPrincipalName { get; set; }

        public string SamAccountName { get; set; }

        public string DistinguishedName { get; private set; }

        public Guid? Guid { get; private set; }

        public SecurityIdentifier Sid { get; private set; }

        public object GetUnderlyingObject()
        {
            return null;
        }

        public void Save()
        {
            throw new PrincipalServerDownException("No domain: the server is not part of a domain.");
        }

        public void Delete()
        {
            throw new PrincipalServerDownException("No domain: the server is not part of a domain.");
        }

        public void Dispose()
        {
        }
    }
}
