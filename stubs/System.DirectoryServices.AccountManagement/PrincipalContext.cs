namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The store principals are read from. There is no domain here: every context refuses with
    /// <see cref="PrincipalServerDownException"/>.
    /// </summary>
    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType)
            : this(contextType, null, null, null, null)
        {
        }

        public PrincipalContext(ContextType contextType, string name, string container, string userName, string password)
            : this(contextType, name, container, ContextOptions.Negotiate, userName, password)
        {
        }

        public PrincipalContext(ContextType contextType, string name, string container, ContextOptions options, string userName, string password)
        {
            throw new PrincipalServerDownException("No domain: the server is not part of a domain.");
        }

        public ContextType ContextType { get; private set; }

        public string Container { get; private set; }

        public string ConnectedServer { get; private set; }

        public bool ValidateCredentials(string userName, string password)
        {
            return false;
        }

        public void Dispose()
        {
        }
    }
}
