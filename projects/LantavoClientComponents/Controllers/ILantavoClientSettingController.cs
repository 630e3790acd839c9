namespace De.Lantavo.Client.Common.Controllers
{
    using De.DorraRo.Model;

    /// <summary>
    /// Holds the client setting and the connection used when working offline.
    /// </summary>
    /// <typeparam name="T">The client setting.</typeparam>
    public interface ILantavoClientSettingController<out T>
        where T : ILantavoClientSetting
    {
        /// <summary>
        /// Gets the client setting.
        /// </summary>
        T ClientSetting { get; }

        /// <summary>
        /// Gets the type of the server of the active connection setting.
        /// </summary>
        LantavoServerType ServerType { get; }

        /// <summary>
        /// Gets the connection setting the client switches to offline for; null if none.
        /// </summary>
        ILantavoClientConnectionSettingReadOnly ConnectionSettingForWorkingOffline { get; }

        /// <summary>
        /// Gets the number of reconnect attempts after which the client works offline; negative: never.
        /// </summary>
        long MaximumReconnectIterationNumberBeforeWorkingOffline { get; }

        /// <summary>
        /// Saves the client setting to its file.
        /// </summary>
        void BackupClientSetting();

        /// <summary>
        /// Remembers the connection setting the client logged on with for working offline.
        /// </summary>
        void UpdateConnectionSettingForWorkingOffline(ILantavoClientConnectionSettingReadOnly connectionSetting);
    }
}
