// Stand-in for System.DirectoryServices.AccountManagement under Mono, written from the server's member signatures that name its types.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// A domain user (the user accounting's signatures name it).
    /// </summary>
    public class UserPrincipal
    {
    }
}
