namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// A failure of a principal operation.
    /// </summary>
    public abstract class PrincipalException : Exception
    {
        protected PrincipalException(string message)
            : base(message)
        {
        }
    }
}
