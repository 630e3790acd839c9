// Stand-in for System.DirectoryServices.AccountManagement under Mono, written from the server's member signatures that name its types.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// A domain group (the domain provider's fields name it).
    /// </summary>
    public class GroupPrincipal
    {
    }
}
