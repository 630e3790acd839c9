using System;
using System.Collections.Generic;

namespace De.DorraRo.Crypto
{
    /// <summary>
    /// The session salts, which change from time to time; the newest comes first.
    /// </summary>
    public interface ILantavoChangingSessionSalt
    {
        /// <summary>
        /// The lock that guards the session salts.
        /// </summary>
        object SessionSaltLock { get; }

        /// <summary>
        /// The valid session salts, the newest first.
        /// </summary>
        IEnumerable<byte[]> SessionSalts { get; }

        /// <summary>
        /// A copy of the newest session salt.
        /// </summary>
        byte[] GetActualSalt();

        /// <summary>
        /// Ends the changing of the salts.
        /// </summary>
        void FinalSalt();

        /// <summary>
        /// Raised when a new session salt has come.
        /// </summary>
        event EventHandler<EventArgs> SessionSaltChanged;
    }
}
