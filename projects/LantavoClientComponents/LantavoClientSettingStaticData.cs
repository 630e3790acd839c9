/*
 * Immutable holder of per-client-type settings data: target special folder, directory and file
 * names, a host-override flag, a file-name key and a connection-setting callback.
 */
namespace De.Lantavo.Client.Common
{
    using System;
    using De.DorraRo;

    public class LantavoClientSettingStaticData
    {
        public LantavoClientTypes ClientType { get; }
        public Environment.SpecialFolder Folder { get; }

        public string DirectoryName { get; }
        public string FileName { get; }

        public bool OverrideHost { get; }

        public string FileNameKey { get; }

        public Action<LantavoClientConnectionSetting> AdjustConnectionSetting { get; }

        /// <summary>
        /// The constructor's fallback directory, fallback file name and setting file-name key
        /// parameters become DirectoryName, FileName and FileNameKey; the AdjustConnectionSetting
        /// delegate is only stored here, and invoking it is up to the caller.
        /// </summary>
        public LantavoClientSettingStaticData(LantavoClientTypes clientType, Environment.SpecialFolder folder, string fallbackDirectoryName, string fallbackSettingFileName, bool overrideHost, string settingFileNameKey, Action<LantavoClientConnectionSetting> adjustConnectionSetting)
        {
            ClientType = clientType;
            Folder = folder;
            DirectoryName = fallbackDirectoryName;
            FileName = fallbackSettingFileName;
            OverrideHost = overrideHost;
            FileNameKey = settingFileNameKey;
            AdjustConnectionSetting = adjustConnectionSetting;
        }
    }
}
