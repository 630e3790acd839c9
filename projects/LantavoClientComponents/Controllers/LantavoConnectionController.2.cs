namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Represents a central connection controller that is used for stuff that is no controller specific like username/pw.  
    /// </summary>
    public static class LantavoConnectionController 
    {
        /// <summary>
        /// Name of the IsLoggedOn property
        /// </summary>
        public const string IsLoggedOnPropertyName = "IsLoggedOn";

        /// <summary>
        /// Name of the ServerStatusTextTuple
        /// </summary>
        public const string ServerStatusTextTuplePropertyName = "ServerStatusTextTuple";

        /// <summary>
        /// Gets or sets the name of the user working at this client; by default the user of the process.
        /// </summary>
        public static string CurrentUserName { get; set; } = System.Environment.UserName;
    }
}
