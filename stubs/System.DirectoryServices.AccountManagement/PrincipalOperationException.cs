namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// An operation on the directory failed.
    /// </summary>
    public class PrincipalOperationException : PrincipalException
    {
        public PrincipalOperationException(string message)
            : base(message)
        {
        }
    }
}
