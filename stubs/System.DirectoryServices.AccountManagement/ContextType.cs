namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The kind of store a principal context works on.
    /// </summary>
    public enum ContextType
    {
        Machine = 0,
        Domain = 1,
        ApplicationDirectory = 2
    }
}
