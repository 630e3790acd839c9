// Stand-in for De.Lantavo.SspiClientServer (Windows sign-in over SSPI), written from its callers in this repository.
// Windows sign-in is a Windows service: no handshake server can be created here.
namespace De.Lantavo.SspiClientServer
{
    using System;

    /// <summary>
    /// The exception every handshake operation throws.
    /// </summary>
    internal static class SspiNotAvailable
    {
        public static NotSupportedException Exception()
        {
            return new NotSupportedException("Windows sign-in (SSPI) is a Windows service and is not available on this platform.");
        }
    }
}
