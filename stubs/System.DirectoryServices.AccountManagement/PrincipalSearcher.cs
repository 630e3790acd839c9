namespace System.DirectoryServices.AccountManagement
{
    using System.Linq;

    /// <summary>
    /// Searches the directory for principals like a given one; without a domain it finds none.
    /// </summary>
    public class PrincipalSearcher : IDisposable
    {
        public PrincipalSearcher(Principal queryFilter)
        {
        }

        public PrincipalSearchResult<Principal> FindAll()
        {
            return new PrincipalSearchResult<Principal>(Enumerable.Empty<Principal>());
        }

        public void Dispose()
        {
        }
    }
}
