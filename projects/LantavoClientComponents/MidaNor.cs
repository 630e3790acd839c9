namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The mailboxes that the client names by their id.
    /// </summary>
    public enum MidaNor
    {
        /// <summary>
        /// The local file system, where files are picked from and kept (the server's built-in mailbox 5).
        /// </summary>
        Pool = 5
    }
}
