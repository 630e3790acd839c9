namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// A group of the directory.
    /// </summary>
    public class GroupPrincipal : Principal
    {
        public GroupPrincipal(PrincipalContext context)
        {
            this.Members = new PrincipalCollection();
        }

        public PrincipalCollection Members { get; private set; }
    }
}
