using De.DorraRo;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Tracks the connected clients of the server, reaching each client through the service callback contract.
    /// </summary>
    public interface ILantavoSessionManager : ILantavoSessionManager<ILantavoServiceCallback>
    {
    }
}
