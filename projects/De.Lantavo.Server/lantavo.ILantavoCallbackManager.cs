using De.DorraRo;

namespace De.Lantavo.Server
{
    /// <summary>
    /// The client registry of the server, reaching each client through the service callback contract.
    /// </summary>
    public interface ILantavoCallbackManager : ILantavoCallbackManager<ILantavoServiceCallback>
    {
    }
}
