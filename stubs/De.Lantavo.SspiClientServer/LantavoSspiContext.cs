// Stand-in for De.Lantavo.SspiClientServer (Windows sign-in over SSPI), written from its callers in this repository.
// Windows sign-in is a Windows service: no handshake server can be created here.
namespace De.Lantavo.SspiClientServer
{
    /// <summary>
    /// The security context of a finished handshake.
    /// </summary>
    public class LantavoSspiContext
    {
        public string AuthorityName { get; internal set; }

        public string ContextUserName { get; internal set; }
    }
}
