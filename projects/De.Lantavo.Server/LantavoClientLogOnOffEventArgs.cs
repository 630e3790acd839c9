using System;
using De.DorraRo;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Tells which client logged on or off.
    /// </summary>
    public class LantavoClientLogOnOffEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// The id of the client.
        /// </summary>
        public Guid ClientId { get; private set; }

        /// <summary>
        /// The type of the client.
        /// </summary>
        public LantavoClientTypes ClientType { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an instance of <see cref="LantavoClientLogOnOffEventArgs"/>.
        /// </summary>
        public LantavoClientLogOnOffEventArgs(Guid clientId, LantavoClientTypes clientType)
        {
            ClientId = clientId;
            ClientType = clientType;
        }
        #endregion
    }
}
