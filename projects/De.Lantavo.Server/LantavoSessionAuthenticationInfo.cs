/*
 * Records an authenticated session for a user, with a new random Guid token and the creation time.
 * All three values are fixed at construction.
 */
namespace De.Lantavo.Server
{
    using System;

    using De.DorraRo.Model;

    public class LantavoSessionAuthenticationInfo
    {
        public LantavoUser User { get; private set; }

        public Guid Token { get; private set; }

        public DateTime Timestamp { get; private set; }

        public LantavoSessionAuthenticationInfo(LantavoUser user)
        {
            User = user;
            // DateTime.Now is local time, not UTC.
            Timestamp = DateTime.Now;
            Token = Guid.NewGuid();
        }
    }
}
