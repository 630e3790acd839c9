namespace System.DirectoryServices.AccountManagement
{
    using System.Linq;

    /// <summary>
    /// A user of the directory.
    /// </summary>
    public class UserPrincipal : AuthenticablePrincipal
    {
        public UserPrincipal(PrincipalContext context)
        {
        }

        public string GivenName { get; set; }

        public string MiddleName { get; set; }

        public string Surname { get; set; }

        public string EmailAddress { get; set; }

        public string VoiceTelephoneNumber { get; set; }

        public string EmployeeId { get; set; }

        public PrincipalSearchResult<Principal> GetAuthorizationGroups()
        {
            return new PrincipalSearchResult<Principal>(Enumerable.Empty<Principal>());
        }
    }
}
