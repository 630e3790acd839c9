// Stand-in for De.Lantavo.SspiClientServer (Windows sign-in over SSPI), written from its callers in this repository.
// Windows sign-in is a Windows service: no handshake server can be created here.
namespace De.Lantavo.SspiClientServer
{
    /// <summary>
    /// The state of a sign-in handshake.
    /// </summary>
    public enum LantavoAuthenticationHandshakeState
    {
        /// <summary>
        /// More tokens must be exchanged.
        /// </summary>
        AHS_Initializing,

        /// <summary>
        /// The client is signed in.
        /// </summary>
        AHS_Connected,

        /// <summary>
        /// The handshake failed.
        /// </summary>
        AHS_Faulted,
    }
}
