namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Collections.Generic;
    using De.DorraRo.Model;

    /// <summary>
    /// The claims the server answered a successful log on with.
    /// </summary>
    public class LantavoLogOnSuccessfulEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoLogOnSuccessfulEventArgs"/> class.
        /// </summary>
        public LantavoLogOnSuccessfulEventArgs(IEnumerable<LantavoClaim> claims)
        {
            this.Claims = claims;
        }

        /// <summary>
        /// Gets the claims.
        /// </summary>
        public IEnumerable<LantavoClaim> Claims { get; }
    }
}
