/*
 * Declares initialization, a version query returned as a string, and starting an engine upload for
 * a client.
 */
using System;

namespace De.Lantavo.Server
{
    public interface ILantavoGraphicsEngineManager
    {
        void InitiateGraphicsEngineUpload(Guid clientId, Guid? customId);

        string RetrieveGraphicsEngineVersion();

        void Initialize();
    }
}
