/*
 * Declares an initialization step and a job request keyed by printer id.
 */
namespace De.Lantavo.Server
{
    public interface ILantavoEngineJobManager
    {
        void RequestJobForPrinter(long printerId);

        void Initialize();
    }
}
