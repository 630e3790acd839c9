namespace De.DorraRo.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// Gives access to the users and accounting tags of the user accounting.
    /// </summary>
    public interface ILantavoUserAccountingProvider
    {
        IEnumerable<LantavoAccountingTag> Tags { get; }

        /// <summary>
        /// Returns the user with the given security id, or null.
        /// </summary>
        LantavoUser GetUserBySid(string userSid);
    }
}
