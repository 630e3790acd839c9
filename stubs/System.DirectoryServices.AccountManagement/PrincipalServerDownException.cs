namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The directory server could not be reached.
    /// </summary>
    public class PrincipalServerDownException : PrincipalException
    {
        public PrincipalServerDownException(string message)
            : base(message)
        {
        }
    }
}
