// Stand-in for De.Lantavo.SspiClientServer (Windows sign-in over SSPI), written from its callers in this repository.
// Windows sign-in is a Windows service: no handshake server can be created here.
namespace De.Lantavo.SspiClientServer
{
    using System;

    /// <summary>
    /// Keeps the open handshakes of a session by their identifier.
    /// </summary>
    public class LantavoSspiServerManager : IDisposable
    {
        /// <summary>
        /// Starts a handshake; throws <see cref="NotSupportedException"/>, because Windows sign-in
        /// is not available here.
        /// </summary>
        public LantavoSspiServer CreateServer()
        {
            throw SspiNotAvailable.Exception();
        }

        /// <summary>
        /// The open handshake with the identifier, or null; no handshake is ever open here.
        /// </summary>
        public LantavoSspiServer TryGetServer(Guid identifier)
        {
            return null;
        }

        public void DisposeServer(LantavoSspiServer server)
        {
            server?.Dispose();
        }

        public void Dispose()
        {
        }
    }
}
