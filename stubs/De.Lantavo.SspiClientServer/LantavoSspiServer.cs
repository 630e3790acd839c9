// Stand-in for De.Lantavo.SspiClientServer (Windows sign-in over SSPI), written from its callers in this repository.
// Windows sign-in is a Windows service: no handshake server can be created here.
namespace De.Lantavo.SspiClientServer
{
    using System;
    using System.Security.Principal;
    using De.DorraRo.Model;

    /// <summary>
    /// The server side of one sign-in handshake.
    /// </summary>
    public class LantavoSspiServer : IDisposable
    {
        internal LantavoSspiServer()
        {
            this.Identifier = Guid.NewGuid();
            this.AuthenticationHandshakeState = LantavoAuthenticationHandshakeState.AHS_Faulted;
        }

        public Guid Identifier { get; }

        public LantavoAuthenticationHandshakeState AuthenticationHandshakeState { get; private set; }

        public LantavoSspiContext Context { get; private set; }

        public WindowsIdentity WindowsIdentity { get; private set; }

        /// <summary>
        /// Starts a new handshake on this server.
        /// </summary>
        public void RenewContext()
        {
            throw SspiNotAvailable.Exception();
        }

        /// <summary>
        /// Takes the client's token and answers with the server's.
        /// </summary>
        public LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer> ProcessRequest(LantavoAuthenticationHandshakeContainer<LantavoCredential> request)
        {
            throw SspiNotAvailable.Exception();
        }

        public void Dispose()
        {
        }
    }
}
