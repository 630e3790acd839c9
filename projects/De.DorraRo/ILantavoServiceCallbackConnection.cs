/*
 * Narrows the callback contract to its single server-shutdown notification, sent one-way.
 */
namespace De.DorraRo
{
    public interface ILantavoServiceCallbackConnection
    {
        void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason);
    }
}
