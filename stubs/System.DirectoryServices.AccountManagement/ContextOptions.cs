namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// How a principal context binds to its server.
    /// </summary>
    [Flags]
    public enum ContextOptions
    {
        Negotiate = 1,
        SimpleBind = 2,
        SecureSocketLayer = 4,
        Signing = 8,
        Sealing = 16,
        ServerBind = 32
    }
}
