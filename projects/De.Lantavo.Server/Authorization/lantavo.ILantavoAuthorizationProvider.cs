using System.Collections.Generic;

namespace De.Lantavo.Server.Authorization
{
    /// <summary>
    /// Defines the methods and properties for the <see cref="ILantavoAuthorizationProvider"/>.
    /// </summary>
    public interface ILantavoAuthorizationProvider
    {
        /// <summary>
        /// Retrieves the authorized action names by role name.
        /// </summary>
        /// <param name="roleName">Specifies the role name.</param>
        /// <returns>Returns a list of action names.</returns>
        IEnumerable<string> RetrieveAuthorizedActionNames(string roleName);
    }
}
