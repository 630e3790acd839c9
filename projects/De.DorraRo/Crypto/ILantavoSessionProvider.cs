using System;
using System.Collections.Generic;

namespace De.DorraRo.Crypto
{
    /// <summary>
    /// Session salts and the session tokens made and checked with them.
    /// </summary>
    public interface ILantavoSessionProvider
    {
        object SessionSaltLock { get; }

        IEnumerable<byte[]> SessionSalts { get; }

        event EventHandler<EventArgs> SessionSaltChanged;

        byte[] GetSessionSalt();

        byte[] CreateActualSessionToken(byte[] secret);

        bool CheckSessionToken(byte[] sessionToken, byte[] secret, ref byte[] sessionSalt);

        bool IsSessionSaltValid(byte[] sessionSalt);
    }
}
