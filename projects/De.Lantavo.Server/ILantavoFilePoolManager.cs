/*
 * Declares pool setup, combining a file name with the pool path, and removal of orphaned files.
 */
namespace De.Lantavo.Server
{
    public interface ILantavoFilePoolManager
    {
        void Initialize();

        string CombinePathWithFileName(string fileNamePath);

        void RemoveOrphanedFiles();
    }
}
