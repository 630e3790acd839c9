/*
 * Scan-job manager contract that exposes only a parameterless Initialize step.
 */
namespace De.Lantavo.Server
{
    public interface ILantavoScanJobManager
    {
        void Initialize();
    }
}
