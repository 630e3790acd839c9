using System.Collections.Generic;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Runs the local offline server for the client and mirrors data into its database directory.
    /// </summary>
    public interface ILantavoClientOfflineServerManager
    {
        void StartOfflineServer(LantavoServerType serverType);

        void StopOfflineServer();

        ILantavoClientConnectionSettingReadOnly ReadConnectionSettingForWorkingOffline();

        bool WriteConnectionSettingForWorkingOffline(ILantavoClientConnectionSettingReadOnly connectionSetting);

        bool CopyImageFile(string sourcePath, LantavoTagType tagType, bool overwrite);

        bool WriteXmlFile<T>(T item);

        bool WriteXmlFile<T>(IEnumerable<T> items);

        bool WriteXmlFiles<T>(IEnumerable<T> items) where T : ILantavoListEntry;

        bool WriteCsvFile<T>(string fileNameSuffix, IEnumerable<T> items);
    }
}
