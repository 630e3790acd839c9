// Stand-in for System.DirectoryServices.AccountManagement under Mono, written from the server's member signatures that name its types.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The connection to a domain (the domain provider keeps one in a field).
    /// </summary>
    public class PrincipalContext
    {
    }
}
