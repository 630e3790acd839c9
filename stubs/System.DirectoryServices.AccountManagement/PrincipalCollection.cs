namespace System.DirectoryServices.AccountManagement
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The members of a group.
    /// </summary>
    public class PrincipalCollection : IEnumerable<Principal>
    {
        private readonly List<Principal> _members = new List<Principal>();

        public bool Contains(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            return identityType == IdentityType.SamAccountName && _members.Any(x => string.Equals(x.SamAccountName, identityValue, StringComparison.OrdinalIgnoreCase));
        }

        public void Add(UserPrincipal user)
        {
            _members.Add(user);
        }

        public bool Remove(UserPrincipal user)
        {
            return _members.Remove(user);
        }

        public IEnumerator<Principal> GetEnumerator()
        {
            return _members.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
